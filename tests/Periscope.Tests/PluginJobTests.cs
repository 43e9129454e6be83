using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Periscope;
using Xunit;

/// <summary>One test a plug-in job (G2 to G10), through the windows on a definition of the Grasshopper stand-in.</summary>
public class PluginJobTests
{
    /// <summary>
    /// Depth-first search. Direct children of type T win over anything deeper, and then each
    /// child's subtree is searched in control order. Returns null when nothing matches.
    /// </summary>
    private static T Find<T>(Control root) where T : Control =>
        root.Controls.OfType<T>().Concat(root.Controls.Cast<Control>().Select(Find<T>)).FirstOrDefault(x => x != null);

    /// <summary>
    /// Runs the message loop for a fixed wall-clock time, so posted layout, paint and queued
    /// BeginInvoke work gets done before the asserts.
    /// </summary>
    private static void Pump(int milliseconds = 300)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end) Application.DoEvents();
    }

    /// <summary>The window's button bar docks below the given fill-docked view, which ends where the bar starts.</summary>
    private static void AssertAboveTheBar(Control fill) =>
        Assert.Equal(fill.Parent.Controls.OfType<Panel>().Single(x => x.Dock == DockStyle.Bottom).Top, fill.Bottom);

    /// <summary>
    /// Convert.ToString turns a null cell value into an empty string, so empty cells compare as "".
    /// </summary>
    private static string[] Column(DataGridView grid, int column) => grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();

    [Fact]
    public void SpeedPreviewSelectsTheGivenObjectsThenConnectedAndFound()
    {
        GH_Document doc = PluginDefs.Load();
        // The window opens with only A selected.
        using (PreviewWindow window = new PreviewWindow(doc, "t.ghx", PluginDefs.Ids(doc, "A")))
        {
            window.Show();
            Pump();
            Assert.Equal(new[] { "A" }, PluginDefs.Nicks(doc, window.SelectedIds));
            LightweightPreviewControl preview = Find<LightweightPreviewControl>(window);
            AssertAboveTheBar(preview);
            // Downstream of A runs A -> Mv -> Py and A -> P, and the start object stays selected.
            preview.SelectConnected(ConnectionDirection.Downstream);
            Assert.Equal(new[] { "A", "Mv", "P", "Py" }, PluginDefs.Nicks(doc, window.SelectedIds));
            // Two objects are named Add: A and A2.
            Assert.Equal(2, preview.CountComponentMatches("add", null));
            Assert.Equal(1, preview.FindComponents("move", null));
            // FindComponents replaces the selection with its one match.
            Assert.Equal(new[] { "Mv" }, PluginDefs.Nicks(doc, window.SelectedIds));
        }
    }

    [Fact]
    public void CopySelectedPutsTheSelectionOnTheClipboard()
    {
        GH_Document doc = PluginDefs.Load();
        using (PreviewWindow window = new PreviewWindow(doc, "t.ghx", PluginDefs.Ids(doc, "S", "P")))
        {
            window.Show();
            Pump();
            // The button only raises CopyRequested. The copy itself is made by the caller, and it
            // has to happen while the window still holds SelectedIds.
            Find<Panel>(window).Controls.OfType<Button>().Single(x => x.Text == "Copy Selected").PerformClick();
            Assert.True(window.CopyRequested);
            PeriscopeApp.CopyObjectsToClipboard(doc, window.SelectedIds);
        }
        XElement copied = XElement.Parse(Clipboard.GetText());
        // The objects come out in document order, so S comes before P.
        Assert.Equal(new[] { "Slider", "Panel" }, copied.Elements("Object").Select(x => (string)x.Attribute("kind")));
        Assert.Equal("hello", copied.Elements("Object").Last().Value);
    }

    [Fact]
    public void OriginalPreviewFitsTheDefinitionIntoItsCanvas()
    {
        GH_Document doc = PluginDefs.Load();
        using (OriginalPreviewWindow window = new OriginalPreviewWindow(doc, "t.ghx"))
        {
            window.Show();
            // A longer pump than the default, so the fit done after the first layout has run.
            Pump(800);
            PeriscopeOriginalCanvas canvas = Find<PeriscopeOriginalCanvas>(window);
            Assert.Same(doc, canvas.Document);
            AssertAboveTheBar(canvas);
            RectangleF view = canvas.ClientRectangle;
            // RectangleF.Contains leaves out the right and bottom edges, so a corner projected
            // exactly onto the edge would fail without this one-pixel margin.
            view.Inflate(1, 1);
            foreach (RectangleF b in doc.Objects.Select(x => x.Attributes.Bounds))
                Assert.True(view.Contains(canvas.Viewport.ProjectPoint(b.Location)) && view.Contains(canvas.Viewport.ProjectPoint(new PointF(b.Right, b.Bottom))));
            // Selecting in the document shows up in the window, so the window reads its selection
            // from the document.
            doc.SelectAll();
            Assert.Equal(doc.ObjectCount, window.SelectedIds.Count());
        }
    }

    [Fact]
    public void SafeOpenLocksTheChosenObjectsInTheOpenedDocument()
    {
        GH_Document doc = PluginDefs.Load();
        Guid[] targets;
        using (SafeOpenWindow window = new SafeOpenWindow(doc, "t.ghx"))
        {
            window.Show();
            AssertAboveTheBar(Find<TableLayoutPanel>(window));
            // Of the ten objects, only the unlocked components, parameters and the cluster are
            // kept. Mv is locked already, and the group, scribble and markup are dropped.
            Find<LightweightPreviewControl>(window).SetDisableOnOpen(doc.Objects.Select(x => x.InstanceGuid), true);
            targets = window.DisableOnOpenIds.ToArray();
        }
        Assert.Equal(new[] { "A", "A2", "Outer", "P", "Py", "S" }, PluginDefs.Nicks(doc, targets));

        using (GH_DocumentEditor editor = new GH_DocumentEditor())
        {
            Instances.DocumentEditor = editor;
            // The method is private, so it is reached by reflection. It opens a freshly written
            // file and is given only the first two targets.
            typeof(PeriscopeApp).GetMethod("OpenWithComponentsDisabled", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { PluginDefs.Write(PluginDefs.Xml), targets.Take(2) });
            GH_Document opened = Instances.ActiveDocument;
            // The two targets (A and S here) are locked, along with Mv, which the file already
            // marks as locked.
            Assert.Equal(new[] { "A", "Mv", "S" }, PluginDefs.Nicks(opened, opened.Objects.Where(x => x is IGH_ActiveObject a && a.Locked).Select(x => x.InstanceGuid)));
            Assert.True(GH_Document.EnableSolutions);
            Assert.Equal(1, opened.SolutionCount);
            // The editor is static and shared, so it is cleared to keep later tests from seeing
            // this one.
            Instances.DocumentEditor = null;
        }
    }

    [Fact]
    public void SearchListsDefinitionsWithOrWithoutSubfoldersAndFiltersThem()
    {
        // The folder holds top.ghx directly and loft.gh one level down in deeper.
        string folder = Path.GetDirectoryName(PluginDefs.Write(PluginDefs.Xml, "search/top.ghx"));
        PluginDefs.Write("<Definition><Object name='Loft' /></Definition>", "search/deeper/loft.gh");
        using (FindDefinitionsWindow window = new FindDefinitionsWindow())
        {
            window.Show();
            Panel top = Find<Panel>(window);
            top.Controls.OfType<TextBox>().First().Text = folder;
            Button list = top.Controls.OfType<Button>().Single(x => x.Text == "List Files");
            list.PerformClick();
            DataGridView grid = Find<DataGridView>(window);
            // Files directly in the chosen folder show "(root)" as their folder.
            Assert.Equal(new[] { "(root)", "deeper" }, Column(grid, 0));
            Assert.Equal(new[] { "top.ghx", "loft.gh" }, Column(grid, 1));
            top.Controls.OfType<CheckBox>().Single(x => x.Text == "Include subfolders").Checked = false;
            list.PerformClick();
            Assert.Equal(new[] { "top.ghx" }, Column(grid, 1));
            top.Controls.OfType<TextBox>().Last().Text = "add";
            Button filter = top.Controls.OfType<Button>().Single(x => x.Text == "Filter");
            filter.PerformClick();
            // Only top.ghx is listed now. Column 2 counts its matches: A and A2.
            Assert.Equal(new[] { "2" }, Column(grid, 2));

            // List Files clicked while a filter scans waits for the scan to end.
            top.Controls.OfType<CheckBox>().Single(x => x.Text == "Include subfolders").Checked = true;
            list.PerformClick();
            top.Controls.OfType<CheckBox>().Single(x => x.Text == "Include subfolders").Checked = false;
            top.Controls.OfType<TextBox>().Last().Text = "loft";
            // Queued, so the List click runs from the message loop while Filter is working rather
            // than before it.
            window.BeginInvoke(new Action(list.PerformClick));
            filter.PerformClick();
            Assert.Equal(new[] { "loft.gh" }, Column(grid, 1));
        }
    }

    [Fact]
    public void ReportCountsObjectsByKind()
    {
        GH_Document doc = PluginDefs.Load();
        // No file of this name is written; the report is built from doc.
        using (ReportWindow window = new ReportWindow(doc, "missing.ghx"))
        {
            string summary = Find<TextBox>(window).Text;
            // Objects counts the ten top-level objects only. Inner and its Fillet sit inside
            // Outer. The one disabled object is Mv.
            foreach (string line in new[] { "Objects: 10", "Components / Parameters: 8", "Clusters: 1", "Scripts: 1", "Groups: 1", "Scribbles: 1", "Disabled: 1" })
                Assert.Contains(line + "\r\n", summary + "\r\n");
            TabControl tabs = Find<TabControl>(window);
            Assert.Equal(new[] { "Summary", "Components", "Assemblies" }, tabs.TabPages.Cast<TabPage>().Select(x => x.Text));
            window.Show();
            Assert.Equal(new[] { "Cluster", "Component", "Component", "Number Slider", "Panel", "Script", "Sketch" }, Column(Find<DataGridView>(tabs.TabPages[1]), 0));
            Assert.Equal(new[] { "8" }, Column(Find<DataGridView>(tabs.TabPages[2]), 1));
        }
    }

    [Fact]
    public void CompareListsAddedRemovedAndChangedObjects()
    {
        GH_Document a = PluginDefs.Load();
        // In b, A2 is renamed, Mv is moved and unlocked, the scribble gets a new id, and P loses
        // its source.
        GH_Document b = PluginDefs.Load(PluginDefs.Xml.Replace("nick='A2'", "nick='B2'").Replace("x='300' locked='true'", "x='320'")
            .Replace("<Object kind='Scribble' id='sc'", "<Object kind='Scribble' id='sc2'").Replace("source='a.r'>hello", ">hello"));
        using (CompareWindow window = new CompareWindow(a, "a.ghx", b, "b.ghx"))
        {
            window.Show();
            DataGridView grid = Find<DataGridView>(window);
            // Objects are matched by id, so the re-identified scribble shows up as one Removed and
            // one Added row.
            Assert.Equal(new[] { "Added", "Changed", "Changed", "Changed", "Removed" }, Column(grid, 0));
            Assert.Equal(new[] { "Scribble", "Add", "Move", "Panel", "Scribble" }, Column(grid, 1));
            // Skips the Added row to read the three Changed rows.
            Assert.Equal(new[] { "nickname", "position, disabled", "connections" }, Column(grid, 3).Skip(1).Take(3));
        }
    }

    [Fact]
    public void ClusterTreeShowsNestedClusters()
    {
        using (ClusterTreeWindow window = new ClusterTreeWindow(PluginDefs.Load(), "t.ghx"))
        {
            // Nodes[0] is the document node; its first child is the top-level cluster.
            TreeNode outer = Find<TreeView>(window).Nodes[0].Nodes[0];
            Assert.Equal("Outer", outer.Text);
            Assert.Equal("Inner", outer.Nodes.Cast<TreeNode>().Single().Text);
            // The count includes Inner, which is nested in Outer.
            Assert.StartsWith("Clusters: 2 ", Find<Label>(window).Text);
        }
    }

    [Fact]
    public void ScriptCodeWindowShowsColouredCode()
    {
        GH_Document doc = PluginDefs.Load();
        using (ScriptCodeWindow window = new ScriptCodeWindow(PluginDefs.Obj(doc, "Py"), "Py"))
        {
            window.Show();
            Pump();
            RichTextBox box = Find<RichTextBox>(window);
            Assert.Equal("Periscope - Python - Py", window.Text);
            Assert.StartsWith("import math", box.Text);
            box.Select(0, 6);
            Assert.Equal(Color.Blue.ToArgb(), box.SelectionColor.ToArgb());
            box.Select(7, 4);
            Assert.Equal(box.ForeColor.ToArgb(), box.SelectionColor.ToArgb());
        }
    }
}
