/*
 * Runs the Periscope commands. Each Run method asks for a definition file and loads it into a
 * detached GH_Document with solving and events switched off. It then shows a modal window over the
 * Grasshopper editor and acts on the flags that window exposes once it closes: copying chosen
 * objects to the system clipboard, reopening the file in the editor, or reopening it with chosen
 * objects locked. Run and RunSafeOpen loop so that "open another file" restarts the file pick, and
 * their finally blocks dispose the loaded document and remove any autosave file that loading
 * created. ClusterTreeWindow walks nested clusters into a tree that can be previewed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Periscope
{
    internal static class PeriscopeApp
    {
        /// <summary>
        /// originalCanvas chooses OriginalPreviewWindow over PreviewWindow, but a large file can
        /// still be switched to the Speed window by the user.
        /// </summary>
        public static void Run(bool originalCanvas)
        {
            // The loop is only repeated through the openAnother branch; every other branch
            // returns.
            while (true)
            {
                GH_Document source = null;
                PeriscopeAutoSaveGuard autoSaveGuard = null;
                try
                {
                    GH_DocumentIO io = new GH_DocumentIO();
                    string path = io.OpenDocumentDialog(null, "Select Grasshopper Definition");
                    if (string.IsNullOrWhiteSpace(path)) return;
                    // The guard is created before io.Open so it records whether an autosave file
                    // already existed before loading could create one.
                    autoSaveGuard = new PeriscopeAutoSaveGuard(path);
                    if (!io.Open(path)) return;

                    source = io.Document;
                    if (source == null) return;
                    // The preview copy is kept from solving and raising events, and IsModified is
                    // cleared so it reads as unchanged.
                    source.Enabled = false;
                    source.RaiseEvents = false;
                    source.DeselectAll();
                    source.IsModified = false;

                    bool useOriginal = originalCanvas;
                    if (useOriginal)
                    {
                        long byteSize = new FileInfo(path).Length;
                        int objectCount = source.ObjectCount;
                        // Either limit alone triggers the prompt: 10485760 bytes is 10 × 1024 ×
                        // 1024. For example, a 12582912-byte file with 40 objects is shown as
                        // "12.0 MB, 40 objects".
                        if (byteSize >= 10485760L || objectCount >= 250)
                        {
                            double sizeMb = byteSize / 1024.0 / 1024.0;
                            DialogResult switchToSpeed = MessageBox.Show(
                                string.Format("This definition is large ({0:0.0} MB, {1} objects), so Original preview may take some time to open.\n\nContinue with Original?\n\nYes: Original   No: Speed", sizeMb, objectCount),
                                "Periscope",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning);
                            // Only No switches to the Speed window; Yes keeps Original.
                            if (switchToSpeed == DialogResult.No) useOriginal = false;
                        }
                    }

                    bool copyOnClose, copyAsDisabled, openOriginal, openAnother, lockSolver;
                    List<Guid> selected;
                    // Both windows expose the same flags, and they are read inside the using block
                    // before the window is disposed.
                    if (useOriginal)
                    {
                        using (OriginalPreviewWindow win = new OriginalPreviewWindow(source, Path.GetFileName(path)))
                        {
                            win.ShowDialog(Instances.DocumentEditor);
                            copyOnClose = win.CopyRequested;
                            copyAsDisabled = win.CopyAsDisabledRequested;
                            openOriginal = win.OpenOriginalRequested;
                            openAnother = win.OpenAnotherFileRequested;
                            lockSolver = win.LockSolverOnOpen;
                            selected = win.SelectedIds.ToList();
                        }
                    }
                    else
                    {
                        using (PreviewWindow win = new PreviewWindow(source, Path.GetFileName(path), null))
                        {
                            win.ShowDialog(Instances.DocumentEditor);
                            copyOnClose = win.CopyRequested;
                            copyAsDisabled = win.CopyAsDisabledRequested;
                            openOriginal = win.OpenOriginalRequested;
                            openAnother = win.OpenAnotherFileRequested;
                            lockSolver = win.LockSolverOnOpen;
                            selected = win.SelectedIds.ToList();
                        }
                    }

                    if (openAnother)
                    {
                        // continue still runs the finally block, so this document is disposed and
                        // its autosave cleaned before the next file dialog opens.
                        continue;
                    }
                    if (openOriginal)
                    {
                        // Nulling source stops the finally block from disposing it again. The
                        // guard marks itself cleaned, so its second call in finally returns at
                        // once.
                        source.Dispose();
                        source = null;
                        autoSaveGuard?.CleanupNewAutoSave();
                        // This turns off solutions globally before the editor opens the file and
                        // is not restored here, so the solver stays locked after Periscope
                        // returns.
                        if (lockSolver) Grasshopper.Kernel.GH_Document.EnableSolutions = false;
                        Instances.DocumentEditor?.ScriptAccess_OpenDocument(path);
                        return;
                    }

                    // Nothing is copied unless a copy flag is set and at least one object is
                    // selected.
                    if (!(copyOnClose || copyAsDisabled) || selected.Count == 0) return;

                    // When both copy flags are set, the disabled copy takes precedence.
                    if (copyAsDisabled) CopyObjectsToClipboardAsDisabled(source, selected);
                    else CopyObjectsToClipboard(source, selected);
                    return;
                }
                catch (Exception ex)
                {
                    // Any exception ends the command after the message; it does not loop back to
                    // the file dialog.
                    MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    source?.Dispose();
                    autoSaveGuard?.CleanupNewAutoSave();
                }
            }
        }

        /// <summary>
        /// Loads and shows the file like Run, but through SafeOpenWindow. If the user asks to open,
        /// the file is reopened in the editor with the ids the window collected locked.
        /// </summary>
        public static void RunSafeOpen()
        {
            while (true)
            {
                GH_Document source = null;
                PeriscopeAutoSaveGuard autoSaveGuard = null;
                try
                {
                    GH_DocumentIO io = new GH_DocumentIO();
                    string path = io.OpenDocumentDialog(null, "Select Grasshopper Definition");
                    if (string.IsNullOrWhiteSpace(path)) return;
                    autoSaveGuard = new PeriscopeAutoSaveGuard(path);
                    if (!io.Open(path)) return;

                    source = io.Document;
                    if (source == null) return;
                    source.Enabled = false;
                    source.RaiseEvents = false;
                    source.DeselectAll();
                    source.IsModified = false;

                    bool openRequested, openAnother;
                    List<Guid> disableIds;
                    using (SafeOpenWindow win = new SafeOpenWindow(source, Path.GetFileName(path)))
                    {
                        win.ShowDialog(Instances.DocumentEditor);
                        openRequested = win.OpenRequested;
                        openAnother = win.OpenAnotherFileRequested;
                        disableIds = win.DisableOnOpenIds.ToList();
                    }

                    if (openAnother)
                    {
                        continue;
                    }
                    // Closing the window without choosing open or another file ends the command.
                    if (!openRequested) return;

                    source.Dispose();
                    source = null;
                    autoSaveGuard?.CleanupNewAutoSave();
                    OpenWithComponentsDisabled(path, disableIds);
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    source?.Dispose();
                    autoSaveGuard?.CleanupNewAutoSave();
                }
            }
        }

        /// <summary>
        /// Turns solutions off globally while the editor opens the file, so nothing solves before
        /// the locks are applied. It then sets Locked on each active object whose InstanceGuid is
        /// in ids; ids with no matching object, and objects that are not IGH_ActiveObject, are
        /// skipped. The previous solver state is restored afterwards.
        /// </summary>
        private static void OpenWithComponentsDisabled(string filePath, IEnumerable<Guid> disableIds)
        {
            HashSet<Guid> ids = new HashSet<Guid>(disableIds ?? Enumerable.Empty<Guid>());
            bool previousSolutionsEnabled = GH_Document.EnableSolutions;
            GH_Document openedDocument = null;

            try
            {
                GH_Document.EnableSolutions = false;
                Instances.DocumentEditor?.ScriptAccess_OpenDocument(filePath);
                openedDocument = Instances.ActiveDocument;
                // The freshly opened file is expected to be the editor's active document.
                if (openedDocument == null) throw new InvalidOperationException("The Grasshopper definition was opened, but Periscope could not access the active document.");

                foreach (IGH_DocumentObject obj in openedDocument.Objects)
                {
                    IGH_ActiveObject activeObject;
                    if (obj == null || !ids.Contains(obj.InstanceGuid) || (activeObject = obj as IGH_ActiveObject) == null) continue;
                    activeObject.Locked = true;
                }
            }
            finally
            {
                // Restored even if opening or locking throws, so a failure does not leave the
                // solver switched off.
                GH_Document.EnableSolutions = previousSolutionsEnabled;
            }

            // A solution is started only if the solver was enabled beforehand; if it was already
            // locked, the document stays unsolved, and any error from solving is swallowed.
            if (previousSolutionsEnabled && openedDocument != null)
            {
                try
                {
                    openedDocument.NewSolution(false);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This wrapper only shows the dialog and reports its exceptions.
        /// </summary>
        public static void RunFindDefinitions()
        {
            try
            {
                using (FindDefinitionsWindow win = new FindDefinitionsWindow())
                {
                    win.ShowDialog(Instances.DocumentEditor);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads the file through OpenDocument and disposes that detached document once the report
        /// window closes or fails.
        /// </summary>
        public static void RunReport()
        {
            GH_Document doc = null;
            try
            {
                string path;
                if (!OpenDocument("Select Grasshopper Definition", out path, out doc)) return;

                using (ReportWindow win = new ReportWindow(doc, path))
                {
                    win.ShowDialog(Instances.DocumentEditor);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                doc?.Dispose();
            }
        }

        /// <summary>
        /// If the second pick is cancelled, the method returns, and the finally block still
        /// disposes the first document.
        /// </summary>
        public static void RunCompare()
        {
            GH_Document left = null;
            GH_Document right = null;
            try
            {
                string leftPath;
                if (!OpenDocument("Select First Grasshopper Definition", out leftPath, out left)) return;
                string rightPath;
                if (!OpenDocument("Select Second Grasshopper Definition", out rightPath, out right)) return;

                using (CompareWindow win = new CompareWindow(left, leftPath, right, rightPath))
                {
                    win.ShowDialog(Instances.DocumentEditor);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                left?.Dispose();
                right?.Dispose();
            }
        }

        /// <summary>
        /// A null ids is treated as empty and duplicates are removed. A GH_DocumentIO bound to the
        /// document copies the listed objects to the system clipboard, and a failed copy is
        /// reported in a message box.
        /// </summary>
        internal static void CopyObjectsToClipboard(GH_Document document, IEnumerable<Guid> ids)
        {
            List<Guid> idList = (ids ?? Enumerable.Empty<Guid>()).Distinct().ToList();
            if (document == null || idList.Count == 0) return;
            GH_DocumentIO clipboard = new GH_DocumentIO(document);
            if (!clipboard.Copy(GH_ClipboardType.System, idList))
                MessageBox.Show("Could not copy the selected objects to the clipboard.", "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Temporarily sets Locked on each selected active object so the clipboard copy carries the
        /// locked state. previousLocked records each object's prior value, and the finally block
        /// writes those values back one by one, so a failure on one object does not stop the rest
        /// from being restored.
        /// </summary>
        internal static void CopyObjectsToClipboardAsDisabled(GH_Document document, IEnumerable<Guid> ids)
        {
            List<Guid> idList = (ids ?? Enumerable.Empty<Guid>()).Distinct().ToList();
            if (document == null || idList.Count == 0) return;

            Dictionary<IGH_ActiveObject, bool> previousLocked = new Dictionary<IGH_ActiveObject, bool>();
            try
            {
                HashSet<Guid> selected = new HashSet<Guid>(idList);
                foreach (IGH_DocumentObject obj in document.Objects)
                {
                    IGH_ActiveObject activeObject;
                    if (obj == null || !selected.Contains(obj.InstanceGuid) || (activeObject = obj as IGH_ActiveObject) == null) continue;
                    previousLocked[activeObject] = activeObject.Locked;
                    activeObject.Locked = true;
                }

                CopyObjectsToClipboard(document, idList);
            }
            finally
            {
                foreach (KeyValuePair<IGH_ActiveObject, bool> entry in previousLocked)
                {
                    try
                    {
                        entry.Key.Locked = entry.Value;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Shared loader for the report and compare commands. Unlike Run, it has no autosave guard
        /// and does not clear IsModified. It returns false on a cancelled dialog, a failed open or
        /// a null document, and doc stays null in those cases.
        /// </summary>
        private static bool OpenDocument(string title, out string path, out GH_Document doc)
        {
            path = null;
            doc = null;
            GH_DocumentIO io = new GH_DocumentIO();
            path = io.OpenDocumentDialog(null, title);
            if (string.IsNullOrWhiteSpace(path) || !io.Open(path)) return false;
            doc = io.Document;
            if (doc == null) return false;
            doc.Enabled = false;
            doc.RaiseEvents = false;
            doc.DeselectAll();
            return true;
        }
    }

    /// <summary>
    /// Lists every cluster of a document, nested ones included, as a tree; double-clicking a
    /// cluster node opens a preview of its contents.
    /// </summary>
    internal sealed class ClusterTreeWindow : Form
    {
        public ClusterTreeWindow(GH_Document document, string displayName)
        {
            string rootName = string.IsNullOrWhiteSpace(displayName) ? "Definition" : displayName;
            Text = "Periscope - Cluster Tree - " + rootName;
            Icon = PeriscopeIcons.FormIcon;
            Width = 700;
            Height = 650;
            MinimumSize = new System.Drawing.Size(500, 400);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            KeyPreview = true;

            Label header = new Label { Dock = DockStyle.Top, Height = 36, Padding = new System.Windows.Forms.Padding(9, 10, 0, 0) };
            TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowLines = true, ShowPlusMinus = true, ShowRootLines = true };

            TreeNode root = new TreeNode(rootName);
            tree.Nodes.Add(root);
            int unavailableCount = 0;
            // documentPath holds the document ids on the branch from the root to the current node,
            // starting with the root's own id, so a cluster that leads back to an ancestor is
            // caught.
            HashSet<Guid> documentPath = new HashSet<Guid> { document.DocumentID };
            // The returned count includes clusters at every nested level, not only the top level.
            int clusterCount = AddClusters(root, document, 0, documentPath, ref unavailableCount);
            if (clusterCount == 0) root.Nodes.Add(new TreeNode("(No clusters)"));
            root.Expand();

            header.Text = unavailableCount == 0
                ? string.Format("Clusters: {0} (including nested)   Double-click a cluster to preview.", clusterCount)
                : string.Format("Clusters: {0} (including nested)   Unavailable contents: {1}   Double-click a cluster to preview.", clusterCount, unavailableCount);

            tree.NodeMouseDoubleClick += (s, e) => PreviewCluster(e.Node);
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) { Close(); e.Handled = true; } };
            Controls.Add(tree);
            Controls.Add(header);
            // Bringing the Fill-docked tree to the front makes the Top-docked header lay out
            // first, so the tree fills only the space below it.
            tree.BringToFront();
        }

        /// <summary>
        /// Depth stops the walk: a call with depth above 32 returns 0, so levels 0 to 32 are
        /// listed. Every cluster is given a node and counted whether or not its contents can be
        /// read. A null or throwing Document call marks the node unavailable and adds one to
        /// unavailable.
        /// </summary>
        private int AddClusters(TreeNode parent, GH_Document document, int depth, HashSet<Guid> documentPath, ref int unavailable)
        {
            if (document == null || depth > 32) return 0;
            int count = 0;
            foreach (GH_Cluster cluster in document.Objects.OfType<GH_Cluster>())
            {
                TreeNode node = new TreeNode(GetClusterName(cluster));
                parent.Nodes.Add(node);
                count++;
                try
                {
                    GH_Document child = cluster.Document("");
                    if (child == null)
                    {
                        node.Nodes.Add("(Contents unavailable)");
                        unavailable++;
                        continue;
                    }
                    // Tag is set before the recursion check, so a node marked as a recursive
                    // reference can still be previewed.
                    node.Tag = new ClusterNodeInfo { Name = GetClusterName(cluster), Document = child };
                    Guid childDocumentId = child.DocumentID;
                    if (documentPath.Contains(childDocumentId))
                    {
                        node.Nodes.Add("(Recursive reference)");
                        continue;
                    }
                    documentPath.Add(childDocumentId);
                    count += AddClusters(node, child, depth + 1, documentPath, ref unavailable);
                    // Removing the id after recursion keeps only ancestors in the set, so the same
                    // cluster document under two sibling branches is expanded in both rather than
                    // flagged.
                    documentPath.Remove(childDocumentId);
                }
                catch
                {
                    node.Nodes.Add("(Contents unavailable)");
                    unavailable++;
                }
            }
            return count;
        }

        private void PreviewCluster(TreeNode node)
        {
            // The root and placeholder nodes have no Tag, so double-clicking them does nothing.
            ClusterNodeInfo info = node?.Tag as ClusterNodeInfo;
            if (info == null || info.Document == null) return;
            try
            {
                using (ClusterPreviewWindow win = new ClusterPreviewWindow(info.Document, info.Name))
                {
                    win.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Periscope", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private sealed class ClusterNodeInfo
        {
            public string Name;
            public GH_Document Document;
        }

        /// <summary>
        /// Prefers the trimmed NickName unless it is empty or the default "Cluster" in any letter
        /// case, then the trimmed Name, then the literal "Cluster". For example, NickName "cluster"
        /// with Name "Facade" gives "Facade".
        /// </summary>
        private static string GetClusterName(GH_Cluster cluster)
        {
            if (cluster == null) return "Cluster";
            string nickName = cluster.NickName?.Trim();
            string name = cluster.Name?.Trim();
            if (!string.IsNullOrWhiteSpace(nickName) && !string.Equals(nickName, "Cluster", StringComparison.OrdinalIgnoreCase)) return nickName;
            if (!string.IsNullOrWhiteSpace(name)) return name;
            return "Cluster";
        }
    }
}
