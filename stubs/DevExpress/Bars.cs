// Stand-in for DevExpress XtraBars and XtraBars.Alerter: plain WinForms replacement (MenuStrip, ContextMenuStrip, popup window) of the members Periscope calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never }
    public enum BarDockStyle { None, Top }

    public class ItemClickEventArgs : EventArgs { }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; private set; }
    }

    public class LinksInfo : List<LinkPersistInfo> { }

    /// <summary>A command; every menu entry made for it follows its caption, enabled state and visibility.</summary>
    public class BarItem : Component
    {
        readonly List<ToolStripItem> entries = new List<ToolStripItem>();
        string caption;
        bool enabled = true;
        BarItemVisibility visibility;
        public int Id { get; set; }
        public string Name { get; set; }
        public event ItemClickEventHandler ItemClick;
        public string Caption { set { caption = value; entries.ForEach(e => e.Text = value); } }
        public bool Enabled { get { return enabled; } set { enabled = value; entries.ForEach(e => e.Enabled = value); } }
        public BarItemVisibility Visibility
        {
            set { visibility = value; entries.ForEach(e => e.Visible = value == BarItemVisibility.Always); }
        }

        internal virtual ToolStripMenuItem CreateEntry()
        {
            var entry = new ToolStripMenuItem(caption) { Enabled = enabled, Visible = visibility == BarItemVisibility.Always };
            entry.Click += (s, e) => ItemClick?.Invoke(this, new ItemClickEventArgs());
            entries.Add(entry);
            return entry;
        }

        internal static void AddEntries(ToolStripItemCollection target, LinksInfo links)
        {
            foreach (LinkPersistInfo link in links)
            {
                if (link.BeginGroup) target.Add(new ToolStripSeparator());
                target.Add(link.Item.CreateEntry());
            }
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarStaticItem : BarItem
    {
        public StringAlignment TextAlignment { get; set; }
    }

    public class BarSubItem : BarItem
    {
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        internal override ToolStripMenuItem CreateEntry()
        {
            ToolStripMenuItem entry = base.CreateEntry();
            AddEntries(entry.DropDownItems, LinksPersistInfo);
            return entry;
        }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar
    {
        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
    }

    /// <summary>The strip along one side of the form that holds the bars docked there.</summary>
    public class BarDockControl : Panel { }

    /// <summary>Shows its top-docked bars as a menu strip inside the top dock control when initialisation ends.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container) { container?.Add(this); }
        public List<Bar> Bars { get; } = new List<Bar>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public List<BarItem> Items { get; } = new List<BarItem>();
        public List<RepositoryItem> RepositoryItems { get; } = new List<RepositoryItem>();
        public Control Form { get; set; }
        public Bar MainMenu { get; set; }
        public int MaxItemId { get; set; }

        public void BeginInit() { }

        public void EndInit()
        {
            BarDockControl top = DockControls.Find(d => d.Dock == DockStyle.Top);
            if (top == null) return;
            foreach (Bar bar in Bars)
            {
                // This stub builds only top-docked bars. DevExpress also shows floating bars
                // (BarDockStyle.None).
                if (bar.DockStyle != BarDockStyle.Top) continue;
                var strip = new MenuStrip { Dock = DockStyle.Fill, Text = bar.Text };
                BarItem.AddEntries(strip.Items, bar.LinksPersistInfo);
                top.Controls.Add(strip);
                top.Height = strip.PreferredSize.Height;
                if (bar == MainMenu && Form is Form form) form.MainMenuStrip = strip;
            }
        }
    }

    /// <summary>A context menu of its links, shown at a screen point.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        ContextMenuStrip menu;
        public PopupMenu(IContainer container) { container?.Add(this); }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public void ShowPopup(Point screenPoint)
        {
            // The menu is built on the first show only, so links added later never appear in this
            // stub. DevExpress shows the current links each time.
            if (menu == null)
            {
                menu = new ContextMenuStrip();
                BarItem.AddEntries(menu.Items, LinksPersistInfo);
            }
            menu.Show(screenPoint);
        }
        public void BeginInit() { }
        public void EndInit() { }
        protected override void Dispose(bool disposing)
        {
            if (disposing) menu?.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraBars.Alerter
{
    public enum AlertFormDisplaySpeed { Slow }
    public enum AlertFormShowingEffect { SlideHorizontal }

    /// <summary>Shows small windows with a caption, text and image at the bottom right of the screen that close after AutoFormDelay ms.</summary>
    public class AlertControl : Component
    {
        static readonly List<Form> open = new List<Form>();
        public AlertControl(IContainer container) { container?.Add(this); }
        public int AutoFormDelay { get; set; } = 7000;
        public bool AutoHeight { get; set; }
        /// <summary>
        /// This stub never reads FormDisplaySpeed, FormShowingEffect, ShowPinButton or
        /// ShowToolTips, so the window appears without animation or a pin button, unlike in
        /// DevExpress.
        /// </summary>
        public AlertFormDisplaySpeed FormDisplaySpeed { get; set; }
        public AlertFormShowingEffect FormShowingEffect { get; set; }
        public bool ShowPinButton { get; set; }
        public bool ShowToolTips { get; set; }

        public void Show(Form owner, string caption, string text, Image image)
        {
            var form = new AlertForm { Text = caption, Size = new Size(300, 90) };
            var picture = new PictureBox { Image = image, Dock = DockStyle.Left, Width = 60, SizeMode = PictureBoxSizeMode.CenterImage };
            var title = new Label { Text = caption, Dock = DockStyle.Top, Height = 20, Font = new Font(form.Font, FontStyle.Bold) };
            var body = new Label { Text = text, Dock = DockStyle.Fill };
            form.Controls.Add(body);
            form.Controls.Add(title);
            form.Controls.Add(picture);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - (form.Height + 8) * (open.Count + 1));
            var timer = new Timer { Interval = AutoFormDelay };
            // Disposed rather than closed: Mono ignores Close on a form while a modal dialog has disabled it.
            timer.Tick += (s, e) => form.Dispose();
            form.Disposed += (s, e) => { timer.Dispose(); open.Remove(form); };
            open.Add(form);
            form.Show(owner);
            timer.Start();
        }

        class AlertForm : Form
        {
            public AlertForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                Padding = new Padding(4);
                StartPosition = FormStartPosition.Manual;
                ShowInTaskbar = false;
                TopMost = true;
                BackColor = SystemColors.Info;
            }
            protected override bool ShowWithoutActivation { get { return true; } }
        }
    }
}
