using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Periscope;
using Xunit;

public class PluginMenuTests
{
    /// <summary>
    /// "&amp;&amp;" shows as a single literal "&amp;" in menu text.
    /// </summary>
    private static readonly string[] Items =
    {
        "Preview && Import (Speed)", "Preview && Import (Original)", "Open with Heavy Components Disabled...",
        "Search Components in Definitions...", "Report...", "Compare Two Definitions..."
    };

    [Fact]
    public void PriorityLoadAddsTheMenuOnceAboveExitWhetherTheEditorExistsOrComesLater()
    {
        using (GH_DocumentEditor editor = new GH_DocumentEditor())
        {
            Instances.DocumentEditor = editor;
            // Loading twice with the editor present must still add the menu only once.
            new PeriscopePriority().PriorityLoad();
            new PeriscopePriority().PriorityLoad();
            AssertMenu(editor);
        }

        // This time the plug-in loads before any editor exists, so the menu has to appear once the
        // editor is created.
        Instances.DocumentEditor = null;
        PeriscopePriority priority = new PeriscopePriority();
        priority.PriorityLoad();
        using (GH_DocumentEditor editor = new GH_DocumentEditor())
        {
            Instances.DocumentEditor = editor;
            Assert.NotEqual(System.IntPtr.Zero, editor.Handle); // the handle raises CanvasCreated
            AssertMenu(editor);
            // A further load after the menu is in place adds nothing.
            priority.PriorityLoad();
            AssertMenu(editor);
        }
        Instances.DocumentEditor = null;
    }

    private static void AssertMenu(GH_DocumentEditor editor)
    {
        ToolStripMenuItem file = (ToolStripMenuItem)editor.MainMenuStrip.Items[0];
        // Periscope goes just above Exit, after a separator, whose text is "".
        Assert.Equal(new[] { "&Open...", "", "Periscope", "E&xit" }, file.DropDownItems.Cast<ToolStripItem>().Select(x => x.Text));
        ToolStripMenuItem root = (ToolStripMenuItem)file.DropDownItems[2];
        Assert.Equal(Items, root.DropDownItems.OfType<ToolStripMenuItem>().Select(x => x.Text));
        // Two of the eight entries are not menu items.
        Assert.Equal(8, root.DropDownItems.Count);
    }
}
