/*
 * Shows a Grasshopper document in a preview before it is opened and lets the user pick objects to
 * disable on open. Objects can be picked by clicking them in the preview or by checking whole type
 * rows, which are built from HeavyComponentAnalyzer.GroupTypes. The preview control owns the set
 * of disable targets. The list's checkboxes are derived from that set in RebuildTypeList and
 * SyncTypeChecks, and user checks are pushed back through SetDisableOnOpen. The _syncingTypes flag
 * marks check changes made by code, so OnTypeChecked ignores them and the two sides do not echo
 * into each other. After the window closes, callers read OpenRequested, OpenAnotherFileRequested
 * and DisableOnOpenIds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Periscope
{
    internal sealed class SafeOpenWindow : Form
    {
        private readonly GH_Document _document;
        private readonly LightweightPreviewControl _preview;
        private readonly ListView _typeList;
        private readonly Button _changeFileButton;
        private readonly Button _openButton;
        /// <summary>
        /// Rows are keyed by the analyzer's type key. Each ListViewItem carries the same key in
        /// Tag, so an item maps back to its row after any re-sort.
        /// </summary>
        private readonly Dictionary<string, HeavyTypeInfo> _typeRows = new Dictionary<string, HeavyTypeInfo>();
        /// <summary>
        /// Set while code assigns Checked itself, so the resulting ItemChecked events are not
        /// treated as user input.
        /// </summary>
        private bool _syncingTypes;
        private bool _sortAscending = true;
        private int _sortColumn;
        /// <summary>
        /// Together with _lastListClickItem, this records the previous left mouse-down so the
        /// second click of a double-click can be detected by hand.
        /// </summary>
        private int _lastListClickTick;
        private ListViewItem _lastListClickItem;

        public bool OpenRequested { get; private set; }
        public bool OpenAnotherFileRequested { get; private set; }
        /// <summary>
        /// Reads the preview's current targets each time, so a caller sees the set as it stands
        /// when read.
        /// </summary>
        public IEnumerable<Guid> DisableOnOpenIds => _preview.DisableOnOpenIds;

        public SafeOpenWindow(GH_Document document, string fileName)
        {
            _document = document;

            Text = "Periscope - Open with Heavy Components Disabled - " + fileName;
            Icon = PeriscopeIcons.FormIcon;
            Width = 1320;
            Height = 800;
            MinimumSize = new Size(920, 500);
            StartPosition = FormStartPosition.CenterParent;
            // Keep Periscope off the Windows taskbar.
            ShowInTaskbar = false;
            KeyPreview = true;

            // Docked to fill the lower row of previewPanel.
            _preview = new LightweightPreviewControl(document, true) { Dock = DockStyle.Fill };
            var menu = new ContextMenuStrip();
            menu.Items.Add("Zoom Extents", null, (s, e) => _preview.FitAll());
            var zoomSelected = new ToolStripMenuItem("Zoom Selected", null, (s, e) => _preview.ZoomSafeOpenHighlight());
            var zoomDisableTargets = new ToolStripMenuItem("Zoom Disable Targets", null, (s, e) => _preview.ZoomDisableOnOpen());
            menu.Items.Add(zoomSelected);
            menu.Items.Add(zoomDisableTargets);
            // The zoom entries are re-evaluated every time the menu opens and are enabled only
            // when the preview reports something to zoom to.
            menu.Opening += (s, e) =>
            {
                zoomSelected.Enabled = _preview.SafeOpenHighlightCount > 0;
                zoomDisableTargets.Enabled = _preview.DisableOnOpenCount > 0;
            };
            _preview.PreviewMenu = menu;

            // With Panel2 fixed, resizing the window changes only the preview's width and leaves
            // the type list at its width.
            var split = new SplitContainer {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                FixedPanel = FixedPanel.Panel2,
                IsSplitterFixed = false,
                SplitterWidth = 4
            };

            var previewPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            previewPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            previewPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            previewPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var hintBar = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 9, 0, 0),
                BackColor = SystemColors.Control,
                Text = "Click components to disable them on open."
            };
            previewPanel.Controls.Add(hintBar, 0, 0);
            previewPanel.Controls.Add(_preview, 0, 1);
            split.Panel1.Controls.Add(previewPanel);

            var right = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8), BackColor = SystemColors.Control };
            var header = new Label {
                Dock = DockStyle.Top,
                Height = 28,
                Text = "Disable by Type (Optional)",
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };

            _typeList = new ListView {
                Dock = DockStyle.Fill,
                View = View.Details,
                CheckBoxes = true,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = false
            };
            _typeList.Columns.Add("Name", 190);
            _typeList.Columns.Add("Count", 52, HorizontalAlignment.Right);
            _typeList.Columns.Add("Inputs", 62, HorizontalAlignment.Right);
            _typeList.Columns.Add("Component Type", 125);

            var action = new Panel { Dock = DockStyle.Bottom, Height = 52, BackColor = SystemColors.Control };
            _changeFileButton = new Button {
                Text = "Another File...",
                Width = 98,
                Height = 32,
                Top = 10,
                Left = 10
            };
            _openButton = new Button {
                Text = "Open",
                Width = 100,
                Height = 32,
                Top = 10,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            var tips = new ToolTip {
                AutoPopDelay = 9000,
                InitialDelay = 450,
                ReshowDelay = 100,
                ShowAlways = true
            };
            tips.SetToolTip(_changeFileButton, "Close this preview and choose another Grasshopper definition to preview instead.");
            tips.SetToolTip(_openButton, "Open the definition with the magenta disable targets disabled. The solver is temporarily locked while they are disabled.");
            action.Controls.Add(_changeFileButton);
            action.Controls.Add(_openButton);
            // Keeps Open 10 px from the right edge on every resize, but never further left than 8
            // px.
            action.Resize += (s, e) =>
            {
                _changeFileButton.Left = 10;
                _openButton.Left = Math.Max(8, action.ClientSize.Width - _openButton.Width - 10);
            };

            right.Controls.Add(_typeList);
            right.Controls.Add(header);
            // The action bar docks below the preview; SendToBack makes it dock first so the
            // fill-docked preview takes only the space left.
            split.Panel1.Controls.Add(action);
            action.SendToBack();
            split.Panel2.Controls.Add(right);
            Controls.Add(split);

            // The rows are loaded before the event handlers below are attached, so setting the
            // first checkbox states cannot reach OnTypeChecked.
            LoadTypeRows();

            _typeList.ItemChecked += OnTypeChecked;
            _typeList.ColumnClick += OnTypeColumnClick;
            _typeList.SelectedIndexChanged += (s, e) => UpdateListHighlight();
            _typeList.MouseDown += OnTypeListMouseDown;
            _typeList.MouseDoubleClick += (s, e) => { }; // swallow double-click
            // Clicks in the preview change the disable set, and this keeps the row checkboxes in
            // step with it.
            _preview.DisableOnOpenChanged += (s, e) => SyncTypeChecks();

            // Retry and OK let the caller tell "choose another file" apart from "open this one".
            _changeFileButton.Click += (s, e) => { OpenAnotherFileRequested = true; DialogResult = DialogResult.Retry; Close(); };
            _openButton.Click += (s, e) => { OpenRequested = true; DialogResult = DialogResult.OK; Close(); };
            KeyDown += (s, e) =>
            {
                // Escape closes the window with neither request flag set.
                if (e.KeyCode == Keys.Escape) { Close(); e.Handled = true; e.SuppressKeyPress = true; }
            };

            // BeginInvoke runs this after the Shown handler returns, when the split has its final
            // client width.
            Shown += (s, e) => BeginInvoke(new Action(() =>
            {
                const int initialRightWidth = 500;
                split.Panel1MinSize = 300;
                split.Panel2MinSize = 360;
                int minPosition = split.Panel1MinSize;
                // For a client width of 1300 with a 4 px splitter: max is 1300 − 360 − 4 = 936,
                // desired is 1300 − 500 − 4 = 796, and the clamp gives 796. For a width of 600,
                // max is 236, which is below min 300, so the splitter is left where it is.
                int maxPosition = split.ClientSize.Width - split.Panel2MinSize - split.SplitterWidth;
                int desiredPosition = split.ClientSize.Width - initialRightWidth - split.SplitterWidth;
                if (maxPosition >= minPosition)
                    split.SplitterDistance = Math.Max(minPosition, Math.Min(maxPosition, desiredPosition));
                _openButton.Left = Math.Max(8, action.ClientSize.Width - _openButton.Width - 10);
                _preview.FitAll();
                _preview.Focus();
                SyncTypeChecks();
            }));
        }

        private void LoadTypeRows()
        {
            _typeRows.Clear();
            foreach (var row in HeavyComponentAnalyzer.GroupTypes(_document))
                _typeRows[row.Key] = row;
            RebuildTypeList();
        }

        /// <summary>
        /// Column 1 sorts by Count and column 2 by MaxInputCount, both as boxed ints that the
        /// comparer orders numerically. Column 3 and any other column compare text
        /// case-insensitively.
        /// </summary>
        private IEnumerable<HeavyTypeInfo> SortedTypeRows()
        {
            IEnumerable<HeavyTypeInfo> rows = _typeRows.Values;
            Func<HeavyTypeInfo, object> keySelector =
                _sortColumn == 1 ? (Func<HeavyTypeInfo, object>)(x => x.Count) :
                _sortColumn == 2 ? x => x.MaxInputCount :
                _sortColumn == 3 ? x => x.ComponentType :
                x => x.Name;

            var ordered = _sortAscending
                ? rows.OrderBy(keySelector, SafeOpenObjectComparer.Instance)
                : rows.OrderByDescending(keySelector, SafeOpenObjectComparer.Instance);
            // The name tie-break stays ascending even when the primary order is descending.
            return ordered.ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase);
        }

        private void RebuildTypeList()
        {
            // Snapshots the current targets into a set so each row's membership test is a hash
            // lookup.
            var disableOnOpen = new HashSet<Guid>(_preview.DisableOnOpenIds);
            // Clearing the items drops the selection, so the selected row's key is remembered here
            // and the row is reselected after the rebuild.
            string selectedKey = _typeList.SelectedItems.Count > 0 ? _typeList.SelectedItems[0].Tag as string : null;

            _syncingTypes = true;
            try
            {
                _typeList.BeginUpdate();
                _typeList.Items.Clear();
                foreach (var row in SortedTypeRows())
                {
                    var item = new ListViewItem(row.Name) { Tag = row.Key };
                    item.SubItems.Add(row.Count.ToString());
                    item.SubItems.Add(row.InputCountText);
                    item.SubItems.Add(row.ComponentType);
                    // A row is checked only when every one of its instances is a target. For
                    // example, a row of 3 instances with 2 targeted stays unchecked, and a row
                    // with no instances is never checked.
                    item.Checked = row.InstanceIds.Count > 0 && row.InstanceIds.All(disableOnOpen.Contains);
                    _typeList.Items.Add(item);
                    if (row.Key == selectedKey) item.Selected = true;
                }
                _typeList.EndUpdate();
            }
            finally { _syncingTypes = false; }

            // The sort glyphs and the preview highlight are refreshed after the flag is cleared,
            // from the rebuilt selection.
            UpdateSortGlyphs();
            UpdateListHighlight();
        }

        private void OnTypeChecked(object sender, ItemCheckedEventArgs e)
        {
            // Ignores changes made by code and items whose Tag no longer maps to a row.
            if (_syncingTypes || !(e.Item?.Tag is string key) || !_typeRows.TryGetValue(key, out var row)) return;
            // Deferred with BeginInvoke, so the preview update runs after the ListView finishes
            // its check event. That update raises DisableOnOpenChanged and SyncTypeChecks, which
            // pass the row's instance ids with the new state.
            BeginInvoke(new Action(() => _preview.SetDisableOnOpen(row.InstanceIds, e.Item.Checked)));
        }

        /// <summary>
        /// Updates the checkboxes in place without rebuilding the list, so the current order and
        /// selection are kept.
        /// </summary>
        private void SyncTypeChecks()
        {
            var disableOnOpen = new HashSet<Guid>(_preview.DisableOnOpenIds);
            _syncingTypes = true;
            try
            {
                foreach (ListViewItem item in _typeList.Items)
                {
                    if (!(item.Tag is string key) || !_typeRows.TryGetValue(key, out var row)) continue;
                    item.Checked = row.InstanceIds.Count > 0 && row.InstanceIds.All(disableOnOpen.Contains);
                }
            }
            finally { _syncingTypes = false; }
        }

        /// <summary>
        /// The selected row's instances are highlighted in the preview. With no selection or an
        /// unmapped Tag, the highlight is cleared by passing null.
        /// </summary>
        private void UpdateListHighlight()
        {
            if (_typeList.SelectedItems.Count == 0 ||
                !(_typeList.SelectedItems[0].Tag is string key) ||
                !_typeRows.TryGetValue(key, out var row))
            {
                _preview.SetSafeOpenHighlight(null);
                return;
            }
            _preview.SetSafeOpenHighlight(row.InstanceIds);
        }

        private void OnTypeListMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            var hit = _typeList.HitTest(e.Location);
            int now = Environment.TickCount;
            // It counts as a second click only on the same item within the system double-click
            // time. A negative tick difference is never treated as a double-click.
            bool secondClickOfDoubleClick = hit.Item != null &&
                ReferenceEquals(hit.Item, _lastListClickItem) &&
                now - _lastListClickTick >= 0 &&
                now - _lastListClickTick <= SystemInformation.DoubleClickTime;
            _lastListClickTick = now;
            _lastListClickItem = hit.Item;

            if (secondClickOfDoubleClick)
            {
                // Captures the checkbox state before the second click. The deferred action
                // restores it under the flag, so a double-click undoes any toggle it caused and
                // also clears the selection and the highlight.
                bool checkedBefore = hit.Item.Checked;
                BeginInvoke(new Action(() =>
                {
                    _syncingTypes = true;
                    try
                    {
                        hit.Item.Checked = checkedBefore;
                        hit.Item.Selected = false;
                    }
                    finally { _syncingTypes = false; }
                    _preview.SetSafeOpenHighlight(null);
                }));
                return;
            }

            // Clicking an unselected item is left to the ListView's normal selection. Clicking the
            // selected item or empty space deselects everything afterwards, so a repeat click
            // turns the highlight off.
            if (hit.Item != null && !hit.Item.Selected) return;
            BeginInvoke(new Action(() =>
            {
                // Copying with ToList first is needed because deselecting changes SelectedItems
                // while it would otherwise be enumerated.
                foreach (ListViewItem item in _typeList.SelectedItems.Cast<ListViewItem>().ToList())
                    item.Selected = false;
                _preview.SetSafeOpenHighlight(null);
            }));
        }

        private void OnTypeColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the sorted column again flips the direction; clicking a new column starts
            // ascending. For example, clicking Count twice sorts by count descending.
            if (_sortColumn == e.Column) _sortAscending = !_sortAscending;
            else { _sortColumn = e.Column; _sortAscending = true; }
            RebuildTypeList();
        }

        private void UpdateSortGlyphs()
        {
            // Removes any old glyph from each header and then appends the direction glyph only to
            // the sorted column, so repeated calls never stack glyphs.
            for (int i = 0; i < _typeList.Columns.Count; i++)
                _typeList.Columns[i].Text = StripSortGlyph(_typeList.Columns[i].Text) + (i == _sortColumn ? (_sortAscending ? " \u25b2" : " \u25bc") : "");
        }

        private static string StripSortGlyph(string text)
        {
            return (text ?? "").Replace(" \u25b2", "").Replace(" \u25bc", "");
        }

        private sealed class SafeOpenObjectComparer : System.Collections.Generic.IComparer<object>
        {
            public static readonly SafeOpenObjectComparer Instance = new SafeOpenObjectComparer();

            /// <summary>
            /// Two ints compare numerically, so 10 sorts after 9. Any other pair, including mixed
            /// types, compares as case-insensitive text, with null treated as an empty string.
            /// </summary>
            public int Compare(object a, object b)
            {
                if (a is int ai && b is int bi) return ai.CompareTo(bi);
                return string.Compare(a?.ToString() ?? "", b?.ToString() ?? "", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
