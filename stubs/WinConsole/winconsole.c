/*
 * Stand-in for the Windows console calls the console programs (016, 008, 009+018, 012, 017)
 * make in Main: SetConsoleCtrlHandler and GetConsoleWindow (kernel32), ShowWindow (user32).
 * Under Mono on Linux the terminal is the host and has no Windows console window; the
 * programs' exe.config maps those three imports here through <dllmap>/<dllentry>.
 */
#include <stddef.h>

typedef int (*ctrl_handler)(int ctrlType);

#define MAX_HANDLERS 16
static ctrl_handler handlers[MAX_HANDLERS];
static int handlerCount;

/* Keeps (add != 0) or drops (add == 0) a console control handler. */
int SetConsoleCtrlHandler(ctrl_handler handler, int add)
{
    int i;
    if (handler == NULL)
        return 1;
    if (add) {
        if (handlerCount >= MAX_HANDLERS)
            return 0;
        handlers[handlerCount++] = handler;
        return 1;
    }
    for (i = handlerCount - 1; i >= 0; i--) {
        if (handlers[i] == handler) {
            handlers[i] = handlers[--handlerCount];
            return 1;
        }
    }
    return 0;
}

/* The terminal stands for the console window: a fixed non-null handle. */
void *GetConsoleWindow(void)
{
    return (void *)1;
}

/* There is no window to show or hide: the call succeeds and changes nothing. */
int ShowWindow(void *hwnd, int showState)
{
    return hwnd != NULL;
}
