/* Stand-in for the user32 calls the service makes (Mono maps user32.dll to libuser32.so): the
 * foreground window is the process that PRITANO_FOREGROUND_PID names, a window's handle being
 * its process id; SendMessageW prints the message it would send. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

intptr_t GetForegroundWindow(void)
{
    const char *pid = getenv("PRITANO_FOREGROUND_PID");
    return pid ? (intptr_t)atol(pid) : 0;
}

uint32_t GetWindowThreadProcessId(intptr_t window, uint32_t *processId)
{
    *processId = (uint32_t)window;
    return (uint32_t)window;
}

intptr_t SendMessageW(intptr_t window, uint32_t message, intptr_t wParam, intptr_t lParam)
{
    if (message == 0x0319)
        fprintf(stderr, "[user32] WM_APPCOMMAND %ld to window %ld\n", (long)(lParam >> 16), (long)window);
    else
        fprintf(stderr, "[user32] message %u to window %ld\n", message, (long)window);
    return 0;
}
