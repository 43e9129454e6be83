// Stand-in for DevExpress XtraTab: plain WinForms TabControl/TabPage replacement of the members Periscope calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
    public class XtraTabPage : TabPage { }

    public class XtraTabPageCollection
    {
        readonly TabControl.TabPageCollection pages;
        internal XtraTabPageCollection(TabControl.TabPageCollection pages) { this.pages = pages; }
        public void AddRange(IEnumerable<XtraTabPage> items) { foreach (XtraTabPage p in items) pages.Add(p); }
    }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public XtraTabControl() { TabPages = new XtraTabPageCollection(base.TabPages); }
        public new XtraTabPageCollection TabPages { get; private set; }
        public XtraTabPage SelectedTabPage { set { SelectedTab = value; } }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
