// Stand-in for DevExpress XtraNavBar and XtraNavBar.ViewInfo: plain WinForms (owner-drawn control) replacement of the members Periscope calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraNavBar.ViewInfo;

namespace DevExpress.XtraNavBar
{
    public enum NavBarGroupStyle { Default, LargeIconsList, SmallIconsList }
    public enum NavBarImage { Small }
    [Flags] public enum NavBarDragDrop { Default = 0, AllowOuterDrop = 1 }
    public enum NavBarHitTest { None, GroupCaption, Link }

    public class NavBarLinkEventArgs : EventArgs { }
    public delegate void NavBarLinkEventHandler(object sender, NavBarLinkEventArgs e);

    /// <summary>A command shown as a link in one or more groups.</summary>
    public class NavBarItem : Component
    {
        string caption;
        bool enabled = true;
        public string Name { get; set; }
        public string Hint { get; set; }
        public object Tag { get; set; }
        public Image LargeImage { get; set; }
        public AppearanceObject AppearanceHotTracked { get; } = new AppearanceObject();
        public List<NavBarItemLink> Links { get; } = new List<NavBarItemLink>();
        public event NavBarLinkEventHandler LinkClicked;
        public string Caption { get { return caption; } set { caption = value; Repaint(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Repaint(); } }
        void Repaint() { foreach (NavBarItemLink l in Links) l.NavBar?.Invalidate(); }
        internal void RaiseLinkClicked() { LinkClicked?.Invoke(this, new NavBarLinkEventArgs()); }
    }

    public class NavBarItemLink
    {
        public NavBarItemLink(NavBarItem item) { Item = item; }
        public NavBarItem Item { get; private set; }
        public NavBarGroup Group { get; internal set; }
        public NavBarControl NavBar { get { return Group?.NavBar; } }
        public string Caption { get { return Item.Caption; } }
        public void PerformClick() { Item.RaiseLinkClicked(); }
    }

    public class NavBarItemLinkCollection : Collection<NavBarItemLink>
    {
        readonly NavBarGroup group;
        internal NavBarItemLinkCollection(NavBarGroup group) { this.group = group; }
        public void AddRange(IEnumerable<NavBarItemLink> links) { foreach (NavBarItemLink l in links) Add(l); }
        protected override void InsertItem(int index, NavBarItemLink link)
        {
            base.InsertItem(index, link);
            link.Group = group;
            link.Item.Links.Add(link);
            group.NavBar?.Changed();
        }
        protected override void RemoveItem(int index)
        {
            NavBarItemLink link = this[index];
            if (group.SelectedLink == link) group.SelectedLink = null;
            base.RemoveItem(index);
            link.Item.Links.Remove(link);
            group.NavBar?.Changed();
        }
        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }
    }

    /// <summary>A captioned group of links; clicking its caption folds it.</summary>
    public class NavBarGroup : Component
    {
        bool expanded;
        NavBarItemLink selectedLink;
        public NavBarGroup() { ItemLinks = new NavBarItemLinkCollection(this); }
        public NavBarControl NavBar { get; internal set; }
        public NavBarItemLinkCollection ItemLinks { get; private set; }
        public string Caption { get; set; }
        public string Name { get; set; }
        public Image LargeImage { get; set; }
        public NavBarGroupStyle GroupStyle { get; set; }
        public NavBarImage GroupCaptionUseImage { get; set; }
        public NavBarDragDrop DragDropFlags { get; set; }
        public bool Expanded { get { return expanded; } set { expanded = value; NavBar?.Changed(); } }

        /// <summary>Selecting a link here clears the selection of the other groups.</summary>
        public NavBarItemLink SelectedLink
        {
            get { return selectedLink; }
            set
            {
                selectedLink = value;
                if (value != null && NavBar != null)
                    foreach (NavBarGroup g in NavBar.Groups)
                        if (g != this) g.selectedLink = null;
                NavBar?.Invalidate();
            }
        }
        public int SelectedLinkIndex
        {
            set { SelectedLink = value >= 0 && value < ItemLinks.Count ? ItemLinks[value] : null; }
        }

        public NavBarItemLink AddItem() { return InsertItem(ItemLinks.Count); }
        public NavBarItemLink InsertItem(int index)
        {
            var item = new NavBarItem();
            NavBar?.Items.Add(item);
            var link = new NavBarItemLink(item);
            ItemLinks.Insert(index, link);
            return link;
        }
    }

    public class NavBarGroupCollection : Collection<NavBarGroup>
    {
        readonly NavBarControl owner;
        internal NavBarGroupCollection(NavBarControl owner) { this.owner = owner; }
        public void AddRange(IEnumerable<NavBarGroup> groups) { foreach (NavBarGroup g in groups) Add(g); }
        protected override void InsertItem(int index, NavBarGroup group) { base.InsertItem(index, group); group.NavBar = owner; owner.Changed(); }
    }

    public class NavBarItemCollection : List<NavBarItem> { }

