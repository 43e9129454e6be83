using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Periscope;
using Xunit;

/// <summary>A small definition in the Grasshopper stand-in's XML form: S -> A -> Mv (locked) -> Py, A -> P.</summary>
internal static class PluginDefs
{
    /// <summary>
    /// A2 has two inputs wired to nothing. Outer holds Inner, which holds a Fillet two levels down.
    /// </summary>
    public const string Xml = @"<Definition id='t'>
  <Object kind='Slider' id='s' nick='S' min='0' value='1' max='2' />
  <Object kind='Component' id='a' name='Add' nick='A' x='100'><Input id='a.x' name='First' nick='X' source='s' /><Output id='a.r' name='Result' nick='R' /></Object>
  <Object kind='Component' id='a2' name='Add' nick='A2' x='100' y='100'><Input name='First' /><Input name='Second' /></Object>
  <Object kind='Component' id='m' name='Move' nick='Mv' x='300' locked='true'><Input id='m.g' name='Geometry' nick='G' source='a.r' /><Output id='m.r' name='Moved' nick='R' /></Object>
  <Object kind='Code' id='py' name='Python 3 Script' nick='Py' x='500'><Input id='py.x' name='x' source='m.r' /><Code>import math
def area(r): return math.pi * r * r</Code></Object>
  <Object kind='Panel' id='p' nick='P' x='700' source='a.r'>hello</Object>
  <Object kind='Group' id='g' nick='Grp' members='s a' />
  <Object kind='Scribble' id='sc' nick='Sc' y='-50'>note</Object>
  <Object kind='Markup' id='mk' nick='Mk'><Mark>0,100 50,120</Mark></Object>
  <Object kind='Cluster' id='c' nick='Outer' x='500' y='200'><Definition id='inner'>
    <Object kind='Cluster' id='c2' nick='Inner'><Definition id='deep'><Object kind='Component' name='Fillet' /></Definition></Object>
  </Definition></Object>
</Definition>";

    /// <summary>
    /// Overwrites any earlier file. The name may include subfolders, which are created here. All
    /// tests share the same temp folder.
    /// </summary>
    public static string Write(string xml, string name = "t.ghx")
    {
        string path = Path.Combine(Path.GetTempPath(), "periscope-tests", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, xml);
        return path;
    }

    public static GH_Document Load(string xml = Xml)
    {
        GH_DocumentIO io = new GH_DocumentIO();
        Assert.True(io.Open(Write(xml)));
        return io.Document;
    }

    /// <summary>
    /// Throws if no object has the nickname. If several do, the first in document order wins.
    /// </summary>
    public static IGH_DocumentObject Obj(GH_Document doc, string nick) => doc.Objects.First(x => x.NickName == nick);
    public static Guid[] Ids(GH_Document doc, params string[] nicks) => nicks.Select(n => Obj(doc, n).InstanceGuid).ToArray();
    /// <summary>
    /// Sorted, so comparisons ignore order. Only top-level objects are matched, and ids not in doc
    /// are dropped.
    /// </summary>
    public static string[] Nicks(GH_Document doc, IEnumerable<Guid> ids) => doc.Objects.Where(x => ids.Contains(x.InstanceGuid)).Select(x => x.NickName).OrderBy(x => x).ToArray();
}

public class PluginRuleTests
{
    [Fact]
    public void ConnectionGraphFollowsWiresUpstreamDownstreamOrBoth()
    {
        GH_Document doc = PluginDefs.Load();
        ConnectionGraph graph = new ConnectionGraph(doc);
        Assert.Equal(new[] { "A", "Mv", "S" }, PluginDefs.Nicks(doc, graph.Expand(PluginDefs.Ids(doc, "Mv"), ConnectionDirection.Upstream)));
        Assert.Equal(new[] { "A", "Mv", "P", "Py" }, PluginDefs.Nicks(doc, graph.Expand(PluginDefs.Ids(doc, "A"), ConnectionDirection.Downstream)));
        // Connected follows wires both ways through A and reaches the whole wired set. A2 has no
        // wires, so it stays alone (next line).
        Assert.Equal(new[] { "A", "Mv", "P", "Py", "S" }, PluginDefs.Nicks(doc, graph.Expand(PluginDefs.Ids(doc, "P"), ConnectionDirection.Connected)));
        Assert.Equal(new[] { "A2" }, PluginDefs.Nicks(doc, graph.Expand(PluginDefs.Ids(doc, "A2"), ConnectionDirection.Connected)));
    }

    [Fact]
    public void ComponentSearchMatchesContainsOrExactInTheChosenFieldsOnly()
    {
        GH_Document doc = PluginDefs.Load();
        IGH_DocumentObject add = PluginDefs.Obj(doc, "A");
        // With no options, the search is a contains match on names.
        Assert.Equal(new[] { "Name: Add" }, ComponentSearch.GetHits(add, "dd", null));
        Assert.Empty(ComponentSearch.GetHits(add, "dd", new ComponentSearchOptions { Exact = true }));
        // The exact match trims the query and ignores case.
        Assert.Equal(new[] { "Name: Add" }, ComponentSearch.GetHits(add, " ADD ", new ComponentSearchOptions { Exact = true }));
        // Output names are not searched unless Terminals is set.
        Assert.Empty(ComponentSearch.GetHits(add, "Result", null));
        Assert.Equal(new[] { "Output: Result" }, ComponentSearch.GetHits(add, "result", new ComponentSearchOptions { Names = false, Terminals = true }));
        Assert.Equal(new[] { "Type: GH_Component" }, ComponentSearch.GetHits(add, "gh_component", new ComponentSearchOptions { Names = false, TypeNames = true, Exact = true }));
        // A group gives no hits even when its nickname is the query.
        Assert.Empty(ComponentSearch.GetHits(PluginDefs.Obj(doc, "Grp"), "Grp", null));
        // A query of only whitespace matches nothing.
        Assert.Empty(ComponentSearch.GetHits(add, "  ", null));
    }

