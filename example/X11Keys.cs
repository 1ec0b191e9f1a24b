using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Shift and Caps Lock also go to the X server, so that Windows Forms, which the scripts ask for
/// them, sees them on the focused window.
/// </summary>
public static class X11Keys
{
    [DllImport("libX11.so.6")]
    static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);

    [DllImport("libX11.so.6")]
    static extern int XFlush(IntPtr display);

    [DllImport("libX11.so.6")]
    static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

    [DllImport("libX11.so.6")]
    static extern int XWarpPointer(IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, uint sourceWidth, uint sourceHeight, int x, int y);

    [DllImport("libXtst.so.6")]
    static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, UIntPtr delay);

    static IntPtr display;

    // With no window manager to do it, the window takes the keyboard focus and the pointer itself.
    public static void Focus(IntPtr window)
    {
        display = XOpenDisplay(IntPtr.Zero);
        XSetInputFocus(display, window, 2, IntPtr.Zero);
        XWarpPointer(display, IntPtr.Zero, window, 0, 0, 0, 0, 10, 10);
        XFlush(display);
    }

    public static void Send(KeyCode key, bool down)
    {
        uint keysym;
        switch (key)
        {
            case KeyCode.LeftShift: keysym = 0xffe1; break;
            case KeyCode.RightShift: keysym = 0xffe2; break;
            case KeyCode.CapsLock: keysym = 0xffe5; break;
            default: return;
        }
        if (display == IntPtr.Zero)
        {
            return;
        }
        XTestFakeKeyEvent(display, XKeysymToKeycode(display, (UIntPtr)keysym), down, UIntPtr.Zero);
        XFlush(display);
    }
}
