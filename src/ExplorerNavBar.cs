using System.Windows.Forms;
using DevExpress.XtraNavBar;
using Periscope;

/// <summary>
/// The playlist navigator's nav bar: songs dragged from the grid may be dropped on a link.
/// </summary>
public sealed class ExplorerNavBar : NavBarControl
{
    public ExplorerNavBar()
    {
        AllowDrop = true;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
        e.Effect = e.Data.GetDataPresent(typeof(CustomHitInfo)) && CalcHitInfo(PointToClient(new System.Drawing.Point(e.X, e.Y))).InLink
                       ? DragDropEffects.Move
                       : DragDropEffects.None;
        base.OnDragOver(e);
    }
}
