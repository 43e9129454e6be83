/*
 * Adds drag-and-drop reordering to a song grid whose order lives in an unbound decimal column
 * backed by a dictionary keyed by song id. A left press on a row records hit information, but only
 * while the view is sorted by that column. Moving past the system drag distance starts a drag that
 * carries the selected songs. Drag-over tracks a target row and repaints so a blue line marks
 * where the songs will land. A drop gives each song an order value between the target and its
 * neighbour, then forces a re-sort. A read-only shared state blocks starting, tracking and
 * dropping drags, and each named handler logs exceptions instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using NLog;

namespace Periscope
{
    public sealed class SongGridController
    {
        private static Logger logger = LogManager.GetLogger(StringTable.Get(-1274267663));
        private readonly GridView view;
        private readonly GridControl grid;
        /// <summary>
        /// Unbound column whose values come from rowValues; dragging works only while the view is
        /// sorted by it, because MoveRow derives new values from neighbouring rows in sort order.
        /// </summary>
        private readonly GridColumn orderColumn;
        private readonly DevExpress.XtraBars.PopupMenu popupMenu;
        /// <summary>
        /// Order values by song id, shared with the caller as the same dictionary object, so values
        /// written through the grid appear in the caller's dictionary.
        /// </summary>
        private Dictionary<string, decimal> rowValues;
        /// <summary>
        /// Pending drag data from the last left press on a row, or null when no drag can start.
        /// </summary>
        private CustomHitInfo dragHitInfo;
        /// <summary>
        /// Row handle whose top edge gets the indicator line; -1 hides it, and DataRowCount means
        /// the bottom edge of the last row.
        /// </summary>
        private int dropTargetRowHandle = -1;

        /// <summary>
        /// If MainView is not a GridView the cast throws and is logged, leaving no events
        /// subscribed.
        /// </summary>
        public SongGridController(GridControl gridControl, GridColumn column, ref Dictionary<string, decimal> values, DevExpress.XtraBars.PopupMenu menu)
        {
            try
            {
                this.grid = gridControl;
                this.view = (GridView) gridControl.MainView;
                this.popupMenu = menu;
                this.orderColumn = column;
                this.rowValues = values;
                this.grid.DragDrop += this.OnDragDrop;
                this.grid.DragOver += this.OnDragOver;
                // A drag that leaves the grid or is cancelled hides the indicator line.
                this.grid.DragLeave += (sender, args) => SetDropTargetRowHandle(-1);
                this.grid.Paint += this.OnPaint;
                this.view.CustomUnboundColumnData += this.OnCustomUnboundColumnData;
                this.view.MouseDown += this.OnMouseDown;
                this.view.MouseMove += this.OnMouseMove;
                this.view.SelectionChanged += this.OnSelectionChanged;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// No refresh happens here, so shown values change only when the grid next asks for unbound
        /// data.
        /// </summary>
        public void SetRowValues(ref Dictionary<string, decimal> values)
        {
            this.rowValues = values;
        }

        /// <summary>
        /// Keeps the pending drag's song list in step with the selection as it changes after the
        /// press.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                Song[] songs;
                if (dragHitInfo != null && SelectionHelper.TryGetSelectedSongs(this.view, out songs))
                {
                    dragHitInfo.SelectedSongs = songs;
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs args)
        {
            try
            {
                GridView gridView = sender as GridView;
                GridHitInfo hitInfo = gridView.CalcHitInfo(new Point(args.X, args.Y));
                // Clicking the header button of the column with this caption flips the order
                // column's sort: Ascending becomes Descending, and any other state becomes
                // Ascending. Other sorts are cleared, and marking the event handled stops the
                // grid's own sort handling.
                if (hitInfo.HitTest == GridHitTest.ColumnButton && hitInfo.InColumn && hitInfo.Column.Caption == StringTable.Get(-1274267684))
                {
                    ColumnSortOrder columnSortOrder = orderColumn.SortOrder == ColumnSortOrder.Ascending
                                                          ? ColumnSortOrder.Descending
                                                          : ColumnSortOrder.Ascending;
                    gridView.BeginSort();
                    gridView.ClearSorting();
                    gridView.SortInfo.Add(orderColumn, columnSortOrder);
                    gridView.EndSort();
                    DXMouseEventArgs.GetMouseArgs(args).Handled = true;
                }

                // With no sort on the order column the pending drag is left unchanged, so later
                // moves can still start one recorded earlier.
                if (!gridView.SortedColumns.Contains(orderColumn))
                {
                    return;
                }
                
                // Any press that is not a left press on an ordinary row clears the pending drag.
                if (args.Button == MouseButtons.Left && hitInfo.InRow && hitInfo.RowHandle != Int32.MinValue + 1)
                {
                    if (dragHitInfo == null)
                    {
                        dragHitInfo = new CustomHitInfo(hitInfo);
                    }
                    else
                    {
                        dragHitInfo.HitInfo = hitInfo;
                    }
                }
                else
                {
                    dragHitInfo = null;
                }

                Song[] songs;
                if (dragHitInfo != null && SelectionHelper.TryGetSelectedSongs(this.view, out songs))
                {
                    dragHitInfo.SelectedSongs = songs;
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            try
            {
                if (SharedState.GetCurrent().IsReadOnly())
                {
                    return;
                }

                var gridView = sender as GridView;

                if (args.Button == MouseButtons.Left && dragHitInfo != null)
                {
                    // The drag starts only once the pointer leaves a DragSize rectangle centred on
                    // the press point; with a 4 by 4 size and a press at (100, 50) the rectangle
                    // spans x 98 to 101, so reaching x 102 starts it.
                    Size dragSize = SystemInformation.DragSize;
                    var dragRectangle = new Rectangle(
                        new Point(
                            dragHitInfo.HitInfo.HitPoint.X - dragSize.Width / 2,
                            dragHitInfo.HitInfo.HitPoint.Y - dragSize.Height / 2),
                        dragSize);

                    if (!dragRectangle.Contains(new Point(args.X, args.Y)))
                    {
                        // DoDragDrop returns only when the drag ends, and clearing the pending
                        // data afterwards makes the next drag need a new press.
                        gridView.GridControl.DoDragDrop(dragHitInfo, DragDropEffects.All);
                        dragHitInfo = null;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private int GetDropTargetRowHandle()
        {
            return dropTargetRowHandle;
        }

        private void SetDropTargetRowHandle(int rowHandle)
        {
            dropTargetRowHandle = rowHandle;
            grid.Invalidate();
        }

        private void OnDragOver(object sender, DragEventArgs args)
        {
            try
            {
                if (SharedState.GetCurrent().IsReadOnly())
                {
                    return;
                }

                // Only drags carrying CustomHitInfo are accepted; anything else leaves the effect
                // unset, so the drop is refused.
                if (args.Data.GetDataPresent(typeof(CustomHitInfo)))
                {
                    var hitInfo = args.Data.GetData(typeof(CustomHitInfo)) as CustomHitInfo;
                    if (hitInfo == null)
                    {
                        return;
                    }

                    var gridControl = sender as GridControl;
                    var gridView = (gridControl.MainView) as GridView;
                    GridHitInfo info = gridView.CalcHitInfo(gridControl.PointToClient(new Point(args.X, args.Y)));

                    // Over empty space the target is DataRowCount, placing the line under the last
                    // row; over a row it is the next handle, so hovering row 2 gives 3 and the
                    // line sits at the top of row 3, just below the hovered row.
                    if (info.HitTest == GridHitTest.EmptyRow)
                    {
                        SetDropTargetRowHandle(gridView.DataRowCount);
                    }
                    else
                    {
                        SetDropTargetRowHandle(info.RowHandle + 1);
                    }

                    args.Effect = DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void OnDragDrop(object sender, DragEventArgs args)
        {
            try
            {
                if (SharedState.GetCurrent().IsReadOnly())
                {
                    return;
                }

                var gridControl = sender as GridControl;
                var gridView = (gridControl.MainView) as GridView;
                var hitInfo = args.Data.GetData(typeof(CustomHitInfo)) as CustomHitInfo;
                var sourceView = hitInfo.HitInfo.View as GridView;
                GridHitInfo info = gridView.CalcHitInfo(gridControl.PointToClient(new Point(args.X, args.Y)));
                // Over empty space below the rows, the songs go below the last row, where the
                // indicator line is drawn.
                int newIndex = info.HitTest == GridHitTest.EmptyRow ? gridView.DataRowCount - 1 : info.RowHandle;
                // Each move re-sorts the rows, so the target row is looked up again by its song
                // before every move.
                Song target = view.GetRow(newIndex) as Song;
                // Moving in reverse keeps the selection's order, since each song lands directly
                // below the target and above the previously moved one; with target 2 and next 3,
                // the last song gets 2.5, the one before it 2.25 and the first 2.125.
                IEnumerable<Song> songs = newIndex == Int32.MinValue ? hitInfo.SelectedSongs : hitInfo.SelectedSongs.Reverse();

                foreach (Song song in songs)
                {
                    if (sourceView != view)
                    {
                        // Songs dragged from a different view are first added to the current
                        // playlist so they have a bound position to move.
                        PlaylistStore.AddToCurrent(song);
                    }

                    // The song's place in the bound list is turned into a row handle, and the
                    // target is found the same way because row handles change after each move.
                    int index = SharedState.GetCurrent().GetBoundSongs().IndexOf(song);
                    index = view.GetRowHandle(index);
                    MoveRow(index, view.GetRowHandle(SharedState.GetCurrent().GetBoundSongs().IndexOf(target)));
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
            finally
            {
                // Runs even after a failed or blocked drop, so the indicator never stays on
                // screen.
                SetDropTargetRowHandle(-1);
            }
        }

        private void MoveRow(int sourceRowHandle, int targetRowHandle)
        {
            try
            {
                // Nothing moves when the source is the target or sits directly below it, since it
                // is already in place, or when the target handle is Int32.MinValue.
                if (sourceRowHandle == targetRowHandle || sourceRowHandle == targetRowHandle + 1 || targetRowHandle == Int32.MinValue)
                {
                    return;
                }

                var nextRow = view.GetRow(targetRowHandle + 1) as Song;
                decimal targetValue = (decimal)view.GetRowCellValue(targetRowHandle, orderColumn);

                if (nextRow == null)
                {
                    // With nothing below the target, the row goes one past the target's value in
                    // the sort direction. For example, a last value of 7 gives 8, or 6 when the
                    // order is descending.
                    view.SetRowCellValue(sourceRowHandle, orderColumn, orderColumn.SortOrder == ColumnSortOrder.Descending ? targetValue - 1 : targetValue + 1);
                }
                else
                {
                    var nextValue = (decimal)view.GetRowCellValue(targetRowHandle + 1, orderColumn);
                    // The midpoint lies between both neighbours in either sort direction; target 2
                    // and next 3 give 2.5.
                    view.SetRowCellValue(sourceRowHandle, orderColumn, (targetValue + nextValue) / 2);
                }

                // The empty update block forces the view to re-sort, so the changed row takes its
                // new position before the next move looks up handles.
                view.BeginDataUpdate();
                view.EndDataUpdate();
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Reads and writes order values by song id; an id absent from rowValues raises
        /// KeyNotFoundException, which is logged and leaves the cell without a value.
        /// </summary>
        private void OnCustomUnboundColumnData(object sender, CustomColumnDataEventArgs args)
        {
            try
            {
                if (args.Column == this.orderColumn)
                {
                    var song = args.Row as Song;
                    if (song == null)
                    {
                        return;
                    }

                    string id = song.id;

                    if (args.IsGetData)
                    {
                        args.Value = this.rowValues[id];
                    }
                    else
                    {
                        this.rowValues[id] = (decimal)args.Value;
                    }
                }
                else if (args.IsGetData && string.Compare(args.Column.Caption, StringTable.Get(-1274267692)) == 0)
                {
                    var song = (Song)args.Row;
                    // Availability is computed afresh on every read of that column rather than
                    // stored.
                    args.Value = SongCache.IsSongAvailable(song, false);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Shows a one-based position instead of the stored decimal, so row handle 0 displays "1"
        /// whatever its order value is.
        /// </summary>
        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs args)
        {
            try
            {
                if (args.Column.Caption != StringTable.Get(-1274267684))
                {
                    return;
                }

                args.DisplayText = (args.RowHandle + 1).ToString();
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void OnPaint(object sender, PaintEventArgs args)
        {
            try
            {
                if (GetDropTargetRowHandle() < 0)
                {
                    return;
                }

                var gridControl = (GridControl)sender;
                var gridView = (GridView)gridControl.MainView;
                // A target equal to DataRowCount has no row of its own, so the last row is looked
                // up and its bottom edge is used.
                bool afterLastRow = GetDropTargetRowHandle() == gridView.DataRowCount;
                var info = gridView.GetViewInfo() as GridViewInfo;
                GridRowInfo rowInfo = info.GetGridRowInfo(afterLastRow ? GetDropTargetRowHandle() - 1 : GetDropTargetRowHandle());
                // Rows scrolled out of view have no row info, and no line is drawn for them.
                if (rowInfo == null)
                {
                    return;
                }

                Point start, end;
                if (afterLastRow)
                {
                    start = new Point(rowInfo.Bounds.Left, rowInfo.Bounds.Bottom - 1);
                    end = new Point(rowInfo.Bounds.Right, rowInfo.Bounds.Bottom - 1);
                }
                else
                {
                    start = new Point(rowInfo.Bounds.Left, rowInfo.Bounds.Top - 1);
                    end = new Point(rowInfo.Bounds.Right, rowInfo.Bounds.Top - 1);
                }

                args.Graphics.DrawLine(Pens.Blue, start, end);
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Collects the display text of the view's second column for each selected row, in
        /// selection order, returning null when there is no selection array or on any error.
        /// </summary>
        private string[] GetSelectedRowTexts(GridView gridView)
        {
            try
            {
                int[] selectedRows = gridView.GetSelectedRows();
                if (selectedRows == null)
                {
                    return null;
                }

                var values = new string[selectedRows.Length];
                for (int i = 0; i < selectedRows.Length; i++)
                {
                    values[i] = gridView.GetRowCellDisplayText(selectedRows[i], gridView.Columns[1]);
                }

                return values;
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
                return null;
            }
        }
    }
}
