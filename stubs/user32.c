/* A plain stand-in for Windows' user32.dll, so the program runs under Mono off Windows. It exports
   the two calls the program imports: the cue banner is not drawn, and no window is brought forward. */
#include <stdint.h>

intptr_t SendMessageW(void *window, int message, intptr_t wparam, const void *lparam) { return 0; }

int SetForegroundWindow(void *window) { return 1; }
