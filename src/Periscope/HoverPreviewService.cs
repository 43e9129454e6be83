/*
 * Delays a tooltip for whatever item the pointer is over. Track restarts a 650 ms timer only when
 * the item key changes, and the timer's Tick shows the pending text near the last tracked point.
 * Hide and Dispose cancel any pending tip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Periscope
{
    internal sealed class HoverPreviewInfo
    {
        public string Key { get; set; }
        public string Text { get; set; }
    }

    internal sealed class HoverPreviewService : IDisposable
    {
        private readonly Control _owner;
        private readonly Timer _timer;
        private readonly ToolTip _tip;
        private HoverPreviewInfo _pending;
        private string _key;
        private Point _point;

        public HoverPreviewService(Control owner)
        {
            _owner = owner;
            _timer = new Timer { Interval = 650 };
            _tip = new ToolTip { AutoPopDelay = 9000, InitialDelay = 0, ReshowDelay = 100, ShowAlways = true };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                // Nothing is shown if the item was cleared, its text is blank, or the owner is
                // gone.
                if (_pending == null || string.IsNullOrWhiteSpace(_pending.Text) || _owner == null || _owner.IsDisposed) return;
                // The tip appears 16 px right of and 20 px below the last pointer position.
                _tip.Show(_pending.Text, _owner, new Point(_point.X + 16, _point.Y + 20), 9000);
            };
        }

        public void Track(Point point, HoverPreviewInfo info)
        {
            string key = info?.Key;
            _point = point;
            // Moving within the same item only updates the point, so the running timer is not
            // restarted. A null info after a non-null key hides the tip without restarting the
            // timer.
            if (string.Equals(key, _key, StringComparison.Ordinal)) return;
            _timer.Stop();
            _tip.Hide(_owner);
            _key = key;
            _pending = info;
            if (info != null) _timer.Start();
        }

        public void Hide()
        {
            _timer.Stop();
            if (_owner != null && !_owner.IsDisposed) _tip.Hide(_owner);
            _key = null;
            _pending = null;
        }

        public void Dispose()
        {
            Hide();
            _timer.Dispose();
            _tip.Dispose();
        }
    }
}
