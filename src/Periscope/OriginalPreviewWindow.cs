/*
 * Shows a Grasshopper document on a canvas with ModifiersEnabled off, as a modal dialog. The user
 * can select, search, expand the selection along connections and zoom. Each closing button sets
 * one public request flag and a DialogResult, and the caller reads them after the dialog returns.
 * Loading is deferred: the canvas starts hidden behind a loading panel, and the Shown event starts
 * a short timer whose tick attaches the document. Selection lives in the document's own Selected
 * flags, and UpdateSelection must run after every change so the buttons and menu items follow it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Periscope
{
    internal sealed class OriginalPreviewWindow : Form
    {
        private readonly GH_Document _document;
        private readonly string _fileName;
        private readonly PeriscopeOriginalCanvas _canvas;
        /// <summary>
        /// Built once from the document at construction; ExpandSelection queries it for connected
        /// objects.
        /// </summary>
        private readonly ConnectionGraph _graph;
        private readonly ComponentSearchBar _search;
        private readonly Panel _loadingPanel;
        private readonly ProgressBar _loadingBar;
        private readonly Timer _loadTimer;
        private readonly Button _clusterTreeButton;
        private readonly Button _findButton, _changeFileButton, _openDirectButton, _openLockedButton, _copyAsDisabledButton, _copyButton;
        private readonly ToolStripMenuItem _ctxUpstream, _ctxDownstream, _ctxConnected, _ctxZoomSelected;
        /// <summary>
        /// Set only after the document is attached, so LoadOriginalCanvas never attaches it twice.
        /// </summary>
        private bool _canvasLoaded;

        /// <summary>
        /// At most one of these request flags is set per session; closing with Escape or the title
        /// bar leaves them all false.
        /// </summary>
        public bool CopyRequested { get; private set; }
        public bool CopyAsDisabledRequested { get; private set; }
        public bool OpenOriginalRequested { get; private set; }
        public bool OpenAnotherFileRequested { get; private set; }
        public bool LockSolverOnOpen { get; private set; }
        /// <summary>
        /// Re-read from the document's current selection each time it is enumerated, so the caller
        /// sees the state at close.
        /// </summary>
        public IEnumerable<Guid> SelectedIds => _document.SelectedObjects().Select(x => x.InstanceGuid);

        public OriginalPreviewWindow(GH_Document document, string fileName)
        {
            _document = document;
            _fileName = fileName;
            _graph = new ConnectionGraph(document);
            Text = "Periscope (Original) - " + fileName;
            Icon = PeriscopeIcons.FormIcon;
            Width = 1080; Height = 760; MinimumSize = new Size(860, 480);
            StartPosition = FormStartPosition.CenterParent; ShowInTaskbar = false; KeyPreview = true;

            // Kept hidden until LoadOriginalCanvas attaches the document; the loading panel covers
            // its area until then.
            _canvas = new PeriscopeOriginalCanvas { Dock = DockStyle.Fill, Visible = false, ModifiersEnabled = false };
            _canvas.SpecialDoubleClick = PreviewSpecial;
            _canvas.SelectionChangedCallback = UpdateSelection;
            Controls.Add(_canvas);

            var menu = new ContextMenuStrip();
            menu.Items.Add("Select All", null, (s,e) => { _document.SelectAll(); UpdateSelection(); });
            _ctxUpstream = new ToolStripMenuItem("Select Upstream", null, (s,e) => ExpandSelection(ConnectionDirection.Upstream));
            _ctxDownstream = new ToolStripMenuItem("Select Downstream", null, (s,e) => ExpandSelection(ConnectionDirection.Downstream));
            _ctxConnected = new ToolStripMenuItem("Select Connected", null, (s,e) => ExpandSelection(ConnectionDirection.Connected));
            menu.Items.Add(_ctxUpstream); menu.Items.Add(_ctxDownstream); menu.Items.Add(_ctxConnected);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Zoom Extents", null, (s,e) => ZoomExtents());
            _ctxZoomSelected = new ToolStripMenuItem("Zoom Selected", null, (s,e) => ZoomSelected());
            menu.Items.Add(_ctxZoomSelected);
            // Recomputed on every opening, so expand and zoom-selected are disabled while nothing
            // is selected.
            menu.Opening += (s,e) => UpdateContextMenuState();
            _canvas.PreviewMenu = menu;

            _loadingPanel = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.Control };
            var loadingTitle = new Label { AutoSize = false, Height = 28, TextAlign = ContentAlignment.MiddleCenter, Text = "Loading Original preview..." };
            var loadingNote = new Label { AutoSize = false, Height = 24, TextAlign = ContentAlignment.MiddleCenter, Text = "Preparing the Grasshopper canvas. Large definitions can take a while." };
            _loadingBar = new ProgressBar { Width = 360, Height = 18, Style = ProgressBarStyle.Marquee, MarqueeAnimationSpeed = 25 };
            _loadingPanel.Controls.AddRange(new Control[] { loadingTitle, loadingNote, _loadingBar });
            _loadingPanel.Resize += (s,e) => PositionLoadingControls(_loadingPanel, loadingTitle, loadingNote, _loadingBar);
            PositionLoadingControls(_loadingPanel, loadingTitle, loadingNote, _loadingBar);
            // Brought to the front so it, rather than the hidden canvas, occupies the fill area
            // while loading.
            Controls.Add(_loadingPanel); _loadingPanel.BringToFront();

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 52 };
            // Sent to the back behind the fill-docked controls so docking gives it the bottom strip
            // before the canvas fills the rest.
            Controls.Add(bottom); bottom.SendToBack();

            // Not docked: PositionSearchControls places it just above the bottom strip, and the
            // two callbacks supply live match counts and the actual find.
            _search = new ComponentSearchBar(CountComponentMatches, FindComponents)
            {
                Dock = DockStyle.None,
                Width = 530,
                Height = 66,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.Left | AnchorStyles.Bottom
            };
            // Added to the form rather than the bottom panel, so its 66-pixel height can rise
            // above the 52-pixel strip over the canvas.
            Controls.Add(_search);

            _findButton = MakeButton("Find", 58);
            _clusterTreeButton = MakeButton("Cluster Tree", 92);
            _changeFileButton = MakeButton("Another File...", 98);
            _openDirectButton = MakeButton("Open Normally", 108);
            _openLockedButton = MakeButton("Open with Solver Locked", 160);
            _copyAsDisabledButton = MakeButton("Copy as Disabled", 126);
            _copyButton = MakeButton("Copy Selected", 108);

            var tooltip = new ToolTip { AutoPopDelay = 9000, InitialDelay = 450, ReshowDelay = 100, ShowAlways = true };
            tooltip.SetToolTip(_findButton, "Search components in this definition by name, nickname, input/output, or type.");
            tooltip.SetToolTip(_clusterTreeButton, "Show clusters and nested clusters in this definition.");
            tooltip.SetToolTip(_changeFileButton, "Close this preview and choose another Grasshopper definition to preview instead.");
            tooltip.SetToolTip(_openDirectButton, "Close Periscope and open this definition without changing the current solver state.");
            tooltip.SetToolTip(_openLockedButton, "Close Periscope, lock the Grasshopper solver, and open this definition.");
            tooltip.SetToolTip(_copyAsDisabledButton, "Copy the selected objects with all copied active objects set to Disabled. The source definition is not changed. Paste into Grasshopper with Ctrl+Shift+V.");
            tooltip.SetToolTip(_copyButton, "Copy the selected objects while preserving their current Enabled/Disabled state. Paste into Grasshopper with Ctrl+Shift+V.");

            bottom.Controls.AddRange(new Control[] { _findButton, _clusterTreeButton, _changeFileButton, _openDirectButton, _openLockedButton, _copyAsDisabledButton, _copyButton });
            PositionSearchControls();
            Resize += (s, e) => PositionSearchControls();
            _findButton.Click += (s, e) => ShowSearch();
            // ShowSearch hides only the Find button; closing the search restores both buttons.
            _search.SearchClosed += (s, e) => { _findButton.Visible = true; _clusterTreeButton.Visible = true; };
            PositionButtons(bottom);
            bottom.Resize += (s,e) => PositionButtons(bottom);
            _clusterTreeButton.Click += (s,e) => ShowClusterTree();
            // Retry separates a request for another file from the OK results used by the copy and
            // open buttons.
            _changeFileButton.Click += (s,e) => { OpenAnotherFileRequested = true; DialogResult = DialogResult.Retry; Close(); };
            _openDirectButton.Click += (s,e) => OpenDocument(false);
            _openLockedButton.Click += (s,e) => OpenDocument(true);
            _copyAsDisabledButton.Click += (s,e) => { CopyAsDisabledRequested = true; DialogResult = DialogResult.OK; Close(); };
            _copyButton.Click += (s,e) => { CopyRequested = true; DialogResult = DialogResult.OK; Close(); };
            KeyDown += OnWindowKeyDown;

            // The 120 ms delay lets the form and loading panel paint before the slower document
            // attach runs on the UI thread.
            _loadTimer = new Timer { Interval = 120 };
            _loadTimer.Tick += (s, e) => { _loadTimer.Stop(); LoadOriginalCanvas(); };
            Shown += (s, e) => { _loadTimer.Start(); PositionSearchControls(); };
            // Detaches the callbacks and the document so the canvas no longer calls into this form
            // or draws the document after closing.
            FormClosed += (s, e) =>
            {
                _loadTimer.Stop();
                _loadTimer.Dispose();
                _canvas.SpecialDoubleClick = null;
                _canvas.SelectionChangedCallback = null;
                _canvas.Document = null;
            };
            // Sets the copy buttons from any selection the document already carries before it is
            // shown.
            UpdateSelection();
        }

        private void OpenDocument(bool lockSolver)
        {
            LockSolverOnOpen = lockSolver;
            OpenOriginalRequested = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ShowSearch()
        {
            _findButton.Visible = false;
            PositionSearchControls();
            _search.ShowSearch();
            _search.BringToFront();
        }

        /// <summary>
        /// Example: a client height of 720 gives a top of 720 - 52 - 66 - 6 = 596; the floor of 8
        /// keeps it on screen in very short windows.
        /// </summary>
        private void PositionSearchControls()
        {
            int bottomBarHeight = 52;
            _search.Left = 8;
            _search.Top = Math.Max(8, ClientSize.Height - bottomBarHeight - _search.Height - 6);
        }
        /// <summary>
        /// Example: a 600-pixel-high panel gives center 300, so the title sits at 246, the bar at
        /// 284 and the note at 312; the 90 minimum keeps the title at 36 or below.
        /// </summary>
        private static void PositionLoadingControls(Panel panel, Label title, Label note, ProgressBar bar)
        {
            int center = Math.Max(90, panel.ClientSize.Height / 2);
            title.Left = 20; title.Width = Math.Max(100, panel.ClientSize.Width - 40); title.Top = center - 54;
            bar.Left = Math.Max(20, (panel.ClientSize.Width - bar.Width) / 2); bar.Top = center - 16;
            note.Left = 20; note.Width = Math.Max(100, panel.ClientSize.Width - 40); note.Top = center + 12;
        }
        /// <summary>
        /// Runs once from the timer tick; an exception while attaching shows its message and closes
        /// the window, and the wait cursor is always cleared.
        /// </summary>
        private void LoadOriginalCanvas()
        {
            if (_canvasLoaded || IsDisposed || Disposing) return;
            UseWaitCursor = true;
            try
            {
                _canvas.SuspendLayout();
                _canvas.Document = _document;
                _canvas.ResumeLayout(false);
                _canvasLoaded = true;
                _loadingPanel.Visible = false;
                _canvas.Visible = true;
                // Called after the canvas is made visible, because ZoomToObjects derives the zoom
                // from the canvas ClientSize.
                ZoomExtents();
                _canvas.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
            finally { UseWaitCursor = false; }
        }
        /// <summary>
        /// Every button shares Top 11 and Height 30, which centres it vertically in the 52-pixel
        /// bottom strip.
        /// </summary>
        private static Button MakeButton(string text, int width) => new Button { Text = text, Width = width, Height = 30, Top = 11 };

        /// <summary>
        /// Lays out the first three buttons from the left and the other four from the right edge
        /// inwards, with 7-pixel gaps. Example: a 1000-pixel-wide panel puts Copy Selected at 882
        /// and Copy as Disabled at 875 - 126 = 749.
        /// </summary>
        private void PositionButtons(Panel panel)
        {
            int x = 10;
            foreach (var b in new[] { _findButton, _clusterTreeButton, _changeFileButton }) { b.Left = x; x += b.Width + 7; }
            int right = panel.ClientSize.Width - 10;
            foreach (var b in new[] { _copyButton, _copyAsDisabledButton, _openLockedButton, _openDirectButton }) { b.Left = right - b.Width; right = b.Left - 7; }
        }

        /// <summary>
        /// KeyPreview makes the form receive these keys before the focused canvas. Escape hides an
        /// open search first and closes the window only on a second press.
        /// </summary>
        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                ShowSearch(); e.Handled = true; e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                if (_search.SearchVisible) { _search.HideSearch(); _canvas.Focus(); }
                else Close();
                e.Handled = true; e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == Keys.A)
            {
                _document.SelectAll(); UpdateSelection(); e.Handled = true; e.SuppressKeyPress = true;
            }
        }

        private void UpdateContextMenuState()
        {
            bool hasSelection = _document.SelectedObjects().Count > 0;
            _ctxUpstream.Enabled = _ctxDownstream.Enabled = _ctxConnected.Enabled = _ctxZoomSelected.Enabled = hasSelection;
        }

        /// <summary>
        /// Groups, scribbles and markups are left out of the extents; if the document holds only
        /// such objects, they are used instead so the view still moves.
        /// </summary>
        private void ZoomExtents()
        {
            var objects = _document.Objects.Where(x => x != null && x.Attributes != null && !IsDecoration(x)).ToList();
            if (objects.Count == 0) objects = _document.Objects.Where(x => x != null && x.Attributes != null).ToList();
            ZoomToObjects(objects);
        }

        /// <summary>
        /// Applies the same decoration rule as ZoomExtents, but to the current selection only.
        /// </summary>
        private void ZoomSelected()
        {
            var selected = _document.SelectedObjects().Where(x => x != null && x.Attributes != null).ToList();
            var nonDecorations = selected.Where(x => !IsDecoration(x)).ToList();
            if (nonDecorations.Count == 0) nonDecorations = selected;
            ZoomToObjects(nonDecorations);
        }

        /// <summary>
        /// Fits the union of the valid bounds into the canvas less a 140-pixel margin, then centres
        /// on it. Example: bounds 2000 by 1000 on a 1140 by 640 canvas give min(1000/2000,
        /// 500/1000) = 0.5. With no valid bounds the view is left unchanged.
        /// </summary>
        private void ZoomToObjects(IEnumerable<IGH_DocumentObject> objects)
        {
            var bounds = objects.Where(x => x != null && x.Attributes != null).Select(x => x.Attributes.Bounds).Where(IsValidBounds).ToList();
            if (bounds.Count == 0) return;
            float left = bounds.Min(x => x.Left), top = bounds.Min(x => x.Top);
            float right = bounds.Max(x => x.Right), bottom = bounds.Max(x => x.Bottom);
            RectangleF rect = RectangleF.FromLTRB(left, top, right, bottom);
            float availableWidth = Math.Max(100, _canvas.ClientSize.Width - 140);
            float availableHeight = Math.Max(100, _canvas.ClientSize.Height - 140);
            // Math.Max(1, ...) avoids dividing by zero for a zero-width or zero-height union.
            float zoom = Math.Min(availableWidth / Math.Max(1, rect.Width), availableHeight / Math.Max(1, rect.Height));
            // Clamped to the range 0.02 to 4 so a tiny object is not blown up and a huge
            // definition is not shrunk to nothing.
            zoom = Math.Max(0.02f, Math.Min(4.0f, zoom));
            PointF center = new PointF(rect.Left + rect.Width / 2f, rect.Top + rect.Height / 2f);
            _canvas.Viewport.Zoom = zoom;
            _canvas.Viewport.MidPoint = center;
            // The projection is recomputed after both zoom and midpoint are set so the repaint
            // uses the new view.
            _canvas.Viewport.ComputeProjection();
            _canvas.Invalidate();
            _canvas.Refresh();
        }

        /// <summary>
        /// Rejects near-zero, NaN and infinite rectangles so a single bad object cannot distort the
        /// Min and Max of the union.
        /// </summary>
        private static bool IsValidBounds(RectangleF b)
        {
            return b.Width > 0.01f && b.Height > 0.01f && !float.IsNaN(b.X) && !float.IsNaN(b.Y) && !float.IsNaN(b.Width) && !float.IsNaN(b.Height) && !float.IsInfinity(b.X) && !float.IsInfinity(b.Y) && !float.IsInfinity(b.Width) && !float.IsInfinity(b.Height);
        }

        private static bool IsDecoration(IGH_DocumentObject obj) => obj is GH_Group || obj is GH_Scribble || obj is GH_Markup;

        /// <summary>
        /// Used for live counts: it only counts matching objects and leaves the selection
        /// untouched; a blank query counts as zero.
        /// </summary>
        private int CountComponentMatches(string query, ComponentSearchOptions options)
        {
            if (string.IsNullOrWhiteSpace(query)) return 0;
            return _document.Objects.Count(x => ComponentSearch.GetHits(x, query, options).Count > 0);
        }

        /// <summary>
        /// Replaces the whole selection with the matches and zooms to them. With zero matches the
        /// selection is still cleared and the view stays put.
        /// </summary>
        private int FindComponents(string query, ComponentSearchOptions options)
        {
            if (string.IsNullOrWhiteSpace(query)) return 0;
            List<IGH_DocumentObject> hits = _document.Objects.Where(x => ComponentSearch.GetHits(x, query, options).Count > 0).ToList();
            _document.DeselectAll();
            foreach (IGH_DocumentObject h in hits) if (h.Attributes != null) h.Attributes.Selected = true;
            UpdateSelection();
            if (hits.Count > 0) ZoomSelected();
            return hits.Count;
        }

        /// <summary>
        /// Only clusters and script objects react to the double-click; other objects are ignored.
        /// Example title: Name "Python" with NickName "py" gives "Python (py)", while a blank or
        /// identical nickname gives just the name, or the type name if Name is null.
        /// </summary>
        private void PreviewSpecial(IGH_DocumentObject obj)
        {
            if (obj == null) return;
            GH_Cluster cluster = obj as GH_Cluster;
            if (cluster != null)
            {
                PreviewCluster(cluster);
            }
            else if (ScriptInspector.IsScript(obj))
            {
                string displayName = string.IsNullOrWhiteSpace(obj.NickName) || string.Equals(obj.NickName, obj.Name, StringComparison.Ordinal)
                    ? obj.Name ?? obj.GetType().Name
                    : obj.Name + " (" + obj.NickName + ")";
                using (var codeWindow = new ScriptCodeWindow(obj, displayName)) codeWindow.ShowDialog(this);
            }
        }
        /// <summary>
        /// Errors here show a message but keep this window open, unlike a failed load in
        /// LoadOriginalCanvas.
        /// </summary>
        private void PreviewCluster(GH_Cluster cluster)
        {
            if (cluster == null) return;
            try
            {
                GH_Document child = cluster.Document("");
                if (child == null) { MessageBox.Show("Cluster contents could not be read.", "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                using (var preview = new ClusterPreviewWindow(child, GetClusterName(cluster))) preview.ShowDialog(this);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        private void ShowClusterTree()
        {
            using (var tree = new ClusterTreeWindow(_document, _fileName)) tree.ShowDialog(this);
        }
        /// <summary>
        /// Prefers the nickname unless it is blank or the default "Cluster" in any case. Example:
        /// nickname "cluster" with name "Walls" gives "Walls"; with both blank it falls back to
        /// "Cluster".
        /// </summary>
        private static string GetClusterName(GH_Cluster cluster)
        {
            string nick = cluster?.NickName?.Trim();
            string name = cluster?.Name?.Trim();
            if (!string.IsNullOrWhiteSpace(nick) && !string.Equals(nick, "Cluster", StringComparison.OrdinalIgnoreCase)) return nick;
            return !string.IsNullOrWhiteSpace(name) ? name : "Cluster";
        }
        /// <summary>
        /// Must follow every selection change: it enables the copy buttons and menu items only
        /// while something is selected, then repaints the canvas.
        /// </summary>
        private void UpdateSelection()
        {
            bool hasSelection = _document.SelectedObjects().Count > 0;
            _copyButton.Enabled = hasSelection;
            _copyAsDisabledButton.Enabled = hasSelection;
            UpdateContextMenuState();
            _canvas.Invalidate();
        }

        /// <summary>
        /// Sends the current selection's instance ids to the graph and replaces the selection with
        /// the returned set. Objects without attributes cannot be selected and are skipped.
        /// </summary>
        private void ExpandSelection(ConnectionDirection direction)
        {
            var selected = _graph.Expand(_document.SelectedObjects().Select(x => x.InstanceGuid), direction);
            _document.DeselectAll();
            foreach (IGH_DocumentObject obj in _document.Objects)
                if (selected.Contains(obj.InstanceGuid) && obj.Attributes != null)
                    obj.Attributes.Selected = true;
            UpdateSelection();
        }
    }
}
