/* Stand-in for the kernel32 calls the service makes (Mono maps kernel32.dll to libkernel32.so):
 * LoadLibrary gives a handle for a file that exists and 0 otherwise, without loading it;
 * GetModuleFileName gives that file's path, or this program's for handle 0. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

struct module { char *path; struct module *next; };

void *LoadLibrary(const char *path)
{
    if (path == NULL || access(path, F_OK) != 0)
        return NULL;
    struct module *module = calloc(1, sizeof *module);
    module->path = strdup(path);
    fprintf(stderr, "[kernel32] LoadLibrary %s\n", path);
    return module;
}

int FreeLibrary(void *handle)
{
    struct module *module = handle;
    if (module == NULL)
        return 0;
    free(module->path);
    free(module);
    return 1;
}

void *GetProcAddress(void *handle, const char *name)
{
    return NULL;
}

uint32_t GetModuleFileName(void *handle, char *buffer, int size)
{
    struct module *module = handle;
    char self[4096] = "";
    const char *path = module ? module->path : self;
    if (module == NULL) {
        ssize_t length = readlink("/proc/self/exe", self, sizeof self - 1);
        self[length > 0 ? length : 0] = 0;
    }
    snprintf(buffer, size, "%s", path);
    return (uint32_t)strlen(buffer);
}
