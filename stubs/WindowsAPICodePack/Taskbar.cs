// Stand-in for Microsoft.WindowsAPICodePack.Taskbar (the Windows taskbar's thumbnail toolbar): the
// members Periscope calls. There is no Windows taskbar here, so IsPlatformSupported is false and
// buttons added to a window are only kept.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class ThumbnailButtonClickedEventArgs : EventArgs
    {
        public ThumbnailButtonClickedEventArgs(IntPtr windowHandle, ThumbnailToolBarButton button)
        {
            WindowHandle = windowHandle;
            ThumbnailButton = button;
        }

        public IntPtr WindowHandle { get; private set; }

        public ThumbnailToolBarButton ThumbnailButton { get; private set; }
    }

    public class ThumbnailToolBarButton
    {
        public ThumbnailToolBarButton(Icon icon, string tooltip)
        {
            Icon = icon;
            Tooltip = tooltip;
        }

        public Icon Icon { get; set; }

        public string Tooltip { get; set; }

        public event EventHandler<ThumbnailButtonClickedEventArgs> Click;
    }

    public class ThumbnailToolBarManager
    {
        private readonly Dictionary<IntPtr, List<ThumbnailToolBarButton>> buttons = new Dictionary<IntPtr, List<ThumbnailToolBarButton>>();

        public void AddButtons(IntPtr windowHandle, params ThumbnailToolBarButton[] buttons)
        {
            if (!this.buttons.ContainsKey(windowHandle)) this.buttons[windowHandle] = new List<ThumbnailToolBarButton>();
            this.buttons[windowHandle].AddRange(buttons);
        }
    }

    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        private TaskbarManager()
        {
            ThumbnailToolBars = new ThumbnailToolBarManager();
        }

        public static bool IsPlatformSupported { get { return false; } }

        public static TaskbarManager Instance { get { return instance; } }

        public ThumbnailToolBarManager ThumbnailToolBars { get; private set; }
    }
}
