using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraNavBar;
using Periscope;

/// <summary>
/// The playlist navigator's nav bar: songs dragged from the grid may be dropped on any playlist
/// link (a link whose Tag holds a playlist id).
/// </summary>
public sealed class ExplorerNavBar : NavBarControl
{
    public ExplorerNavBar()
    {
        AllowDrop = true;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
        base.OnDragOver(e);
        NavBarHitInfo hit = CalcHitInfo(PointToClient(new Point(e.X, e.Y)));
        if (e.Data.GetDataPresent(typeof(CustomHitInfo)))
            e.Effect = hit.InLink && hit.Link.Item.Tag != null ? DragDropEffects.Move : DragDropEffects.None;
    }
}
