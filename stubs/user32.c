/* Stand-in for Windows' user32.dll under Mono (built as libuser32.so): only the functions the
 * program calls. A top-level window is the file $STUB_WINDOWS/<class>/<title>; its handle is
 * that file's path, and a message sent to it is appended to the file as a line. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int SetProcessDPIAware(void)
{
    return 1;
}

int ChangeWindowMessageFilter(unsigned int msg, unsigned int flag)
{
    return 1;
}

void *FindWindow(const char *className, const char *windowName)
{
    const char *windows = getenv("STUB_WINDOWS");
    char *path;
    if (!windows || !className || !windowName || asprintf(&path, "%s/%s/%s", windows, className, windowName) < 0)
        return NULL;
    if (access(path, F_OK) == 0)
        return path;
    free(path);
    return NULL;
}

intptr_t SendMessage(void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    FILE *window = fopen((const char *)hWnd, "a");
    if (!window)
        return 0;
    fprintf(window, "%u\n", msg);
    fclose(window);
    return 0;
}
