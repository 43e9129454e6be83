/*
 * Shows a Grasshopper document in a lightweight preview so the user can select objects, then
 * closes and reports the chosen action through public flags and DialogResult. After the window
 * closes, the caller reads CopyRequested, CopyAsDisabledRequested, OpenOriginalRequested with
 * LockSolverOnOpen, or OpenAnotherFileRequested, together with SelectedIds. "Another File..." sets
 * Retry, and the copy and open buttons set OK. Selection changes in the preview enable or disable
 * the copy buttons and the selection-based context-menu items. On each resize, the search bar is
 * placed just above the 52 px bottom bar, and the buttons are laid out in a left group and a
 * right-aligned group.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;

namespace Periscope
{
    internal sealed class PreviewWindow : Form
    {
        /// <summary>
        /// Kept only to pass to the cluster tree window; the preview control receives the document
        /// directly in the constructor.
        /// </summary>
        private readonly GH_Document _document;
        private readonly string _fileName;
        private readonly LightweightPreviewControl _preview;
        private readonly ComponentSearchBar _search;
        private readonly Button _clusterTreeButton;
        private readonly Button _findButton;
        private readonly Button _changeFileButton;
        private readonly Button _openDirectButton;
        private readonly Button _openLockedButton;
        private readonly Button _copyAsDisabledButton;
        private readonly Button _copyButton;

        private readonly ToolStripMenuItem _ctxUpstream;
        private readonly ToolStripMenuItem _ctxDownstream;
        private readonly ToolStripMenuItem _ctxConnected;
        private readonly ToolStripMenuItem _ctxZoomSelected;

        /// <summary>
        /// These request flags are set only by button clicks, and each click closes the window;
        /// closing with Escape or the title bar leaves them all false.
        /// </summary>
        public bool CopyRequested { get; private set; }
        public bool CopyAsDisabledRequested { get; private set; }
        public bool OpenOriginalRequested { get; private set; }
        public bool OpenAnotherFileRequested { get; private set; }
        public bool LockSolverOnOpen { get; private set; }
        /// <summary>
        /// Read from the preview control each time the property is accessed, so after closing it
        /// gives whatever the preview held when the window shut.
        /// </summary>
        public IEnumerable<Guid> SelectedIds => _preview.SelectedIds;

        /// <summary>
        /// initialSelectedIds may be null; it is applied in the Shown handler after the view has
        /// been fitted to the whole document.
        /// </summary>
        public PreviewWindow(GH_Document document, string fileName, IEnumerable<Guid> initialSelectedIds = null)
        {
            _document = document;
            _fileName = fileName;

            Text = "Periscope (Speed) - " + fileName;
            Icon = PeriscopeIcons.FormIcon;
            Width = 1080;
            Height = 760;
            MinimumSize = new Size(860, 480);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            // KeyPreview lets OnWindowKeyDown see Ctrl+F, Escape and Ctrl+A before the focused
            // child control does.
            KeyPreview = true;

            // Safe-open mode is off here: clicks select objects instead of marking them to disable.
            _preview = new LightweightPreviewControl(document, safeOpenMode: false)
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(_preview);

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add("Select All", null, (s,e) => _preview.SelectAll());
            _ctxUpstream = new ToolStripMenuItem("Select Upstream", null, (s,e) => _preview.SelectConnected(ConnectionDirection.Upstream));
            _ctxDownstream = new ToolStripMenuItem("Select Downstream", null, (s,e) => _preview.SelectConnected(ConnectionDirection.Downstream));
            _ctxConnected = new ToolStripMenuItem("Select Connected", null, (s,e) => _preview.SelectConnected(ConnectionDirection.Connected));
            contextMenu.Items.Add(_ctxUpstream);
            contextMenu.Items.Add(_ctxDownstream);
            contextMenu.Items.Add(_ctxConnected);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("Zoom Extents", null, (s,e) => _preview.FitAll());
            _ctxZoomSelected = new ToolStripMenuItem("Zoom Selected", null, (s,e) => _preview.ZoomSelected());
            contextMenu.Items.Add(_ctxZoomSelected);
            // The enabled state is recomputed each time the menu opens, so it matches the
            // selection at that moment.
            contextMenu.Opening += (s,e) => UpdateContextMenuState();
            _preview.PreviewMenu = contextMenu;

            // Bottom button bar height is 52 px.
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 52 };
            Controls.Add(bottom);
            // Sent to the back so the docked bar claims its 52 px first and the fill-docked
            // preview takes the remaining space above it.
            bottom.SendToBack();

            // The search bar calls back into the preview to count and to find matches. It is added
            // to the form, not to the bottom panel, so it can float over the preview; its position
            // is set by PositionSearchControls rather than by docking.
            _search = new ComponentSearchBar(
                (q, options) => _preview.CountComponentMatches(q, options),
                (q, options) => _preview.FindComponents(q, options))
            {
                Dock = DockStyle.None,
                Width = 530,
                Height = 66,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            Controls.Add(_search);

            // Widths are fixed pixel values that PositionButtons relies on when it packs the two
            // groups.
            _findButton = MakeButton("Find", 58);
            _clusterTreeButton = MakeButton("Cluster Tree", 92);
            _changeFileButton = MakeButton("Another File...", 98);
            _openDirectButton = MakeButton("Open Normally", 108);
            _openLockedButton = MakeButton("Open with Solver Locked", 160);
            _copyAsDisabledButton = MakeButton("Copy as Disabled", 126);
            _copyButton = MakeButton("Copy Selected", 108);

            // Delays are in milliseconds, and ShowAlways keeps tips working even when the window
            // is inactive.
            var tips = new ToolTip
            {
                AutoPopDelay = 9000,
                InitialDelay = 450,
                ReshowDelay = 100,
                ShowAlways = true
            };
            tips.SetToolTip(_findButton, "Search components in this definition by name, nickname, input/output, or type.");
            tips.SetToolTip(_clusterTreeButton, "Show clusters and nested clusters in this definition.");
            tips.SetToolTip(_changeFileButton, "Close this preview and choose another Grasshopper definition to preview instead.");
            tips.SetToolTip(_openDirectButton, "Close Periscope and open this definition without changing the current solver state.");
            tips.SetToolTip(_openLockedButton, "Close Periscope, lock the Grasshopper solver, and open this definition.");
            tips.SetToolTip(_copyAsDisabledButton, "Copy the selected objects with all copied active objects set to Disabled. The source definition is not changed. Paste into Grasshopper with Ctrl+Shift+V.");
            tips.SetToolTip(_copyButton, "Copy the selected objects while preserving their current Enabled/Disabled state. Paste into Grasshopper with Ctrl+Shift+V.");

            bottom.Controls.AddRange(new Control[]
            {
                _findButton,
                _clusterTreeButton,
                _changeFileButton,
                _openDirectButton,
                _openLockedButton,
                _copyAsDisabledButton,
                _copyButton
            });

            // The first layout happens before the form has its final size, so it is repeated on
            // every Resize and again in Shown.
            PositionSearchControls();
            Resize += (s,e) => PositionSearchControls();
            _findButton.Click += (s,e) => ShowSearch();
            // Closing the search restores both buttons, although ShowSearch hides only the Find
            // button.
            _search.SearchClosed += (s,e) => { _findButton.Visible = true; _clusterTreeButton.Visible = true; };

            PositionButtons(bottom);
            bottom.Resize += (s,e) => PositionButtons(bottom);

            _preview.SelectionChanged += (s,e) => UpdateSelection();
            _clusterTreeButton.Click += (s,e) => ShowClusterTree();

            _changeFileButton.Click += (s,e) =>
            {
                OpenAnotherFileRequested = true;
                // Retry is the signal that tells the caller to pick another file instead of acting
                // on this document.
                DialogResult = DialogResult.Retry;
                Close();
            };

            _openDirectButton.Click += (s,e) => OpenDocument(false);

            _openLockedButton.Click += (s,e) => OpenDocument(true);

            _copyAsDisabledButton.Click += (s,e) =>
            {
                CopyAsDisabledRequested = true;
                // Both copy buttons return OK; the caller tells them apart only by which flag is
                // true.
                DialogResult = DialogResult.OK;
                Close();
            };

            _copyButton.Click += (s,e) =>
            {
                CopyRequested = true;
                DialogResult = DialogResult.OK;
                Close();
            };

            KeyDown += OnWindowKeyDown;

            // FitAll runs first so that a later ZoomSelected replaces the whole-document view. The
            // zoom happens only if at least one of the initial ids actually ended up selected.
            Shown += (s, e) =>
            {
                _preview.FitAll();
                if (initialSelectedIds != null)
                {
                    _preview.SetSelection(initialSelectedIds);
                    if (_preview.SelectedCount > 0) _preview.ZoomSelected();
                }
                PositionSearchControls();
                _preview.Focus();
            };

            // Runs once at construction so the copy buttons and menu items start in the right
            // state before any SelectionChanged event fires.
            UpdateSelection();
        }

        /// <summary>
        /// Shared by both open buttons; the caller reads lockSolver back through LockSolverOnOpen.
        /// </summary>
        private void OpenDocument(bool lockSolver)
        {
            LockSolverOnOpen = lockSolver;
            OpenOriginalRequested = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The bar is repositioned before it is shown, and it is brought to the front because it
        /// overlaps the fill-docked preview.
        /// </summary>
        private void ShowSearch()
        {
            _findButton.Visible = false;
            PositionSearchControls();
            _search.ShowSearch();
            _search.BringToFront();
        }

        /// <summary>
        /// The top edge is the client height minus the bar, the search height and a 6 px gap,
        /// clamped to 8. For example, a client height of 700 gives 700 - 52 - 66 - 6 = 576; a
        /// height of 120 would give -4, which is clamped to 8.
        /// </summary>
        private void PositionSearchControls()
        {
            int bottomBarHeight = 52;
            int margin = 8;

            _search.Left = margin;
            _search.Top = Math.Max(
                margin,
                ClientSize.Height - bottomBarHeight - _search.Height - 6);
        }

        /// <summary>
        /// Top 11 centres the 30 px button vertically in the 52 px bar: (52 - 30) / 2 = 11.
        /// </summary>
        private static Button MakeButton(string text, int width)
        {
            return new Button { Text = text, Width = width, Height = 30, Top = 11 };
        }

        /// <summary>
        /// The left group is packed from x = 10 with 7 px gaps: Find at 10, Cluster Tree at 75 and
        /// Another File at 174. The right group is packed leftwards from the right edge. For a
        /// panel 1064 wide, Copy Selected sits at 946, Copy as Disabled at 813, Open with Solver
        /// Locked at 646 and Open Normally at 531.
        /// </summary>
        private void PositionButtons(Panel panel)
        {
            int x = 10;
            foreach (var b in new[] { _findButton, _clusterTreeButton, _changeFileButton })
            {
                b.Left = x; x += b.Width + 7;
            }

            int right = panel.ClientSize.Width - 10;
            foreach (var b in new[] { _copyButton, _copyAsDisabledButton, _openLockedButton, _openDirectButton })
            {
                b.Left = right - b.Width;
                right = b.Left - 7;
            }
        }

        /// <summary>
        /// SuppressKeyPress keeps each handled shortcut from also reaching the focused control.
        /// </summary>
        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                ShowSearch();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Escape works in two stages: the first press hides an open search and returns focus
            // to the preview, and the next press closes the window without setting any request
            // flag.
            if (e.KeyCode == Keys.Escape)
            {
                if (_search.SearchVisible)
                {
                    _search.HideSearch();
                    _preview.Focus();
                }
                else
                {
                    Close();
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.A)
            {
                _preview.SelectAll();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// The cluster tree is shown modally, owned by this window, and disposed once it closes.
        /// </summary>
        private void ShowClusterTree()
        {
            using (var window = new ClusterTreeWindow(_document, _fileName))
                window.ShowDialog(this);
        }

        /// <summary>
        /// These four items act on the current selection, so they are disabled when nothing is
        /// selected; Select All and Zoom Extents stay enabled.
        /// </summary>
        private void UpdateContextMenuState()
        {
            bool anySelected = _preview.SelectedCount > 0;
            _ctxUpstream.Enabled = anySelected;
            _ctxDownstream.Enabled = anySelected;
            _ctxConnected.Enabled = anySelected;
            _ctxZoomSelected.Enabled = anySelected;
        }

        private void UpdateSelection()
        {
            bool any = _preview.SelectedCount > 0;
            _copyButton.Enabled = any;
            _copyAsDisabledButton.Enabled = any;
            UpdateContextMenuState();
        }
    }
}
