using System.Linq;
using DevExpress.XtraGrid.Views.Grid;

namespace Periscope
{
    public static class SelectionHelper
    {
        /// <summary>
        /// The songs of the view's selected rows; false when none is selected.
        /// </summary>
        public static bool TryGetSelectedSongs(GridView view, out Song[] songs)
        {
            songs = (view.GetSelectedRows() ?? new int[0]).Select(row => view.GetRow(row) as Song).Where(song => song != null).ToArray();
            return songs.Length > 0;
        }
    }
}
