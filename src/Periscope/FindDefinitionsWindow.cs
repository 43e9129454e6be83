/*
 * Lists the Grasshopper definition files (.gh and .ghx) under a chosen folder and narrows the list
 * to files whose objects match a keyword. LoadFiles fills _allRows with one row per file and blank
 * match data. ApplyFilter opens each file in turn, asks ComponentSearch.GetHits about every object
 * using the current checkbox options, and stores the hits on the kept rows. BindGrid sorts
 * _displayRows by the current sort column and binds the grid to it. Double-clicking a row opens
 * the file in a PreviewWindow, and what the user picks there decides whether another file is
 * chosen, the file is opened in the editor, or the selected objects are copied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Periscope
{
    /// <summary>
    /// The form is its own source of state: both row lists and the sort settings live here, and
    /// every listing, filter or header click ends in BindGrid.
    /// </summary>
    internal sealed class FindDefinitionsWindow : Form
    {
        private readonly TextBox _folder;
        private readonly TextBox _query;
        private readonly CheckBox _subfolders;
        private readonly CheckBox _names;
        private readonly CheckBox _terminals;
        private readonly CheckBox _types;
        private readonly ComboBox _matchMode;
        private readonly Button _loadButton;
        private readonly Button _filterButton;
        private readonly Label _status;
        private readonly DataGridView _grid;
        private readonly TextBox _details;
        /// <summary>
        /// Every listed file, in folder-then-file order. ApplyFilter writes match data onto these
        /// same row objects, so results stay on them until the next filter or listing.
        /// </summary>
        private List<DefinitionSearchRow> _allRows = new List<DefinitionSearchRow>();
        /// <summary>
        /// The rows now shown. BindGrid replaces this list with a sorted copy and binds the grid to
        /// it, so each grid row's DataBoundItem is one of the objects in _allRows.
        /// </summary>
        private List<DefinitionSearchRow> _displayRows = new List<DefinitionSearchRow>();
        /// <summary>
        /// Holds a column's DataPropertyName rather than its header text. A value of CountText is
        /// sorted by the numeric Count, not by the text.
        /// </summary>
        private string _sortColumn = nameof(DefinitionSearchRow.Folder);
        private bool _sortAscending = true;

        public FindDefinitionsWindow()
        {
            Text = "Periscope - Search Components in Definitions";
            Icon = PeriscopeIcons.FormIcon;
            Width = 1100;
            Height = 720;
            MinimumSize = new Size(820, 520);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            // Lets the form's KeyDown handler see Escape even while a child control has focus.
            KeyPreview = true;

            // The fixed height fits three rows of inputs plus the status label placed at Top 106.
            var top = new Panel { Dock = DockStyle.Top, Height = 132 };
            var folderLabel = new Label { AutoSize = true, Left = 10, Top = 14, Text = "Folder:" };
            _folder = new TextBox { Left = 68, Top = 9 };
            var browse = new Button { Text = "Browse...", Width = 82, Height = 27, Top = 8 };
            _loadButton = new Button { Text = "List Files", Width = 82, Height = 27, Top = 8 };
            var queryLabel = new Label { AutoSize = true, Left = 10, Top = 49, Text = "Keyword:" };
            _query = new TextBox { Left = 68, Top = 44 };
            _filterButton = new Button { Text = "Filter", Width = 82, Height = 27, Top = 42 };
            _subfolders = new CheckBox { AutoSize = true, Left = 68, Top = 78, Text = "Include subfolders", Checked = true };
            _names = new CheckBox { AutoSize = true, Left = 210, Top = 78, Text = "Name / Nickname", Checked = true };
            _terminals = new CheckBox { AutoSize = true, Left = 342, Top = 78, Text = "Input / Output" };
            _types = new CheckBox { AutoSize = true, Left = 452, Top = 78, Text = "Type" };
            var matchLabel = new Label { AutoSize = true, Left = 515, Top = 79, Text = "Match:" };
            _matchMode = new ComboBox { Left = 565, Top = 74, Width = 92, DropDownStyle = ComboBoxStyle.DropDownList };
            _matchMode.Items.AddRange(new object[] { "Contains", "Exact" });
            _matchMode.SelectedIndex = 0;
            _status = new Label { AutoSize = false, Left = 10, Top = 106, Height = 20 };

            // Right-aligns the buttons and stretches the text boxes into the gap, with a 150 px
            // minimum. With a client width of 1000: right = 990, List Files and Filter at 908,
            // Browse at 819, folder box 819 - 68 - 7 = 744 wide, keyword box 908 - 68 - 7 = 833
            // wide.
            Action positionTop = () =>
            {
                int right = top.ClientSize.Width - 10;
                _loadButton.Left = right - _loadButton.Width;
                browse.Left = _loadButton.Left - 7 - browse.Width;
                _filterButton.Left = right - _filterButton.Width;
                _folder.Width = Math.Max(150, browse.Left - _folder.Left - 7);
                _query.Width = Math.Max(150, _filterButton.Left - _query.Left - 7);
                _status.Width = Math.Max(100, top.ClientSize.Width - 20);
            };
            top.Controls.AddRange(new Control[] { folderLabel, _folder, browse, _loadButton, queryLabel, _query,
                _filterButton, _subfolders, _names, _terminals, _types, matchLabel, _matchMode, _status });
            // Reflows the bar on every resize; the constructor also calls it once at the end so
            // the first layout is right before any resize happens.
            top.Resize += (s, e) => positionTop();

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Folder", DataPropertyName = nameof(DefinitionSearchRow.Folder), FillWeight = 28 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "File", DataPropertyName = nameof(DefinitionSearchRow.File), FillWeight = 24 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Count", DataPropertyName = nameof(DefinitionSearchRow.CountText), FillWeight = 8 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Matched In", DataPropertyName = nameof(DefinitionSearchRow.MatchedIn), FillWeight = 40 });
            // With programmatic sort mode the grid never reorders rows by itself; header clicks go
            // to SortByColumn, which re-sorts the list and sets the sort glyph by hand.
            foreach (DataGridViewColumn column in _grid.Columns) column.SortMode = DataGridViewColumnSortMode.Programmatic;
            _grid.ColumnHeaderMouseClick += (s, e) => SortByColumn(e.ColumnIndex);
            // A double-click on a header reports row index -1, so only real data rows open a
            // preview.
            _grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0 && _grid.Rows[e.RowIndex].DataBoundItem is DefinitionSearchRow row) OpenPreview(row); };
            _grid.SelectionChanged += (s, e) => UpdateDetails();

            _details = new TextBox
            {
                Dock = DockStyle.Bottom,
                Height = 84,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BackColor = SystemColors.Window
            };

            browse.Click += (s, e) =>
            {
                // The dialog is disposed as soon as this handler returns.
                using var dialog = new FolderBrowserDialog
                {
                    Description = "Select a folder containing Grasshopper definitions",
                    ShowNewFolderButton = false
                };
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _folder.Text = dialog.SelectedPath;
                    // Choosing a folder lists its files at once, without needing List Files.
                    LoadFiles();
                }
            };
            _loadButton.Click += (s, e) => LoadFiles();
            _filterButton.Click += (s, e) => ApplyFilter();
            // Enter in the keyword box runs the filter; SuppressKeyPress stops the key from
            // reaching the text box as well.
            _query.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    ApplyFilter();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                    e.Handled = true;
                }
            };

            // Docking is laid out from the back of the z-order to the front, so bringing the Fill
            // grid to the front makes it take only the space left between the top panel and the
            // details box.
            Controls.Add(_grid);
            Controls.Add(_details);
            Controls.Add(top);
            _grid.BringToFront();
            positionTop();
        }

        /// <summary>
        /// Built anew on every read, so it always reflects the checkboxes and the match mode at
        /// that moment; index 1 is "Exact".
        /// </summary>
        private ComponentSearchOptions Options => new ComponentSearchOptions
        {
            Names = _names.Checked,
            Terminals = _terminals.Checked,
            TypeNames = _types.Checked,
            Exact = _matchMode.SelectedIndex == 1
        };

        /// <summary>
        /// Rebuilds the row list from disk and drops any earlier filter results. The relative path
        /// is the file path minus the folder prefix: with folder C:\defs, C:\defs\a\b.gh gives
        /// Folder "a" and File "b.gh", while C:\defs\x.gh has an empty directory and shows as
        /// "(root)".
        /// </summary>
        private void LoadFiles()
        {
            var folder = (_folder.Text ?? "").Trim();
            if (!Directory.Exists(folder)) { MessageBox.Show("Select a valid folder.", "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            var files = EnumerateDefinitionFiles(folder, _subfolders.Checked);
            _allRows = files.Select(file =>
            {
                var rel = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var relDir = Path.GetDirectoryName(rel) ?? "";
                return new DefinitionSearchRow
                {
                    Folder = string.IsNullOrWhiteSpace(relDir) || relDir == "." ? "(root)" : relDir,
                    File = Path.GetFileName(file),
                    Path = file,
                    RelativePath = rel,
                    Count = 0,
                    CountText = "",
                    MatchedIn = "",
                    MatchIds = new List<Guid>()
                };
            })
            .OrderBy(x => x.Folder, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase)
            .ToList();
            // Resets the sort state to match the OrderBy just applied, so the grid glyph agrees
            // with the row order.
            _sortColumn = nameof(DefinitionSearchRow.Folder);
            _sortAscending = true;
            _displayRows = _allRows.ToList();
            BindGrid();
            _status.Text = $"{_allRows.Count} Grasshopper definition(s). Enter a keyword and click Filter to narrow the list.";
        }

        /// <summary>
        /// Scans every listed file synchronously on the UI thread, and only files with at least one
        /// matching object stay in the grid.
        /// </summary>
        private void ApplyFilter()
        {
            var folder = (_folder.Text ?? "").Trim();
            var q = (_query.Text ?? "").Trim();
            if (!Directory.Exists(folder)) { MessageBox.Show("Select a valid folder.", "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Lists the folder first if nothing has been listed yet; the second check stops when
            // the folder holds no definitions.
            if (_allRows.Count == 0) LoadFiles();
            if (_allRows.Count == 0) return;

            // A blank keyword opens no files: it clears match data on every row and shows the full
            // list again.
            if (string.IsNullOrWhiteSpace(q))
            {
                foreach (var row in _allRows)
                {
                    row.Count = 0;
                    row.CountText = "";
                    row.MatchedIn = "";
                    row.MatchIds = new List<Guid>();
                }
                _displayRows = _allRows.ToList();
                BindGrid();
                _status.Text = $"{_allRows.Count} Grasshopper definition(s).";
                return;
            }

            // Disabling the whole top panel blocks every button, box and checkbox, including the
            // Options inputs, until the finally block re-enables it.
            _filterButton.Parent.Enabled = false;
            var kept = new List<DefinitionSearchRow>();
            try
            {
                for (int fileIndex = 0; fileIndex < _allRows.Count; fileIndex++)
                {
                    var row = _allRows[fileIndex];
                    _status.Text = $"Scanning {fileIndex + 1} / {_allRows.Count}: {row.RelativePath}";
                    _status.Refresh();
                    // Pumps the message loop so the status line repaints during a long scan on the
                    // UI thread; the bar above the grid is disabled so neither a click nor Enter
                    // in this window can start a second scan or a new listing inside this one. A
                    // window closed meanwhile ends the scan.
                    Application.DoEvents();
                    // A form closed during DoEvents is no longer visible, or has a DialogResult
                    // set, so the scan stops here. The grid keeps its previous rows, and the
                    // finally block re-enables the panel.
                    if (!Visible || DialogResult != DialogResult.None) return;
                    GH_Document doc = null;
                    try
                    {
                        var io = new GH_DocumentIO();
                        // A file that fails to open is skipped and never appears in the results.
                        if (!io.Open(row.Path)) continue;
                        doc = io.Document;
                        if (doc == null) continue;
                        // Both switches are turned off because the loaded document is only read
                        // for its objects.
                        doc.Enabled = false;
                        doc.RaiseEvents = false;
                        var hits = new List<IGH_DocumentObject>();
                        var details = new List<string>();
                        foreach (var obj in doc.Objects)
                        {
                            var fields = ComponentSearch.GetHits(obj, q, Options);
                            if (fields.Count == 0) continue;
                            hits.Add(obj);
                            // Uses the nickname unless it is blank or equals the name ignoring
                            // case. Name "Addition" with nickname "A" gives "A", nickname
                            // "addition" gives "Addition", and a null name falls back to the
                            // object's type name.
                            var name = string.IsNullOrWhiteSpace(obj.NickName) || string.Equals(obj.NickName, obj.Name, StringComparison.OrdinalIgnoreCase)
                                ? obj.Name ?? obj.GetType().Name
                                : obj.NickName;
                            details.Add($"{name} → {string.Join(", ", fields)}");
                        }
                        if (hits.Count == 0) continue;
                        row.Count = hits.Count;
                        row.CountText = hits.Count.ToString();
                        row.MatchIds = hits.Select(x => x.InstanceGuid).ToList();
                        // Identical detail lines are merged. Three objects with the same name
                        // matching in the same field give a Count of 3 but only one entry.
                        row.MatchedIn = string.Join(";  ", details.Distinct(StringComparer.OrdinalIgnoreCase));
                        kept.Add(row);
                    }
                    catch { }
                    finally { doc?.Dispose(); }
                }
                // The kept rows come back in scan order; BindGrid puts them in the current sort
                // order.
                _displayRows = kept;
                BindGrid();
                _status.Text = $"{kept.Count} / {_allRows.Count} definition(s) matched. Double-click a row to preview the matching objects.";
            }
            catch (Exception ex)
            {
                // Clears the status, since the scan progress text would no longer be accurate.
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _status.Text = "";
            }
            finally
            {
                _filterButton.Parent.Enabled = true;
            }
        }

        /// <summary>
        /// Clicking the current sort column flips the direction, and clicking any other column
        /// sorts it ascending. Indexes outside the grid's columns are ignored.
        /// </summary>
        private void SortByColumn(int columnIndex)
        {
            if (columnIndex < 0 || columnIndex >= _grid.Columns.Count) return;
            var column = _grid.Columns[columnIndex];
            var next = column.DataPropertyName;
            if (string.Equals(_sortColumn, next, StringComparison.Ordinal)) _sortAscending = !_sortAscending;
            else { _sortColumn = next; _sortAscending = true; }
            BindGrid();
        }

        /// <summary>
        /// Sorts _displayRows by the stored column, breaking ties by File, or by Folder when
        /// sorting on File. Count and Matched In break ties by File ascending even when the main
        /// sort is descending.
        /// </summary>
        private void BindGrid()
        {
            IEnumerable<DefinitionSearchRow> ordered = _displayRows ?? Enumerable.Empty<DefinitionSearchRow>();
            if (_sortColumn == nameof(DefinitionSearchRow.File)) ordered = _sortAscending ? ordered.OrderBy(x => x.File, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Folder, StringComparer.OrdinalIgnoreCase) : ordered.OrderByDescending(x => x.File, StringComparer.OrdinalIgnoreCase).ThenByDescending(x => x.Folder, StringComparer.OrdinalIgnoreCase);
            else if (_sortColumn == nameof(DefinitionSearchRow.CountText)) ordered = _sortAscending ? ordered.OrderBy(x => x.Count).ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase) : ordered.OrderByDescending(x => x.Count).ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase);
            else if (_sortColumn == nameof(DefinitionSearchRow.MatchedIn)) ordered = _sortAscending ? ordered.OrderBy(x => x.MatchedIn, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase) : ordered.OrderByDescending(x => x.MatchedIn, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase);
            else ordered = _sortAscending ? ordered.OrderBy(x => x.Folder, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase) : ordered.OrderByDescending(x => x.Folder, StringComparer.OrdinalIgnoreCase).ThenByDescending(x => x.File, StringComparer.OrdinalIgnoreCase);
            _displayRows = ordered.ToList();
            // Clearing the source first makes the grid drop its old binding before it takes the
            // new list.
            _grid.DataSource = null;
            _grid.DataSource = _displayRows;
            // Only the header whose DataPropertyName equals the sort column shows a glyph; all
            // others are cleared first.
            foreach (DataGridViewColumn column in _grid.Columns) column.HeaderCell.SortGlyphDirection = SortOrder.None;
            var sorted = _grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName == _sortColumn);
            if (sorted != null) sorted.HeaderCell.SortGlyphDirection = _sortAscending ? SortOrder.Ascending : SortOrder.Descending;
        }

        private void UpdateDetails()
        {
            var row = _grid.CurrentRow?.DataBoundItem as DefinitionSearchRow;
            // Shows the relative path, with the matched-in text on a second line only when the row
            // has any.
            _details.Text = row == null ? "" : (string.IsNullOrWhiteSpace(row.MatchedIn) ? row.RelativePath : row.RelativePath + Environment.NewLine + row.MatchedIn);
        }

        /// <summary>
        /// Walks the folder tree with an explicit stack instead of recursion. A directory that
        /// cannot be read is skipped along with everything below it, and the result is
        /// de-duplicated and sorted ignoring case.
        /// </summary>
        private static List<string> EnumerateDefinitionFiles(string root, bool recursive)
        {
            var found = new List<string>();
            var pending = new Stack<string>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                try
                {
                    found.AddRange(Directory.GetFiles(current, "*.gh"));
                    found.AddRange(Directory.GetFiles(current, "*.ghx"));
                    if (recursive) foreach (var dir in Directory.GetDirectories(current)) pending.Push(dir);
                }
                catch { }
            }
            return found.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Opens the file again rather than reusing the scan's copy. The auto-save guard is created
        /// before the open and cleaned up on every exit path. The preview's choices are read inside
        /// the using block, before the window is disposed.
        /// </summary>
        private void OpenPreview(DefinitionSearchRow row)
        {
            GH_Document doc = null;
            var autoSaveGuard = new PeriscopeAutoSaveGuard(row.Path);
            try
            {
                var io = new GH_DocumentIO();
                if (!io.Open(row.Path)) return;
                doc = io.Document;
                if (doc == null) return;
                doc.Enabled = false;
                doc.RaiseEvents = false;
                // Starts the preview with nothing selected and the document marked unmodified.
                doc.DeselectAll();
                doc.IsModified = false;
                bool copy, copyAsDisabled, openOriginal, openAnother, solverLocked;
                List<Guid> selected;
                using (var preview = new PreviewWindow(doc, Path.GetFileName(row.Path), row.MatchIds))
                {
                    preview.ShowDialog(this);
                    copy = preview.CopyRequested;
                    copyAsDisabled = preview.CopyAsDisabledRequested;
                    openOriginal = preview.OpenOriginalRequested;
                    openAnother = preview.OpenAnotherFileRequested;
                    solverLocked = preview.LockSolverOnOpen;
                    selected = preview.SelectedIds.ToList();
                }
                // Choosing another file wins over every other choice: the document is released and
                // the picker runs again.
                if (openAnother)
                {
                    doc.Dispose();
                    doc = null;
                    autoSaveGuard.CleanupNewAutoSave();
                    PeriscopeApp.Run(false);
                    return;
                }
                if (openOriginal)
                {
                    doc.Dispose();
                    doc = null;
                    autoSaveGuard.CleanupNewAutoSave();
                    // When the preview asked for it, solutions are turned off globally before the
                    // editor opens the file, so the definition opens without solving.
                    if (solverLocked) GH_Document.EnableSolutions = false;
                    Grasshopper.Instances.DocumentEditor?.ScriptAccess_OpenDocument(row.Path);
                    return;
                }
                // Copying needs at least one selected object; the disabled variant wins when both
                // flags are set.
                if ((copy || copyAsDisabled) && selected.Count > 0)
                {
                    if (copyAsDisabled) PeriscopeApp.CopyObjectsToClipboardAsDisabled(doc, selected);
                    else PeriscopeApp.CopyObjectsToClipboard(doc, selected);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Releases whatever document is still held; the two early-return branches already
                // set doc to null after disposing it.
                doc?.Dispose();
                autoSaveGuard.CleanupNewAutoSave();
            }
        }

        /// <summary>
        /// One grid row per definition file. Count drives numeric sorting, while CountText stays
        /// blank when no filter is applied, so the column shows nothing instead of 0. MatchIds are
        /// the instance GUIDs passed to the preview.
        /// </summary>
        private sealed class DefinitionSearchRow
        {
            public string Folder { get; set; }
            public string File { get; set; }
            public string RelativePath { get; set; }
            public int Count { get; set; }
            public string CountText { get; set; }
            public string MatchedIn { get; set; }
            public string Path { get; set; }
            public List<Guid> MatchIds { get; set; }
        }
    }
}
