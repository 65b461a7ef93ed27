/*
 * Stand-in for Windows' user32 window-manager functions (user32.dll) that
 * vellaTra's BlfForm imports with DllImport (system menu, window styles,
 * window position). Under Mono on Linux there is no user32.dll: these do
 * nothing and return success. src/vellaTra.csproj builds this file into
 * libuser32stub.so (gcc -shared -fPIC) next to vellaTra.dll, and
 * src/vellaTra.dll.config maps "user32.dll"/"User32" to it for Mono.
 * Signatures follow the DllImports at the top of src/BlfForm.cs.
 */
#include <stddef.h>

#define EXPORT __attribute__((visibility("default")))

/* int GetSystemMenu(int hwnd, int bRevert): a non-zero dummy menu handle. */
EXPORT int GetSystemMenu(int hwnd, int bRevert)
{
    (void)hwnd; (void)bRevert;
    return 1;
}

/* int RemoveMenu(int hMenu, int pos, int flags): non-zero is success. */
EXPORT int RemoveMenu(int hMenu, int pos, int flags)
{
    (void)hMenu; (void)pos; (void)flags;
    return 1;
}

/* bool InsertMenu(int hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem). */
EXPORT int InsertMenu(int hMenu, int uPosition, int uFlags, int uIDNewItem, const char *lpNewItem)
{
    (void)hMenu; (void)uPosition; (void)uFlags; (void)uIDNewItem; (void)lpNewItem;
    return 1;
}

/* int GetMenuString(int hMenu, uint uIDItem, StringBuilder lpString, int nMaxCount, uint uFlag):
 * writes "" and returns 0 characters copied. */
EXPORT int GetMenuString(int hMenu, unsigned int uIDItem, char *lpString, int nMaxCount, unsigned int uFlag)
{
    (void)hMenu; (void)uIDItem; (void)uFlag;
    if (lpString != NULL && nMaxCount > 0)
        lpString[0] = '\0';
    return 0;
}

/* int GetWindowLong(IntPtr hWnd, int nIndex): no styles kept, 0. */
EXPORT int GetWindowLong(void *hWnd, int nIndex)
{
    (void)hWnd; (void)nIndex;
    return 0;
}

/* int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong): returns the previous value,
 * which GetWindowLong reports as 0. */
EXPORT int SetWindowLong(void *hWnd, int nIndex, int dwNewLong)
{
    (void)hWnd; (void)nIndex; (void)dwNewLong;
    return 0;
}

/* int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags). */
EXPORT int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int uFlags)
{
    (void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)uFlags;
    return 1;
}