    public class NavBarAppearances
    {
        public AppearanceObject ItemPressed { get; } = new AppearanceObject();
    }

    public class NavPaneOptions
    {
        public int ExpandedWidth { get; set; }
    }

    public class NavBarHitInfo
    {
        public NavBarHitTest HitTest { get; internal set; }
        public NavBarGroup Group { get; internal set; }
        public NavBarItemLink Link { get; internal set; }
        public bool InGroup { get { return Group != null; } }
        public bool InLink { get { return Link != null; } }
    }

    /// <summary>Groups stacked one below the other, each with its caption and, when expanded, its links.</summary>
    public class NavBarControl : Control, ISupportInitialize
    {
        readonly VScrollBar scroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
        readonly ExplorerBarNavBarViewInfo viewInfo;
        NavBarItemLink hotLink;
        int updating;

        public NavBarControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            AllowDrop = true;
            Groups = new NavBarGroupCollection(this);
            viewInfo = new ExplorerBarNavBarViewInfo(this);
            scroll.Scroll += (s, e) => viewInfo.TopY = scroll.Value;
            Controls.Add(scroll);
        }

        public NavBarGroupCollection Groups { get; private set; }
        public NavBarItemCollection Items { get; } = new NavBarItemCollection();
        public NavBarAppearances Appearance { get; } = new NavBarAppearances();
        public NavPaneOptions OptionsNavPane { get; } = new NavPaneOptions();
        public NavBarGroup ActiveGroup { get; set; }
        public bool AllowSelectedLink { get; set; }
        public NavBarDragDrop DragDropFlags { get; set; }
        public bool ExplorerBarShowGroupButtons { get; set; }
        public int LinkInterval { get; set; } = 2;
        public bool StoreDefaultPaintStyleName { get; set; }

        public void BeginInit() { }
        public void EndInit() { Changed(); }
        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (--updating == 0) Changed(); }

        internal void Changed()
        {
            if (updating > 0) return;
            viewInfo.Calc();
            Invalidate();
        }

        internal void UpdateScroll(int contentHeight)
        {
            bool needed = contentHeight > ClientSize.Height && ClientSize.Height > 0;
            if (scroll.Visible != needed) scroll.Visible = needed;
            if (!needed) return;
            scroll.Maximum = contentHeight;
            scroll.LargeChange = ClientSize.Height;
            scroll.Value = Math.Min(viewInfo.TopY, scroll.Maximum);
        }

        internal int LayoutWidth { get { return ClientSize.Width - (scroll.Visible ? scroll.Width : 0); } }

        public NavBarHitInfo CalcHitInfo(Point point)
        {
            viewInfo.Calc();
            var hit = new NavBarHitInfo();
            foreach (NavBarGroup g in Groups)
            {
                NavGroupInfoArgs gi = viewInfo.GetGroupInfo(g);
                if (!gi.Bounds.Contains(point)) continue;
                hit.Group = g;
                if (gi.CaptionBounds.Contains(point)) hit.HitTest = NavBarHitTest.GroupCaption;
                foreach (NavBarItemLink l in g.ItemLinks)
                    if (g.Expanded && viewInfo.GetLinkInfo(l).Bounds.Contains(point)) { hit.Link = l; hit.HitTest = NavBarHitTest.Link; }
            }
            return hit;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            viewInfo.Calc();
            Graphics gr = e.Graphics;
            gr.Clear(BackColor);
            using (var bold = new Font(Font, FontStyle.Bold))
                foreach (NavBarGroup g in Groups)
                {
                    NavGroupInfoArgs gi = viewInfo.GetGroupInfo(g);
                    gr.FillRectangle(SystemBrushes.Control, gi.CaptionBounds);
                    TextRenderer.DrawText(gr, g.Caption, bold, Rectangle.Inflate(gi.CaptionBounds, -6, 0), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    if (!g.Expanded) continue;
                    foreach (NavBarItemLink l in g.ItemLinks) PaintLink(gr, g, l, viewInfo.GetLinkInfo(l));
                }
            base.OnPaint(e);
        }

        void PaintLink(Graphics gr, NavBarGroup g, NavBarItemLink l, NavLinkInfoArgs li)
        {
            bool selected = AllowSelectedLink && g.SelectedLink == l;
            if (selected) gr.FillRectangle(SystemBrushes.GradientInactiveCaption, li.Bounds);
            if (l.Item.LargeImage != null) gr.DrawImage(l.Item.LargeImage, li.ImageBounds);
            Font font = selected && Appearance.ItemPressed.Font != null ? Appearance.ItemPressed.Font : Font;
            Color color = !l.Item.Enabled ? SystemColors.GrayText
                : l == hotLink ? (l.Item.AppearanceHotTracked.ForeColor.IsEmpty ? SystemColors.HotTrack : l.Item.AppearanceHotTracked.ForeColor)
                : ForeColor;
            TextRenderer.DrawText(gr, l.Caption, font, li.CaptionRectangle, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetHotLink(CalcHitInfo(e.Location).Link);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHotLink(null);
        }

        void SetHotLink(NavBarItemLink link)
        {
            if (link == hotLink) return;
            hotLink = link;
            ToolTipController.SetToolTip(this, link?.Item.Hint);
            Invalidate();
        }

        /// <summary>A left click on a caption folds the group; on an enabled link it selects the link and raises its LinkClicked.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            NavBarHitInfo hit = CalcHitInfo(e.Location);
            if (hit.Group != null) ActiveGroup = hit.Group;
            if (hit.HitTest == NavBarHitTest.GroupCaption) hit.Group.Expanded = !hit.Group.Expanded;
            else if (hit.Link != null && hit.Link.Item.Enabled)
            {
                if (AllowSelectedLink) hit.Group.SelectedLink = hit.Link;
                hit.Link.PerformClick();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            viewInfo.TopY -= e.Delta / 4;
        }

        /// <summary>Drops from outside are accepted over a link of a group that allows them.</summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            NavBarHitInfo hit = CalcHitInfo(PointToClient(new Point(e.X, e.Y)));
            NavBarDragDrop flags = hit.Group == null ? DragDropFlags : hit.Group.DragDropFlags == NavBarDragDrop.Default ? DragDropFlags : hit.Group.DragDropFlags;
            bool accept = hit.Link != null && (flags & NavBarDragDrop.AllowOuterDrop) != 0;
            e.Effect = !accept ? DragDropEffects.None : (e.AllowedEffect & DragDropEffects.Copy) != 0 ? DragDropEffects.Copy : e.AllowedEffect & DragDropEffects.Move;
            SetHotLink(accept ? hit.Link : null);
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            SetHotLink(null);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Changed();
        }
    }
}

