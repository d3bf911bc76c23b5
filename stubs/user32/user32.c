/* Stand-in for Windows' user32.dll, for running the program under Mono off Windows.
 *
 * InputBox (src/repair.cs) sends EM_SETCUEBANNER through user32's SendMessage when its text box gets
 * a handle. Mono's Windows Forms draws its own controls and has no user32, so the call would throw
 * and no window would open. Lifespan.exe.config maps user32.dll to this library off Windows. A cue
 * banner is a hint drawn by Windows' own edit control, which Mono doesn't use, so the message is
 * accepted and answered with 0, as Windows answers a message a control doesn't handle. */
#include <stdint.h>

intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, const void *lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

/* The Unicode name, which Mono looks for too when a call is declared with CharSet.Unicode. */
intptr_t SendMessageW(intptr_t hwnd, int msg, intptr_t wparam, const void *lparam)
{
    return SendMessage(hwnd, msg, wparam, lparam);
}
