/* Stand-in for Windows' gdi32.dll under Mono (built as libgdi32.so), mapped in by a per-user Mono
 * config: the screen's DPI, 96 or the STUB_DPI environment value. */
#include <stdlib.h>

#define LOGPIXELSX 88
#define LOGPIXELSY 90

int GetDeviceCaps(void *hdc, int index)
{
    const char *dpi = getenv("STUB_DPI");
    if (index != LOGPIXELSX && index != LOGPIXELSY)
        return 0;
    return dpi ? atoi(dpi) : 96;
}
