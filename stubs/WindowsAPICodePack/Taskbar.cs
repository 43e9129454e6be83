// Stand-in for Microsoft.WindowsAPICodePack.Taskbar (the Windows taskbar's thumbnail toolbar): the
// members Periscope calls. There is no Windows taskbar here, so IsPlatformSupported is false and
// no buttons are shown.
using System;
using System.Drawing;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class ThumbnailButtonClickedEventArgs : EventArgs
    {
    }

    public class ThumbnailToolBarButton
    {
        public ThumbnailToolBarButton(Icon icon, string tooltip)
        {
        }

        public event EventHandler<ThumbnailButtonClickedEventArgs> Click;
    }

    public class ThumbnailToolBarManager
    {
        public void AddButtons(IntPtr windowHandle, params ThumbnailToolBarButton[] buttons)
        {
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
