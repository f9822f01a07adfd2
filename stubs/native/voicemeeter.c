/* Stand-in for VoiceMeeter's Remote API (VoicemeeterRemote64.dll): an in-memory mixer with
 * strips 0-7 and buses 0-4, each with Mute and Gain; every change is printed and marks the
 * parameters dirty until the next IsParametersDirty. */
#include <stdio.h>
#include <string.h>

static float strip_mute[8], strip_gain[8], bus_mute[5], bus_gain[5];
static int dirty = 1, logged_in;

static float *parameter(const char *name)
{
    int index;
    char field[16];
    if (sscanf(name, "Strip[%d].%15s", &index, field) == 2 && index >= 0 && index < 8)
        return strcmp(field, "Mute") == 0 ? &strip_mute[index] : strcmp(field, "Gain") == 0 ? &strip_gain[index] : NULL;
    if (sscanf(name, "Bus[%d].%15s", &index, field) == 2 && index >= 0 && index < 5)
        return strcmp(field, "Mute") == 0 ? &bus_mute[index] : strcmp(field, "Gain") == 0 ? &bus_gain[index] : NULL;
    return NULL;
}

int VBVMR_Login(void) { logged_in = 1; fprintf(stderr, "[voicemeeter] login\n"); return 0; }
int VBVMR_Logout(void) { logged_in = 0; return 0; }

int VBVMR_GetVoicemeeterVersion(int *version)
{
    *version = 0x02010203; /* Banana 1.2.3 */
    return logged_in ? 0 : -1;
}

int VBVMR_IsParametersDirty(void)
{
    int was = dirty;
    dirty = 0;
    return logged_in ? was : -1;
}

int VBVMR_MacroButton_IsDirty(void) { return 0; }

int VBVMR_SetParameterFloat(const char *name, float value)
{
    float *target = parameter(name);
    if (target == NULL)
        return -3;
    *target = value;
    dirty = 1;
    fprintf(stderr, "[voicemeeter] %s = %g\n", name, value);
    return 0;
}

int VBVMR_GetParameterFloat(const char *name, float *value)
{
    float *source = parameter(name);
    if (source == NULL)
        return -3;
    *value = *source;
    return 0;
}

int VBVMR_SetParameterStringA(const char *name, const char *value) { return -3; }
int VBVMR_GetParameterStringA(const char *name, char *value) { value[0] = 0; return -3; }

/* Scripts such as "Strip[0].Mute=1;Bus[1].Gain=-6". */
int VBVMR_SetParameters(const char *script)
{
    char copy[1024], name[64];
    float value;
    snprintf(copy, sizeof copy, "%s", script);
    for (char *part = strtok(copy, ";,\n"); part; part = strtok(NULL, ";,\n"))
        if (sscanf(part, " %63[^=]=%f", name, &value) == 2 && VBVMR_SetParameterFloat(name, value) != 0)
            return -2;
    return 0;
}

int VBVMR_MacroButton_GetStatus(int button, float *value, int mode) { *value = 0; return 0; }
int VBVMR_MacroButton_SetStatus(int button, float value, int mode) { return 0; }
