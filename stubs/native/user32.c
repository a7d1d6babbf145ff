/* Stand-in for the User32.dll calls of AutoPrintForm (a Windows host library, none off Windows), on Xlib:
   a window handle is an X window id. GetTopWindow and GetWindow(GW_HWNDNEXT) walk the top-level client
   windows of the X display from the top of the stacking order down; the others read the window's name,
   show, raise and activate it through the window manager, and tell whether it is iconic.
   Built into the install folder as libuser32.so; AutoPrintClient.exe.config maps user32.dll to it. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>

#define GW_HWNDNEXT 2
#define SW_SHOWMINIMIZED 2

static Display *display(void)
{
	static Display *d;
	if (!d)
		d = XOpenDisplay(NULL);
	return d;
}

/* The window's WM_STATE (NormalState, IconicState, ...), or -1 where the window manager gave it none. */
static long wm_state(Display *d, Window w)
{
	Atom type;
	int format;
	unsigned long count, after;
	unsigned char *data = NULL;
	long state = -1;
	XGetWindowProperty(d, w, XInternAtom(d, "WM_STATE", False), 0, 2, False, AnyPropertyType, &type, &format, &count, &after, &data);
	if (data) {
		if (type != None && count > 0)
			state = ((long *)data)[0];
		XFree(data);
	}
	return state;
}

/* w or the first window below it that the window manager gave WM_STATE, or 0. */
static Window with_wm_state(Display *d, Window w)
{
	Window root, parent, *children = NULL, found = 0;
	unsigned int count, i;
	if (wm_state(d, w) >= 0)
		return w;
	if (XQueryTree(d, w, &root, &parent, &children, &count)) {
		for (i = 0; i < count && !found; i++)
			found = with_wm_state(d, children[i]);
		if (children)
			XFree(children);
	}
	return found;
}

/* The client window in a window manager's frame, or the window itself (a withdrawn one has no frame). */
static Window client_of(Display *d, Window w)
{
	Window client = with_wm_state(d, w);
	return client ? client : w;
}

/* The client window below w in the stacking order (w == 0: the top one), or 0. */
static Window next_below(Window w)
{
	Display *d = display();
	Window root, parent, *children = NULL, result = 0;
	unsigned int count;
	int i;
	if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
		return 0;
	for (i = (int)count - 1; i >= 0; i--) {
		if (w == 0) {
			result = client_of(d, children[i]);
			break;
		}
		if (client_of(d, children[i]) == w)
			w = 0;
	}
	if (children)
		XFree(children);
	return result;
}

intptr_t GetTopWindow(intptr_t hWnd)
{
	return (intptr_t)next_below(0);
}

intptr_t GetWindow(intptr_t hWnd, unsigned int uCmd)
{
	return uCmd == GW_HWNDNEXT && hWnd ? (intptr_t)next_below((Window)hWnd) : 0;
}

int GetWindowText(intptr_t hWnd, char *lpString, int nMaxCount)
{
	char *name = NULL;
	int length = 0;
	if (nMaxCount <= 0 || !display())
		return 0;
	if (XFetchName(display(), (Window)hWnd, &name) && name) {
		strncpy(lpString, name, nMaxCount - 1);
		lpString[nMaxCount - 1] = '\0';
		length = (int)strlen(lpString);
		XFree(name);
	} else {
		lpString[0] = '\0';
	}
	return length;
}

int IsIconic(intptr_t hWnd)
{
	Display *d = display();
	return d && wm_state(d, (Window)hWnd) == IconicState;
}

int ShowWindowAsync(intptr_t hWnd, int nCmdShow)
{
	Display *d = display();
	if (!d)
		return 0;
	if (nCmdShow == SW_SHOWMINIMIZED)
		XIconifyWindow(d, (Window)hWnd, DefaultScreen(d));
	else {
		XMapSubwindows(d, (Window)hWnd);
		XMapRaised(d, (Window)hWnd);
	}
	XFlush(d);
	return 1;
}

int BringWindowToTop(intptr_t hWnd)
{
	Display *d = display();
	if (!d)
		return 0;
	XRaiseWindow(d, (Window)hWnd);
	XFlush(d);
	return 1;
}

/* Asks the window manager to activate the window (_NET_ACTIVE_WINDOW, as a pager does). */
void SwitchToThisWindow(intptr_t hWnd, int fAltTab)
{
	Display *d = display();
	XEvent event;
	if (!d)
		return;
	memset(&event, 0, sizeof(event));
	event.xclient.type = ClientMessage;
	event.xclient.window = (Window)hWnd;
	event.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = 2;
	event.xclient.data.l[1] = CurrentTime;
	XSendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &event);
	XFlush(d);
}
