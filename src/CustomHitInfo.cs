using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Periscope
{
    /// <summary>
    /// What a drag from the song grid carries: the row it started on and the selected songs.
    /// </summary>
    public sealed class CustomHitInfo
    {
        public CustomHitInfo(GridHitInfo hitInfo)
        {
            HitInfo = hitInfo;
        }

        public GridHitInfo HitInfo { get; set; }

        public Song[] SelectedSongs { get; set; }
    }
}
