/*
 * Builds one snapshot per document object for each definition, keyed by InstanceGuid, and then
 * compares the two key sets. Ids only in A become Removed rows, ids only in B become Added rows,
 * and ids in both become Changed rows when GetDifferences reports at least one differing field.
 * The constructor runs this comparison once, counts each kind for the header and binds the sorted
 * list to a grid, so the window shows the documents as they were when it opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Periscope
{
    /// <summary>
    /// Comparison of two definitions at the document-object level: presence
    /// (Added/Removed, by InstanceGuid), and for everything present in both a diff of
    /// type, name, nickname, disabled, canvas position and connections. Read-only.
    /// </summary>
    internal sealed class CompareWindow : Form
    {
        /// <summary>
        /// A flattened view of one object. Connections are pre-joined into a single string, so
        /// GetDifferences can compare every field with plain equality.
        /// </summary>
        private sealed class ObjectSnapshot
        {
            public string Name, Nick, Type, Sources;
            public float X, Y;
            public bool Disabled;
        }

        /// <summary>
        /// These are properties rather than fields because the grid columns bind to them by
        /// DataPropertyName.
        /// </summary>
        private sealed class CompareRow
        {
            public string Change { get; set; }   // Added | Removed | Changed
            public string Name { get; set; }
            public string Id { get; set; }
            public string Details { get; set; }
        }

        public CompareWindow(GH_Document a, string pathA, GH_Document b, string pathB)
        {
            Text = "Periscope - Compare Two Definitions";
            Icon = PeriscopeIcons.FormIcon;
            Width = 1050; Height = 700; MinimumSize = new Size(750, 500);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var rows = Compare(a, b);
            int added = rows.Count(x => x.Change == "Added");
            int removed = rows.Count(x => x.Change == "Removed");
            int changed = rows.Count(x => x.Change == "Changed");

            Controls.Add(new Label
            {
                Dock = DockStyle.Top, Height = 62, Padding = new Padding(10, 8, 10, 4),
                Text = $"A: {pathA}\r\nB: {pathB}\r\nAdded: {added}   Removed: {removed}   Changed: {changed}"
            });

            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            // The FillWeights add up to 100, so with Fill sizing each column takes roughly that
            // percentage of the width; for example, Details gets about 36 percent.
            grid.Columns.Add(new DataGridViewTextBoxColumn
                { HeaderText = "Change", DataPropertyName = "Change", FillWeight = 12 });
            grid.Columns.Add(new DataGridViewTextBoxColumn
                { HeaderText = "Object", DataPropertyName = "Name", FillWeight = 24 });
            grid.Columns.Add(new DataGridViewTextBoxColumn
                { HeaderText = "Instance GUID", DataPropertyName = "Id", FillWeight = 28 });
            grid.Columns.Add(new DataGridViewTextBoxColumn
                { HeaderText = "Details", DataPropertyName = "Details", FillWeight = 36 });
            grid.DataSource = rows;

            Controls.Add(grid);
            // Docking lays out controls from the back of the z-order forward. Bringing the Fill
            // grid to the front makes it take only the space left below the Top label instead of
            // lying underneath it.
            grid.BringToFront();
        }

        private static List<CompareRow> Compare(GH_Document a, GH_Document b)
        {
            var snapA = Snapshot(a);
            var snapB = Snapshot(b);
            var rows = new List<CompareRow>();

            // Removed and Added rows show the full type name as their details, since there is no
            // second snapshot to compare against.
            foreach (Guid id in snapA.Keys.Except(snapB.Keys))
                rows.Add(new CompareRow { Change = "Removed", Name = snapA[id].Name, Id = id.ToString(), Details = snapA[id].Type });
            foreach (Guid id in snapB.Keys.Except(snapA.Keys))
                rows.Add(new CompareRow { Change = "Added", Name = snapB[id].Name, Id = id.ToString(), Details = snapB[id].Type });
            // Objects present in both get a row only when some field differs. The row uses B's
            // name, so a renamed object is listed under its new name.
            foreach (Guid id in snapA.Keys.Intersect(snapB.Keys))
            {
                string diff = GetDifferences(snapA[id], snapB[id]);
                if (!string.IsNullOrEmpty(diff))
                    rows.Add(new CompareRow { Change = "Changed", Name = snapB[id].Name, Id = id.ToString(), Details = diff });
            }
            // The Change strings sort as Added, Changed, Removed, and rows within each group sort
            // by name.
            return rows.OrderBy(x => x.Change).ThenBy(x => x.Name).ToList();
        }

        private static Dictionary<Guid, ObjectSnapshot> Snapshot(GH_Document doc)
        {
            var snapshots = new Dictionary<Guid, ObjectSnapshot>();
            foreach (var obj in doc.Objects.Where(x => x != null))
            {
                // Source ids are sorted before being joined with "|", so the same set of wires
                // compares equal whatever order they were connected in.
                var sources = new List<string>();
                // Wires are recorded at their target: a component lists the sources of its inputs,
                // and a standalone parameter lists its own sources. Outputs are never read, so
                // each wire is counted once.
                if (obj is IGH_Component c)
                {
                    foreach (var p in c.Params.Input)
                        if (p?.Sources != null)
                            sources.AddRange(p.Sources.Where(x => x != null)
                                .Select(x => x.InstanceGuid.ToString()));
                }
                else if (obj is IGH_Param target && target.Sources != null)
                {
                    sources.AddRange(target.Sources.Where(x => x != null)
                        .Select(x => x.InstanceGuid.ToString()));
                }
                var pivot = obj.Attributes?.Pivot ?? PointF.Empty;
                // A repeated InstanceGuid overwrites the earlier entry. Name falls back to the
                // runtime type name, and objects without attributes sit at (0, 0). Disabled comes
                // from Locked and is false for objects that are not IGH_ActiveObject.
                snapshots[obj.InstanceGuid] = new ObjectSnapshot
                {
                    Name = obj.Name ?? obj.GetType().Name,
                    Nick = obj.NickName ?? "",
                    Type = obj.GetType().FullName ?? obj.GetType().Name,
                    X = pivot.X, Y = pivot.Y,
                    Disabled = obj is IGH_ActiveObject ao && ao.Locked,
                    Sources = string.Join("|", sources.OrderBy(x => x)),
                };
            }
            return snapshots;
        }

        private static string GetDifferences(ObjectSnapshot a, ObjectSnapshot b)
        {
            var changed = new List<string>();
            if (a.Type != b.Type) changed.Add("type");
            if (a.Name != b.Name) changed.Add("name");
            if (a.Nick != b.Nick) changed.Add("nickname");
            // Each axis allows a 0.1 tolerance: X of 10.0 against 10.05 is unchanged, but against
            // 10.2 it reports position.
            if (Math.Abs(a.X - b.X) > 0.1f || Math.Abs(a.Y - b.Y) > 0.1f) changed.Add("position");
            if (a.Disabled != b.Disabled) changed.Add("disabled");
            if (a.Sources != b.Sources) changed.Add("connections");
            // The result is, for example, "name, connections". An empty string means no
            // difference, and Compare then drops the object.
            return string.Join(", ", changed);
        }
    }
}
