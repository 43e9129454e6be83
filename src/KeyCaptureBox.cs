using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The check box between the Play and Pause shortcut fields in Options: checked, Play and Pause
/// share one shortcut (PlayMode.Locked). The mode is kept for the whole program; ticking the box
/// changes it and tells the KeyCaptured handlers.
/// </summary>
internal sealed class KeyCaptureBox : UserControl
{
    public delegate void KeyCapturedHandler(PlayMode mode);

    private static PlayMode playMode = PlayMode.Unlocked;
    private readonly CheckBox lockBox = new CheckBox();
    private KeyCapturedHandler keyCaptured;

    public KeyCaptureBox()
    {
        lockBox.Dock = DockStyle.Right;
        lockBox.Width = 20;
        lockBox.CheckAlign = ContentAlignment.MiddleCenter;
        lockBox.Checked = playMode == PlayMode.Locked;
        lockBox.CheckedChanged += OnLockChanged;
        Controls.Add(lockBox);
    }

    public static void SetPlayMode(PlayMode mode)
    {
        playMode = mode;
    }

    public static PlayMode GetPlayMode()
    {
        return playMode;
    }

    public void AddKeyCapturedHandler(KeyCapturedHandler handler)
    {
        keyCaptured += handler;
    }

    private void OnLockChanged(object sender, EventArgs e)
    {
        playMode = lockBox.Checked ? PlayMode.Locked : PlayMode.Unlocked;
        if (keyCaptured != null)
        {
            keyCaptured(playMode);
        }
    }
}
