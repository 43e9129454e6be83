// Stand-in for DevExpress XtraGrid (Columns, Views.Base, Views.Grid, Views.Grid.ViewInfo): plain WinForms (virtual-mode DataGridView) replacement of the members Periscope calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>The grid on screen: a DataGridView in virtual mode whose rows and cells come from <see cref="MainView"/>.</summary>
    public class GridControl : DataGridView
    {
        internal const int InvalidRowHandle = int.MinValue;
        GridView mainView;
        bool headerClickHandled;
        MouseEventArgs heldPress;

        public GridControl()
        {
            VirtualMode = true;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            AllowDrop = true;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            BackgroundColor = SystemColors.Window;
        }

        public GridView MainView
        {
            get { return mainView; }
            set { mainView = value; if (value != null) value.GridControl = this; }
        }

        /// <summary>A list or a BindingSource whose rows the view shows.</summary>
        public new object DataSource
        {
            // DataSource can only be set in this stub, unlike XtraGrid's GridControl, which also
            // lets the current data source be read back.
            set { mainView?.SetDataSource(value); }
        }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValueNeeded(e);
            if (mainView != null) e.Value = mainView.GetCellValue(e.RowIndex, Columns[e.ColumnIndex]);
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            mainView?.RaiseSelectionChanged();
        }

        /// <summary>
        /// The view sees the press first; when it marks it handled the grid skips its own handling.
        /// A plain press on a row of a multi-row selection keeps the selection, so a drag carries
        /// it; released without a drag, it selects that row alone.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            var args = new DXMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            mainView?.RaiseMouseDown(args);
            headerClickHandled = args.Handled;
            int row = HitTest(e.X, e.Y).RowIndex;
            heldPress = !args.Handled && e.Button == MouseButtons.Left && ModifierKeys == Keys.None && SelectedRows.Count > 1 && row >= 0 && Rows[row].Selected ? e : null;
            if (!args.Handled && heldPress == null) base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (heldPress != null && (Math.Abs(e.X - heldPress.X) * 2 > SystemInformation.DragSize.Width || Math.Abs(e.Y - heldPress.Y) * 2 > SystemInformation.DragSize.Height))
                heldPress = null;
            mainView?.RaiseMouseMove(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (heldPress != null) base.OnMouseDown(heldPress);
            heldPress = null;
            base.OnMouseUp(e);
        }

        /// <summary>A header click sorts by that column alone, flipping the direction when it is already the sort.</summary>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);
            if (headerClickHandled || mainView == null || e.Button != MouseButtons.Left) return;
            var column = (GridColumn)Columns[e.ColumnIndex].Tag;
            mainView.BeginSort();
            ColumnSortOrder order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            mainView.ClearSorting();
            mainView.SortInfo.Add(column, order);
            mainView.EndSort();
        }

        /// <summary>Makes one DataGridView column for each visible view column.</summary>
        internal void BuildColumns()
        {
            Columns.Clear();
            foreach (GridColumn c in mainView.Columns.Where(c => c.Visible))
            {
                Type type = mainView.GetColumnType(c);
                DataGridViewColumn column = type == typeof(bool) ? new DataGridViewCheckBoxColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
                column.HeaderText = c.Caption;
                column.Name = c.FieldName;
                column.Tag = c;
                column.SortMode = DataGridViewColumnSortMode.Programmatic;
                Columns.Add(column);
            }
            ShowSortGlyphs();
        }

        internal void ShowSortGlyphs()
        {
            foreach (DataGridViewColumn column in Columns)
            {
                ColumnSortOrder order = ((GridColumn)column.Tag).SortOrder;
                column.HeaderCell.SortGlyphDirection = order == ColumnSortOrder.Ascending ? SortOrder.Ascending
                    : order == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>A column showing the data field named FieldName, or values the view asks for when no field has that name.</summary>
    public class GridColumn
    {
        string caption, fieldName;
        bool visible;
        internal ColumnSortOrder sortOrder;
        public GridView View { get; internal set; }
        /// <summary>Bound columns read the field FieldName; the others ask the view's CustomUnboundColumnData.</summary>
        public UnboundColumnType UnboundType { get; set; }
        public string Caption { get { return caption; } set { caption = value; View?.ColumnsChanged(); } }
        public string FieldName { get { return fieldName; } set { fieldName = value; View?.ColumnsChanged(); } }
        public bool Visible { get { return visible; } set { visible = value; View?.ColumnsChanged(); } }
        /// <summary>
        /// SortOrder is read-only in this stub, unlike XtraGrid, where a column's sort order can be
        /// set directly. Here it changes only through SortInfo.Add and ClearSorting.
        /// </summary>
        public ColumnSortOrder SortOrder { get { return sortOrder; } }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly GridView view;
        internal GridColumnCollection(GridView view) { this.view = view; }
        public void AddRange(IEnumerable<GridColumn> columns) { foreach (GridColumn c in columns) Add(c); }
        protected override void InsertItem(int index, GridColumn column)
        {
            base.InsertItem(index, column);
            column.View = view;
            view.ColumnsChanged();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class CustomColumnDataEventArgs : EventArgs
    {
        internal CustomColumnDataEventArgs(GridColumn column, object row, bool isGetData, object value)
        {
            Column = column; Row = row; IsGetData = isGetData; Value = value;
        }
        public GridColumn Column { get; private set; }
        public object Row { get; private set; }
        public bool IsGetData { get; private set; }
        public object Value { get; set; }
    }
    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    /// <summary>A cell's text while it is worked out (SongGridController has a handler for it that nothing joins).</summary>
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; private set; }
        public int RowHandle { get; private set; }
        public string DisplayText { get; set; }
    }

    public class RowFilterEventArgs : EventArgs
    {
        internal RowFilterEventArgs(int listSourceRow) { ListSourceRow = listSourceRow; Visible = true; }
        public int ListSourceRow { get; private set; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsSelection
    {
        readonly GridView view;
        internal GridOptionsSelection(GridView view) { this.view = view; }
        /// <summary>
        /// MultiSelect can only be set in this stub, unlike XtraGrid, where the option can also be
        /// read.
        /// </summary>
        public bool MultiSelect { set { view.GridControl.MultiSelect = value; } }
    }

    public class GridColumnSortInfoCollection
    {
        readonly GridView view;
        internal readonly List<GridColumn> Columns = new List<GridColumn>();
        internal GridColumnSortInfoCollection(GridView view) { this.view = view; }
        public void Add(GridColumn column, ColumnSortOrder order)
        {
            Columns.Remove(column);
            Columns.Add(column);
            column.sortOrder = order;
            view.SortChanged();
        }
    }

    /// <summary>
    /// Rows of a list, ordered by the sort columns. A row handle is a row's place on screen; the list index is its place
    /// in the data source. The order is rebuilt whenever the list changes or the sorting does.
    /// </summary>
    public class GridView : Component
    {
        IList list;
        PropertyDescriptorCollection properties;
        int[] order = new int[0], handles = new int[0];
        int sortLock;
        bool dirty, posted, restoring;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo = new GridColumnSortInfoCollection(this);
            OptionsSelection = new GridOptionsSelection(this);
        }

        public GridControl GridControl { get; set; }
        public GridColumnCollection Columns { get; private set; }
        public GridColumnSortInfoCollection SortInfo { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public ReadOnlyCollection<GridColumn> SortedColumns { get { return SortInfo.Columns.AsReadOnly(); } }
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        /// <summary>Raised for each list row when the rows are rebuilt; a handled row shows only when Visible.</summary>
        public event RowFilterEventHandler CustomRowFilter;
        public event SelectionChangedEventHandler SelectionChanged;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseMove;

        public int DataRowCount { get { Ensure(); return order.Length; } }

        public void BeginSort() { sortLock++; }
        public void EndSort() { if (--sortLock == 0) Resort(); }
        public void BeginDataUpdate() { BeginSort(); }
        public void EndDataUpdate() { EndSort(); }

        /// <summary>Reads the list again, filtering and sorting it anew.</summary>
        public void RefreshData() { Resort(); }

        /// <summary>
        /// FocusedRowHandle can only be set in this stub, unlike XtraGrid, where the focused row
        /// handle can be read. A handle outside the shown rows is ignored here.
        /// </summary>
        public int FocusedRowHandle
        {
            set
            {
                Ensure();
                if (value < 0 || value >= GridControl.RowCount) return;
                GridControl.CurrentCell = GridControl.Rows[value].Cells[0];
                RaiseSelectionChanged();
            }
        }

        // Mono's grid does not report selection set from code, so these report it themselves.
        public void ClearSelection() { GridControl.ClearSelection(); RaiseSelectionChanged(); }

        public void SelectRow(int rowHandle)
        {
            Ensure();
            if (rowHandle < 0 || rowHandle >= GridControl.RowCount) return;
            GridControl.Rows[rowHandle].Selected = true;
            RaiseSelectionChanged();
        }

        public void ClearSorting()
        {
            foreach (GridColumn c in SortInfo.Columns) c.sortOrder = ColumnSortOrder.None;
            SortInfo.Columns.Clear();
            SortChanged();
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var hit = new GridHitInfo { HitPoint = point, RowHandle = GridControl.InvalidRowHandle, View = this };
            DataGridView.HitTestInfo test = GridControl.HitTest(point.X, point.Y);
            GridColumn column = test.ColumnIndex >= 0 ? (GridColumn)GridControl.Columns[test.ColumnIndex].Tag : null;
            switch (test.Type)
            {
                case DataGridViewHitTestType.ColumnHeader: hit.HitTest = GridHitTest.ColumnButton; hit.Column = column; break;
                case DataGridViewHitTestType.Cell: hit.HitTest = GridHitTest.RowCell; hit.Column = column; hit.RowHandle = test.RowIndex; break;
                case DataGridViewHitTestType.None: hit.HitTest = GridControl.ClientRectangle.Contains(point) ? GridHitTest.EmptyRow : GridHitTest.None; break;
            }
            return hit;
        }

        public int GetRowHandle(int listSourceIndex)
        {
            Ensure();
            return listSourceIndex >= 0 && listSourceIndex < handles.Length ? handles[listSourceIndex] : GridControl.InvalidRowHandle;
        }

        public object GetRow(int rowHandle)
        {
            Ensure();
            return rowHandle >= 0 && rowHandle < order.Length ? list[order[rowHandle]] : null;
        }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            Ensure();
            return rowHandle >= 0 && rowHandle < order.Length ? GetListValue(order[rowHandle], column) : null;
        }

        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            Ensure();
            if (rowHandle < 0 || rowHandle >= order.Length) return;
            int index = order[rowHandle];
            PropertyDescriptor pd = Property(column);
            if (pd != null) pd.SetValue(list[index], value);
            else CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, list[index], false, value));
            GridControl?.InvalidateRow(rowHandle);
        }

        /// <summary>
        /// The text is the value's ToString, or empty for null. XtraGrid applies the column's
        /// display format and raises CustomColumnDisplayText, which this stub does neither of.
        /// </summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            Ensure();
            return DisplayText(rowHandle, column);
        }

        string DisplayText(int rowHandle, GridColumn column)
        {
            object value = rowHandle >= 0 && rowHandle < order.Length ? GetListValue(order[rowHandle], column) : null;
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>Handles of the selected rows, in screen order.</summary>
        public int[] GetSelectedRows()
        {
            Ensure();
            return GridControl.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(h => h).ToArray();
        }

        public GridViewInfo GetViewInfo() { return new GridViewInfo(GridControl); }

        internal void SetDataSource(object dataSource)
        {
            if (list is IBindingList old) old.ListChanged -= OnListChanged;
            list = dataSource as IList;
            if (list is IBindingList bindingList) bindingList.ListChanged += OnListChanged;
            ColumnsChanged();
        }

        /// <summary>List changes are taken in once, just before the rows are next read or shown.</summary>
        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            dirty = true;
            if (posted || GridControl == null || !GridControl.IsHandleCreated) return;
            posted = true;
            GridControl.BeginInvoke(new Action(Ensure));
        }

        void Ensure()
        {
            posted = false;
            if (dirty) Resort();
        }

        internal void ColumnsChanged()
        {
            if (GridControl == null) return;
            properties = list == null ? null : ListBindingHelper.GetListItemProperties(list);
            GridControl.BuildColumns();
            Resort();
        }

        internal void SortChanged()
        {
            if (sortLock == 0) Resort();
        }

        /// <summary>Rebuilds the row order from the list and the sort columns; the same data rows stay selected and focused.</summary>
        void Resort()
        {
            dirty = false;
            int count = list == null ? 0 : list.Count;
            var selected = new List<int>();
            int focused = -1;
            if (GridControl != null)
            {
                foreach (DataGridViewRow r in GridControl.SelectedRows) if (r.Index < order.Length) selected.Add(order[r.Index]);
                if (GridControl.CurrentCell != null && GridControl.CurrentCell.RowIndex < order.Length) focused = order[GridControl.CurrentCell.RowIndex];
            }
            properties = list == null ? null : ListBindingHelper.GetListItemProperties(list);
            int[] shown = Enumerable.Range(0, count).Where(Shown).ToArray();
            IEnumerable<int> rows = shown;
            if (SortInfo.Columns.Count > 0)
            {
                // keys[k][i]: the value of sort column k in list row i.
                var keys = SortInfo.Columns.Select(c =>
                {
                    var values = new object[count];
                    foreach (int i in shown) values[i] = GetListValue(i, c);
                    return values;
                }).ToArray();
                rows = rows.OrderBy(i => i, Comparer<int>.Create((a, b) =>
                {
                    for (int k = 0; k < keys.Length; k++)
                    {
                        int c = Comparer.Default.Compare(keys[k][a], keys[k][b]);
                        if (c != 0) return SortInfo.Columns[k].SortOrder == ColumnSortOrder.Descending ? -c : c;
                    }
                    return 0;
                }));
            }
            order = rows.ToArray();
            handles = Enumerable.Repeat(GridControl.InvalidRowHandle, count).ToArray();
            for (int h = 0; h < order.Length; h++) handles[order[h]] = h;
            if (GridControl == null) return;
            restoring = true;
            GridControl.RowCount = 0;
            if (GridControl.Columns.Count > 0) GridControl.RowCount = order.Length;
            GridControl.ClearSelection();
            Func<int, bool> onScreen = index => index >= 0 && index < count && handles[index] >= 0 && handles[index] < GridControl.RowCount;
            if (onScreen(focused)) GridControl.CurrentCell = GridControl.Rows[handles[focused]].Cells[0];
            foreach (int index in selected) if (onScreen(index)) GridControl.Rows[handles[index]].Selected = true;
            restoring = false;
            GridControl.ShowSortGlyphs();
            GridControl.Invalidate();
            RaiseSelectionChanged();
        }

        bool Shown(int index)
        {
            if (CustomRowFilter == null) return true;
            var args = new RowFilterEventArgs(index);
            CustomRowFilter(this, args);
            return !args.Handled || args.Visible;
        }

        PropertyDescriptor Property(GridColumn column)
        {
            return column.UnboundType != UnboundColumnType.Bound || column.FieldName == null ? null : properties?.Find(column.FieldName, false);
        }

        object GetListValue(int index, GridColumn column)
        {
            PropertyDescriptor pd = Property(column);
            if (pd != null) return pd.GetValue(list[index]);
            var args = new CustomColumnDataEventArgs(column, list[index], true, null);
            CustomUnboundColumnData?.Invoke(this, args);
            return args.Value;
        }

        internal Type GetColumnType(GridColumn column)
        {
            return column.UnboundType == UnboundColumnType.Boolean ? typeof(bool) : Property(column)?.PropertyType;
        }

        /// <summary>The cell as the grid shows it (no refresh here: it runs while painting).</summary>
        internal object GetCellValue(int rowHandle, DataGridViewColumn column)
        {
            if (rowHandle >= order.Length) return null;
            var c = (GridColumn)column.Tag;
            return column is DataGridViewTextBoxColumn ? DisplayText(rowHandle, c) : GetListValue(order[rowHandle], c);
        }

        internal void RaiseSelectionChanged()
        {
            if (!restoring) SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        internal void RaiseMouseDown(MouseEventArgs e) { MouseDown?.Invoke(this, e); }
        internal void RaiseMouseMove(MouseEventArgs e) { MouseMove?.Invoke(this, e); }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, ColumnButton, RowCell, EmptyRow }

    public class GridHitInfo
    {
        public GridHitTest HitTest { get; internal set; }
        public GridColumn Column { get; internal set; }
        public GridView View { get; internal set; }
        public int RowHandle { get; internal set; }
        public Point HitPoint { get; internal set; }
        public bool InColumn { get { return HitTest == GridHitTest.ColumnButton; } }
        public bool InRow { get { return RowHandle != GridControl.InvalidRowHandle; } }
    }

    public class GridRowInfo
    {
        public Rectangle Bounds { get; internal set; }
    }

    /// <summary>Where the rows lie on screen.</summary>
    public class GridViewInfo
    {
        readonly GridControl grid;
        internal GridViewInfo(GridControl grid) { this.grid = grid; }
        /// <summary>Null for a row that is not on screen.</summary>
        public GridRowInfo GetGridRowInfo(int rowHandle)
        {
            if (rowHandle < 0 || rowHandle >= grid.RowCount) return null;
            Rectangle bounds = grid.GetRowDisplayRectangle(rowHandle, false);
            return bounds.IsEmpty ? null : new GridRowInfo { Bounds = bounds };
        }
    }
}
