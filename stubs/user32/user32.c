/* Stand-in for the Windows user32 procedures the program calls, for Mono on Linux.
 * SystemParametersInfo keeps what it is set to and gives it back; FindWindow finds no other
 * program's window; ShowWindow has no window to show. */
#include <string.h>

typedef struct { unsigned cbSize; unsigned dwFlags; } STICKYKEYS;

enum { SPI_GETSCREENSAVEACTIVE = 0x10, SPI_SETSCREENSAVEACTIVE = 0x11, SPI_GETSTICKYKEYS = 0x3A, SPI_SETSTICKYKEYS = 0x3B };

static unsigned screenSaverActive = 1;
/* SKF_AVAILABLE | SKF_HOTKEYACTIVE | SKF_CONFIRMHOTKEY | SKF_HOTKEYSOUND | SKF_INDICATOR */
static STICKYKEYS stickyKeys = { sizeof(STICKYKEYS), 0x3E };

int SystemParametersInfo(unsigned action, unsigned param, void *pvParam, unsigned winIni)
{
    switch (action) {
    case SPI_GETSCREENSAVEACTIVE: *(unsigned *)pvParam = screenSaverActive; return 1;
    case SPI_SETSCREENSAVEACTIVE: screenSaverActive = param; return 1;
    case SPI_GETSTICKYKEYS: memcpy(pvParam, &stickyKeys, sizeof stickyKeys); return 1;
    case SPI_SETSTICKYKEYS: memcpy(&stickyKeys, pvParam, sizeof stickyKeys); return 1;
    }
    return 0;
}

int FindWindow(const char *className, const char *windowName) { return 0; }

int ShowWindow(int hwnd, int command) { return 0; }