    [Fact]
    public void HeavyComponentAnalyzerGroupsUnlockedComponentsAndParamsByKind()
    {
        GH_Document doc = PluginDefs.Load();
        List<HeavyTypeInfo> rows = HeavyComponentAnalyzer.GroupTypes(doc);
        // One row per name. Mv is left out because it is locked, and the group, scribble and
        // markup have no row.
        Assert.Equal(new[] { "Add", "Number Slider", "Outer", "Panel", "Python 3 Script" }, rows.Select(x => x.Name).OrderBy(x => x));
        HeavyTypeInfo add = rows.Single(x => x.Name == "Add");
        Assert.Equal(2, add.Count);
        // The smallest and largest input counts: A has 1 input and A2 has 2.
        Assert.Equal("1-2", add.InputCountText);
        Assert.Equal(PluginDefs.Ids(doc, "A", "A2"), add.InstanceIds);
        Assert.Equal(new[] { "Cluster", "Script", "Panel", "Number Slider" },
            new[] { "Outer", "Python 3 Script", "Panel", "Number Slider" }.Select(n => rows.Single(x => x.Name == n).ComponentType));
        Assert.DoesNotContain(PluginDefs.Obj(doc, "Mv").InstanceGuid, HeavyComponentAnalyzer.Analyze(doc).Keys);
    }

    [Fact]
    public void AutoSaveGuardDeletesOnlyAnAutoSaveMadeAfterIt()
    {
        string source = PluginDefs.Write(PluginDefs.Xml, "guarded.ghx");
        string autoSave = Path.Combine(Folders.AutoSaveFolder, GH_Document.AutoSaveFileName(source));
        Directory.CreateDirectory(Folders.AutoSaveFolder);
        // Clears any autosave left from an earlier run, so the guard starts with none. File.Delete
        // does not throw when the file is missing.
        File.Delete(autoSave);
        PeriscopeAutoSaveGuard guard = new PeriscopeAutoSaveGuard(source);
        File.WriteAllText(autoSave, "new");
        guard.CleanupNewAutoSave();
        Assert.False(File.Exists(autoSave));

        // An autosave that already exists when the guard is made is left in place.
        File.WriteAllText(autoSave, "old");
        guard = new PeriscopeAutoSaveGuard(source);
        guard.CleanupNewAutoSave();
        Assert.True(File.Exists(autoSave));
        File.Delete(autoSave);
    }

    [Fact]
    public void CopyAsDisabledCopiesLockedObjectsAndRestoresTheSource()
    {
        GH_Document doc = PluginDefs.Load();
        PeriscopeApp.CopyObjectsToClipboardAsDisabled(doc, PluginDefs.Ids(doc, "A", "Mv", "Grp"));
        XElement copied = XElement.Parse(Clipboard.GetText());
        // Grp is not an active object, so it gets no locked attribute.
        Assert.Equal(new[] { "true", "true", null }, copied.Elements("Object").Select(x => (string)x.Attribute("locked")));
        // The source document keeps its own state: A stays unlocked and Mv stays locked.
        Assert.False(((IGH_ActiveObject)PluginDefs.Obj(doc, "A")).Locked);
        Assert.True(((IGH_ActiveObject)PluginDefs.Obj(doc, "Mv")).Locked);
    }

    [Fact]
    public void ClusterTreeStopsAtAClusterHoldingItsOwnDefinition()
    {
        // The inner definition reuses the outer id 'loop'. The tree stops there, so Again is never
        // shown and only Self is counted.
        GH_Document doc = PluginDefs.Load(@"<Definition id='loop'><Object kind='Cluster' nick='Self'>
  <Definition id='loop'><Object kind='Cluster' nick='Again'><Definition id='other' /></Object></Definition></Object></Definition>");
        using (ClusterTreeWindow window = new ClusterTreeWindow(doc, "loop.ghx"))
        {
            TreeNode self = window.Controls.OfType<TreeView>().Single().Nodes[0].Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Self", self.Text);
            Assert.Equal(new[] { "(Recursive reference)" }, self.Nodes.Cast<TreeNode>().Select(x => x.Text));
            Assert.StartsWith("Clusters: 1 ", window.Controls.OfType<Label>().Single().Text);
        }
    }

    [Fact]
    public void ScriptInspectorReadsLanguageFromTheNameAndCodeFromTheCodeMember()
    {
        GH_Document doc = PluginDefs.Load();
        IGH_DocumentObject py = PluginDefs.Obj(doc, "Py");
        Assert.Equal("Python", ScriptInspector.GetLanguage(py));
        // The code keeps its inner newlines.
        Assert.StartsWith("import math\n", ScriptInspector.GetCode(py));
        Assert.Null(ScriptInspector.GetCode(PluginDefs.Obj(doc, "A")));
        GH_CodeComponent vb = new GH_CodeComponent { Name = "VB Script", Code = " x " };
        Assert.Equal("VB", ScriptInspector.GetLanguage(vb));
        // The code comes back trimmed.
        Assert.Equal("x", ScriptInspector.GetCode(vb));
        // The name decides whether an object is a script; having code does not.
        Assert.False(ScriptInspector.IsScript(new GH_CodeComponent { Name = "Loft", Code = "import math\ndef f(): pass" }));
    }
}
