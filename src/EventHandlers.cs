using System;
using System.Collections.Generic;
using System.Linq;
using Periscope.Properties;

/// <summary>
/// The player actions a hot key can drive. Each has its shortcut saved in the setting named after
/// it (PlayShortcut, PauseShortcut, ...).
/// </summary>
public enum MediaKey
{
    Play,
    Pause,
    Mute,
    Skip,
    Previous,
    Shuffle,
    VolumeUp,
    VolumeDown
}

/// <summary>
/// Whether Play and Pause share one shortcut (Locked, also called PlayPause) or have their own.
/// </summary>
public enum PlayMode
{
    Unlocked,
    Locked,
    PlayPause = Locked
}

/// <summary>
/// Turns the keys reported by the ServiceHost hook into shortcuts: each key that goes down, with
/// the modifiers held, is offered to the hot-key handlers (Options records it) and, when it is a
/// saved shortcut, raised as that MediaKey to the media-key handlers. Also keeps the shortcuts:
/// the registry is the shortcut settings, the keys' names joined by " + ".
/// </summary>
internal static class EventHandlers
{
    public delegate void MediaKeyHandler(MediaKey key);

    public delegate void HotkeyHandler(string shortcutText, ServiceHost.VKeys[] keys);

    private const string Separator = " + ";
    private static readonly List<ServiceHost.VKeys> pressed = new List<ServiceHost.VKeys>();
    private static MediaKeyHandler mediaKeyHandlers;
    private static HotkeyHandler hotkeyHandlers;

    public static void AddMediaKeyHandler(MediaKeyHandler handler)
    {
        mediaKeyHandlers += handler;
    }

    public static void AddHotkeyHandler(HotkeyHandler handler)
    {
        hotkeyHandlers += handler;
    }

    public static void RemoveHotkeyHandler(HotkeyHandler handler)
    {
        hotkeyHandlers -= handler;
    }

    /// <summary>
    /// Key down. A modifier alone makes no shortcut; it only joins the next key's.
    /// </summary>
    public static void OnKeyDown(ServiceHost.VKeys key)
    {
        ServiceHost.VKeys[] keys;
        lock (pressed)
        {
            if (pressed.Contains(key))
            {
                return;
            }
            pressed.Add(key);
            keys = pressed.OrderBy(k => k).ToArray();
        }
        if (key <= ServiceHost.VKeys.Menu)
        {
            return;
        }
        HotkeyHandler hotkeys = hotkeyHandlers;
        if (hotkeys != null)
        {
            hotkeys(string.Join(Separator, keys), keys);
        }
        MediaKey owner;
        MediaKeyHandler handlers = mediaKeyHandlers;
        if (handlers != null && IsShortcutInUse(keys, out owner))
        {
            handlers(owner);
        }
    }

    /// <summary>
    /// Key up.
    /// </summary>
    public static void OnKeyUp(ServiceHost.VKeys key)
    {
        lock (pressed)
        {
            pressed.Remove(key);
        }
    }

    /// <summary>
    /// True when the keys are the saved shortcut of some action, which is given as owner (the first
    /// one, Play, when Play and Pause share it).
    /// </summary>
    public static bool IsShortcutInUse(ServiceHost.VKeys[] keys, out MediaKey owner)
    {
        string text = string.Join(Separator, keys.OrderBy(k => k));
        foreach (MediaKey key in Enum.GetValues(typeof(MediaKey)))
        {
            if (keys.Length > 0 && (string) Settings.Default[key + "Shortcut"] == text)
            {
                owner = key;
                return true;
            }
        }
        owner = MediaKey.Play;
        return false;
    }

    public static void SetShortcut(MediaKey key, ServiceHost.VKeys[] keys)
    {
        Settings.Default[key + "Shortcut"] = string.Join(Separator, keys.OrderBy(k => k));
    }

    public static void ClearShortcut(MediaKey key)
    {
        Settings.Default[key + "Shortcut"] = string.Empty;
    }
}
