using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The keyboard hook. Under X11 (how the program runs here, on Mono) it reads the key state of the
/// whole display with XQueryKeymap every 10 ms on a thread of its own and reports each known key
/// that goes down (key-down handlers) or up (key-up handlers), whichever window has the focus.
/// Without an X display (libX11 missing or no DISPLAY) it raises nothing.
/// </summary>
internal sealed class ServiceHost
{
    public delegate void ActionHandler(VKeys key);

    /// <summary>
    /// Virtual-key codes; left and right modifiers both report the plain Shift, Control and Menu
    /// (Alt).
    /// </summary>
    public enum VKeys
    {
        Shift = 0x10, Control = 0x11, Menu = 0x12, Space = 0x20, Left = 0x25, Up = 0x26, Right = 0x27, Down = 0x28,
        D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        VolumeMute = 0xAD, VolumeDown, VolumeUp, MediaNextTrack, MediaPrevTrack, MediaStop, MediaPlayPause
    }

    private ActionHandler keyDown;
    private ActionHandler keyUp;
    private IntPtr display;
    private Thread poller;
    private volatile bool running;

    public void AddKeyDownHandler(ActionHandler handler)
    {
        keyDown += handler;
    }

    public void AddKeyUpHandler(ActionHandler handler)
    {
        keyUp += handler;
    }

    /// <summary>
    /// Starts watching the keyboard.
    /// </summary>
    public void Start()
    {
        try
        {
            display = XOpenDisplay(IntPtr.Zero);
        }
        catch (DllNotFoundException)
        {
            display = IntPtr.Zero;
        }
        if (display == IntPtr.Zero)
        {
            return;
        }
        Dictionary<int, VKeys> keys = KeyCodes();
        running = true;
        poller = new Thread(() => Poll(keys));
        poller.IsBackground = true;
        poller.Start();
    }

    /// <summary>
    /// Stops watching and closes the display connection.
    /// </summary>
    public void Stop()
    {
        running = false;
        if (poller != null)
        {
            poller.Join();
            poller = null;
        }
        if (display != IntPtr.Zero)
        {
            XCloseDisplay(display);
            display = IntPtr.Zero;
        }
    }

    private void Poll(Dictionary<int, VKeys> keys)
    {
        byte[] previous = new byte[32];
        byte[] current = new byte[32];
        while (running)
        {
            XQueryKeymap(display, current);
            foreach (KeyValuePair<int, VKeys> key in keys)
            {
                bool wasDown = (previous[key.Key >> 3] & (1 << (key.Key & 7))) != 0;
                bool isDown = (current[key.Key >> 3] & (1 << (key.Key & 7))) != 0;
                ActionHandler handler = isDown ? keyDown : keyUp;
                if (isDown != wasDown && handler != null)
                {
                    handler(key.Value);
                }
            }
            byte[] swap = previous;
            previous = current;
            current = swap;
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Maps the display's key codes to VKeys through the X keysyms of each key.
    /// </summary>
    private Dictionary<int, VKeys> KeyCodes()
    {
        var keysyms = new Dictionary<long, VKeys>
        {
            { 0xFFE1, VKeys.Shift }, { 0xFFE2, VKeys.Shift }, { 0xFFE3, VKeys.Control }, { 0xFFE4, VKeys.Control },
            { 0xFFE9, VKeys.Menu }, { 0xFFEA, VKeys.Menu }, { 0x20, VKeys.Space },
            { 0xFF51, VKeys.Left }, { 0xFF52, VKeys.Up }, { 0xFF53, VKeys.Right }, { 0xFF54, VKeys.Down },
            { 0x1008FF12, VKeys.VolumeMute }, { 0x1008FF11, VKeys.VolumeDown }, { 0x1008FF13, VKeys.VolumeUp },
            { 0x1008FF17, VKeys.MediaNextTrack }, { 0x1008FF16, VKeys.MediaPrevTrack },
            { 0x1008FF15, VKeys.MediaStop }, { 0x1008FF14, VKeys.MediaPlayPause }
        };
        for (int i = 0; i < 10; i++)
        {
            keysyms[0x30 + i] = VKeys.D0 + i;
        }
        for (int i = 0; i < 26; i++)
        {
            keysyms[0x61 + i] = VKeys.A + i;
        }
        for (int i = 0; i < 12; i++)
        {
            keysyms[0xFFBE + i] = VKeys.F1 + i;
        }
        var keys = new Dictionary<int, VKeys>();
        foreach (KeyValuePair<long, VKeys> keysym in keysyms)
        {
            int code = XKeysymToKeycode(display, new IntPtr(keysym.Key));
            if (code != 0 && !keys.ContainsKey(code))
            {
                keys.Add(code, keysym.Value);
            }
        }
        return keys;
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XQueryKeymap(IntPtr display, [Out] byte[] keys);

    [DllImport("libX11.so.6")]
    private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
}
