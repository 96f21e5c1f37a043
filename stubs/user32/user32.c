/* Stand-in for user32.dll (FindWindow, GetWindowThreadProcessId), over X11 and its X-Resource extension.
   Built as libuser32.so beside the programs, where mono loads it for user32.dll. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>

static Window find(Display *display, Window window, const char *title)
{
    char *name = NULL;
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    if (XFetchName(display, window, &name) && name) {
        if (strcmp(name, title) == 0)
            found = window;
        XFree(name);
    }
    if (!found && XQueryTree(display, window, &root, &parent, &children, &count)) {
        for (i = 0; i < count && !found; i++)
            found = find(display, children[i], title);
        if (children)
            XFree(children);
    }
    return found;
}

/* The window whose title is strWindowName, or 0 when there is none or no display. */
intptr_t FindWindow(const char *strClassName, const char *strWindowName)
{
    Display *display = XOpenDisplay(NULL);
    Window found;
    if (!display || !strWindowName)
        return 0;
    found = find(display, DefaultRootWindow(display), strWindowName);
    XCloseDisplay(display);
    return found;
}

/* Sets *lpdwProcessId to the pid of the X client that owns hWnd (0 if unknown) and returns it. */
uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *lpdwProcessId)
{
    Display *display = XOpenDisplay(NULL);
    XResClientIdSpec spec = { (XID)hWnd, XRES_CLIENT_ID_PID_MASK };
    XResClientIdValue *values = NULL;
    long count = 0, i;
    *lpdwProcessId = 0;
    if (!display)
        return 0;
    if (hWnd && XResQueryClientIds(display, 1, &spec, &count, &values) == Success) {
        for (i = 0; i < count; i++)
            if (XResGetClientPid(&values[i]) > 0)
                *lpdwProcessId = XResGetClientPid(&values[i]);
        XResClientIdsDestroy(count, values);
    }
    XCloseDisplay(display);
    return *lpdwProcessId;
}