namespace DevExpress.XtraNavBar.ViewInfo
{
    public class NavGroupInfoArgs
    {
        public Rectangle Bounds { get; internal set; }
        internal Rectangle CaptionBounds { get; set; }
    }

    public class NavLinkInfoArgs
    {
        internal Rectangle Bounds { get; set; }
        internal Rectangle ImageBounds { get; set; }
        public Rectangle CaptionRectangle { get; internal set; }
    }

    /// <summary>Where each group and link lies; TopY is how far the content is scrolled up.</summary>
    public class NavBarViewInfo
    {
        const int CaptionHeight = 24;
        readonly NavBarControl navBar;
        readonly Dictionary<NavBarGroup, NavGroupInfoArgs> groups = new Dictionary<NavBarGroup, NavGroupInfoArgs>();
        readonly Dictionary<NavBarItemLink, NavLinkInfoArgs> links = new Dictionary<NavBarItemLink, NavLinkInfoArgs>();
        int topY, contentHeight;

        internal NavBarViewInfo(NavBarControl navBar) { this.navBar = navBar; }

        public int TopY
        {
            get { return topY; }
            set
            {
                int max = Math.Max(0, contentHeight - navBar.ClientSize.Height);
                topY = Math.Max(0, Math.Min(max, value));
                navBar.Changed();
            }
        }

        /// <summary>The explorer bar has no scroll buttons.</summary>
        public Rectangle UpButtonBounds { get { return Rectangle.Empty; } }

        public NavGroupInfoArgs GetGroupInfo(NavBarGroup group) { return groups.TryGetValue(group, out NavGroupInfoArgs gi) ? gi : new NavGroupInfoArgs(); }
        public NavLinkInfoArgs GetLinkInfo(NavBarItemLink link) { return links.TryGetValue(link, out NavLinkInfoArgs li) ? li : new NavLinkInfoArgs(); }

        internal void Calc()
        {
            groups.Clear();
            links.Clear();
            int width = navBar.LayoutWidth, y = 2 - topY;
            int textHeight = navBar.Font.Height;
            foreach (NavBarGroup g in navBar.Groups)
            {
                var gi = new NavGroupInfoArgs { CaptionBounds = new Rectangle(0, y, width, CaptionHeight) };
                int top = y;
                y += CaptionHeight + 2;
                if (g.Expanded)
                {
                    int image = g.GroupStyle == NavBarGroupStyle.LargeIconsList ? 32 : 16;
                    int h = Math.Max(image, textHeight) + 4;
                    foreach (NavBarItemLink l in g.ItemLinks)
                    {
                        links[l] = new NavLinkInfoArgs
                        {
                            Bounds = new Rectangle(4, y, width - 8, h),
                            ImageBounds = new Rectangle(8, y + (h - image) / 2, image, image),
                            CaptionRectangle = new Rectangle(12 + image, y, width - 16 - image, h)
                        };
                        y += h + navBar.LinkInterval;
                    }
                }
                gi.Bounds = new Rectangle(0, top, width, y - top);
                groups[g] = gi;
                y += 6;
            }
            contentHeight = y + topY;
            navBar.UpdateScroll(contentHeight);
        }
    }

    public class ExplorerBarNavBarViewInfo : NavBarViewInfo
    {
        internal ExplorerBarNavBarViewInfo(NavBarControl navBar) : base(navBar) { }
    }
}
