/*
 * Builds a read-only three-tab report about a Grasshopper document's objects. The constructor
 * collects the non-null objects once and derives the Summary counts from them. It then groups the
 * placed objects, meaning everything except groups and scribbles, by kind, name and assembly for
 * the Components tab, and by assembly alone for the Assemblies tab. Both groupings use the same
 * naming helpers, so an object carries the same name and assembly label in both tabs. Each grid is
 * bound to a list of private row objects through DataPropertyName, with column generation turned
 * off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Periscope;

internal sealed class ReportWindow : Form
{
    /// <summary>
    /// One row of the generic three-column grid; its property names must match the DataPropertyName
    /// strings used in MakeGridTab.
    /// </summary>
    private sealed class ReportRow
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public string Detail { get; set; }
    }

    /// <summary>
    /// One row of the Components grid; its property names must match the DataPropertyName strings
    /// used in MakeComponentGridTab.
    /// </summary>
    private sealed class ComponentReportRow
    {
        public string Kind { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public string Assembly { get; set; }
    }

    public ReportWindow(GH_Document document, string filePath)
    {
        Text = $"Periscope Report - {Path.GetFileName(filePath)}";
        Icon = PeriscopeIcons.FormIcon;
        Width = 950;
        Height = 650;
        MinimumSize = new Size(700, 450);
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;

        TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        Controls.Add(tabs);

        // The Objects, Clusters, Scripts and Disabled counts use every non-null object, including
        // groups and scribbles. Components / Parameters counts only the placed list.
        List<IGH_DocumentObject> objects = document.Objects.Where(x => x != null).ToList();
        List<IGH_DocumentObject> placed = objects.Where(x => !(x is GH_Group) && !(x is GH_Scribble)).ToList();
        int groups = objects.Count(x => x is GH_Group);
        int scribbles = objects.Count(x => x is GH_Scribble);
        int clusters = objects.Count(ScriptInspector.IsCluster);
        int scripts = objects.Count(ScriptInspector.IsScript);
        // Counts objects that implement IGH_ActiveObject and have Locked set.
        int disabled = objects.Count(x => x is IGH_ActiveObject active && active.Locked);
        // A path with no file on disk reports a size of 0 instead of throwing. The size line
        // divides bytes by 1024 twice, so 5,242,880 bytes shows as 5.00 MB.
        long fileSize = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;

        TextBox summary = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Font = new Font(FontFamily.GenericMonospace, 10f),
            Text =
                $"File: {filePath}\r\n" +
                $"Size: {fileSize / 1024.0 / 1024.0:0.00} MB\r\n" +
                $"Objects: {objects.Count}\r\n" +
                $"Components / Parameters: {placed.Count}\r\n" +
                $"Clusters: {clusters}\r\n" +
                $"Scripts: {scripts}\r\n" +
                $"Groups: {groups}\r\n" +
                $"Scribbles: {scribbles}\r\n" +
                $"Disabled: {disabled}"
        };
        tabs.TabPages.Add(new TabPage("Summary") { Controls = { summary } });

        // Anonymous-type keys compare by value, so objects with equal kind, name and assembly
        // merge into one row. For example, three Addition components from one assembly become a
        // single row with Count 3. Rows sort by kind alphabetically, then by count descending,
        // then by name.
        List<ComponentReportRow> componentRows = placed
            .Select(x => new
            {
                Kind = GetKindName(x),
                Name = GetReportName(x),
                Assembly = GetAssemblyName(x)
            })
            .GroupBy(x => new { x.Kind, x.Name, x.Assembly })
            .Select(g => new ComponentReportRow
            {
                Kind = g.Key.Kind,
                Name = g.Key.Name,
                Count = g.Count(),
                Assembly = g.Key.Assembly
            })
            .OrderBy(x => x.Kind)
            .ThenByDescending(x => x.Count)
            .ThenBy(x => x.Name)
            .ToList();

        tabs.TabPages.Add(MakeComponentGridTab(componentRows));

        // Count is the number of objects from each assembly. Detail lists at most 12 distinct
        // non-blank names, taken from the start of the alphabetical order.
        List<ReportRow> assemblyRows = placed
            .GroupBy(GetAssemblyName)
            .Select(g => new ReportRow
            {
                Name = g.Key,
                Count = g.Count(),
                Detail = string.Join(", ", g.Select(GetReportName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().OrderBy(x => x).Take(12))
            })
            .OrderByDescending(x => x.Count)
            .ThenBy(x => x.Name)
            .ToList();

        tabs.TabPages.Add(MakeGridTab("Assemblies", "Assembly / Plugin", "Objects", "Examples", assemblyRows));
    }

    /// <summary>
    /// The first matching check wins, so the order decides the label of an object that fits several
    /// tests. Anything that matches none of them is labelled Component.
    /// </summary>
    private static string GetKindName(IGH_DocumentObject obj)
    {
        if (ScriptInspector.IsCluster(obj)) return "Cluster";
        if (ScriptInspector.IsScript(obj)) return "Script";
        if (obj is GH_NumberSlider) return "Number Slider";
        if (obj is GH_Panel) return "Panel";
        if (obj is GH_Markup) return "Sketch";
        if (obj is IGH_Param) return "Parameter";
        return "Component";
    }

    /// <summary>
    /// The result is never blank: a null object gives Unknown, and a blank Name falls back to the
    /// runtime type name.
    /// </summary>
    private static string GetReportName(IGH_DocumentObject obj)
    {
        if (obj == null) return "Unknown";

        // Use the custom nickname, when one exists, so the report shows the actual script/cluster name.
        if (ScriptInspector.IsCluster(obj))
        {
            string nickName = obj.NickName?.Trim();
            // A trimmed nickname is used unless it is blank or equals Cluster in any letter case,
            // in which case the Name or type-name fallback applies.
            if (!string.IsNullOrWhiteSpace(nickName) && !string.Equals(nickName, "Cluster", StringComparison.OrdinalIgnoreCase))
                return nickName;
        }

        return !string.IsNullOrWhiteSpace(obj.Name) ? obj.Name : obj.GetType().Name;
    }

    private static string GetAssemblyName(IGH_DocumentObject obj)
        => obj?.GetType().Assembly.GetName().Name ?? "Unknown";

    /// <summary>
    /// With AutoGenerateColumns off, only the four declared columns appear. Their FillWeight
    /// values, 18, 40, 12 and 30, add up to 100 and share out the grid's width.
    /// </summary>
    private static TabPage MakeComponentGridTab(List<ComponentReportRow> rows)
    {
        DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoGenerateColumns = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Kind", DataPropertyName = "Kind", FillWeight = 18 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Component / Parameter", DataPropertyName = "Name", FillWeight = 40 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Count", DataPropertyName = "Count", FillWeight = 12 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Assembly", DataPropertyName = "Assembly", FillWeight = 30 });
        grid.DataSource = rows;

        TabPage page = new TabPage("Components");
        page.Controls.Add(grid);
        return page;
    }

    /// <summary>
    /// A generic three-column grid whose tab title and headers come from the caller; the FillWeight
    /// values 45, 15 and 40 share out the width.
    /// </summary>
    private static TabPage MakeGridTab(string title, string nameHeader, string countHeader, string detailHeader, List<ReportRow> rows)
    {
        DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoGenerateColumns = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };

        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = nameHeader, DataPropertyName = "Name", FillWeight = 45 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = countHeader, DataPropertyName = "Count", FillWeight = 15 });
        grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = detailHeader, DataPropertyName = "Detail", FillWeight = 40 });
        grid.DataSource = rows;

        TabPage page = new TabPage(title);
        page.Controls.Add(grid);
        return page;
    }
}
