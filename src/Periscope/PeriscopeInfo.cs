/*
 * Registers the plugin with Grasshopper and, once the editor exists, adds a Periscope submenu
 * under its File menu whose items start the PeriscopeApp commands. It also holds helpers the
 * windows share: a bitmap and form icon loaded once from an embedded resource and cached, a
 * three-way prompt before opening a definition, and a guard that deletes an autosave file created
 * by loading a definition for preview while leaving one that existed before.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Periscope
{
    public sealed class PeriscopeInfo : GH_AssemblyInfo
    {
        public override string Name { get { return "Periscope"; } }
        public override string Description { get { return "Preview another Grasshopper definition and copy selected objects to the clipboard."; } }
        /// <summary>
        /// Returns the same fixed Guid on every call.
        /// </summary>
        public override Guid Id { get { return new Guid("51D8CE52-EC1D-4DC1-8F36-253501039E4D"); } }
        public override string AuthorName { get { return "Alex Sample"; } }
        public override string AuthorContact { get { return ""; } }
        public override Bitmap Icon { get { return PeriscopeIcons.IconBitmap; } }
    }

    internal static class PeriscopeIcons
    {
        private static Bitmap _icon;
        private static Icon _formIcon;

        [DllImport("user32.dll", EntryPoint = "DestroyIcon", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr handle);

        public static Bitmap IconBitmap
        {
            get
            {
                // If the resource is missing, null is returned and nothing is cached, so each
                // later call tries the load again.
                if (_icon != null) return _icon;
                Assembly asm = typeof(PeriscopeInfo).Assembly;
                using (Stream s = asm.GetManifestResourceStream("periscope.Resources.periscope.png"))
                {
                    if (s == null) return null;
                    using (Bitmap original = new Bitmap(s))
                    {
                        // A Bitmap built from a stream needs that stream for its lifetime, so the
                        // pixels are copied into a new Bitmap before the stream is disposed.
                        _icon = new Bitmap(original);
                    }
                }
                return _icon;
            }
        }

        public static Icon FormIcon
        {
            get
            {
                if (_formIcon != null) return _formIcon;
                Bitmap bmp = IconBitmap;
                if (bmp == null) return null;

                // The resource image is scaled to 32×32 before being turned into a native icon
                // handle.
                using (Bitmap resized = new Bitmap(bmp, 32, 32))
                {
                    IntPtr handle = resized.GetHicon();
                    try
                    {
                        using (Icon nativeIcon = Icon.FromHandle(handle))
                        {
                            // Icon.FromHandle does not take ownership of the handle, so a clone is
                            // cached, leaving the handle free to be destroyed below.
                            _formIcon = (Icon)nativeIcon.Clone();
                        }
                    }
                    finally
                    {
                        // Mono has no user32 DestroyIcon; there the handle stays with the cached icon.
                        try
                        {
                            DestroyIcon(handle);
                        }
                        catch
                        {
                        }
                    }
                }

                return _formIcon;
            }
        }
    }

    internal static class PeriscopeOpenPrompt
    {
        /// <summary>
        /// Yes returns true with lockSolver true, No returns true with lockSolver false, and Cancel
        /// returns false with lockSolver false.
        /// </summary>
        public static bool Confirm(Form owner, out bool lockSolver)
        {
            DialogResult r = MessageBox.Show(
                owner,
                "Open this definition with the solver locked?\n\nYes: Lock Solver and open\nNo: Open without changing the current solver state\nCancel: Stay in Periscope\n\nYou can toggle Solver Lock later by right-clicking the Grasshopper canvas and choosing Lock Solver.",
                "Open Document",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);

            lockSolver = r == DialogResult.Yes;
            return r != DialogResult.Cancel;
        }
    }

    /// <summary>
    /// Records the autosave path for a source file, and whether that file already exists, at
    /// construction. It can delete the file later only if it is new.
    /// </summary>
    internal sealed class PeriscopeAutoSaveGuard
    {
        private readonly string _autoSavePath;
        private readonly bool _existedBefore;
        private bool _cleaned;

        public PeriscopeAutoSaveGuard(string sourcePath)
        {
            // Any failure leaves _autoSavePath null, and that makes CleanupNewAutoSave do nothing.
            try
            {
                string name = GH_Document.AutoSaveFileName(sourcePath);
                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(Folders.AutoSaveFolder))
                {
                    _autoSavePath = Path.Combine(Folders.AutoSaveFolder, name);
                    _existedBefore = File.Exists(_autoSavePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only on its first call; later calls return at once. It deletes the file only if it
        /// was absent when the guard was built, and ignores delete errors.
        /// </summary>
        public void CleanupNewAutoSave()
        {
            if (_cleaned) return;
            _cleaned = true;
            if (_existedBefore || string.IsNullOrWhiteSpace(_autoSavePath)) return;
            try
            {
                if (File.Exists(_autoSavePath)) File.Delete(_autoSavePath);
            }
            catch
            {
            }
        }
    }

    public sealed class PeriscopePriority : GH_AssemblyPriority
    {
        private const string PeriscopeMenuName = "Periscope.Menu";
        private const string PreviewSimpleMenuName = "Periscope.PreviewSimple";
        private const string PreviewOriginalMenuName = "Periscope.PreviewOriginal";
        private const string SafeOpenMenuName = "Periscope.SafeOpen";
        private const string FindDefinitionsMenuName = "Periscope.FindDefinitions";
        private const string ReportMenuName = "Periscope.Report";
        private const string CompareMenuName = "Periscope.Compare";

        public override GH_LoadingInstruction PriorityLoad()
        {
            // The menu is added at once if the editor exists; otherwise adding waits for the first
            // canvas.
            if (Instances.DocumentEditor != null)
                AddMenuItem();
            else
                Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first keeps later canvases from running the menu setup again.
            Instances.CanvasCreated -= OnCanvasCreated;
            AddMenuItem();
        }

        /// <summary>
        /// Finds the File menu by its normalized text, or falls back to the first top-level item.
        /// The Periscope submenu and each entry are looked up by Name and added only when missing,
        /// so repeated calls create no duplicates. The separators before the search and report
        /// entries are added only along with those entries.
        /// </summary>
        private static void AddMenuItem()
        {
            GH_DocumentEditor editor = Instances.DocumentEditor;
            MenuStrip mainMenu = editor?.MainMenuStrip;
            if (mainMenu == null) return;

            ToolStripMenuItem file = mainMenu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(x => NormalizeMenuText(x.Text) == "file");
            if (file == null && mainMenu.Items.Count > 0) file = mainMenu.Items[0] as ToolStripMenuItem;
            if (file == null) return;

            ToolStripMenuItem root = file.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(x => x.Name == PeriscopeMenuName);
            if (root == null)
            {
                root = new ToolStripMenuItem("Periscope") { Name = PeriscopeMenuName, Image = PeriscopeIcons.IconBitmap };
                // The submenu goes just before "Exit", or at the end if no such item exists. A
                // separator is inserted first unless one already precedes that slot. For example,
                // with Exit at index 9 and a separator at 8, the submenu is inserted at 9 with no
                // new separator.
                int insertAt = file.DropDownItems.Count;
                for (int i = 0; i < file.DropDownItems.Count; i++)
                {
                    if (NormalizeMenuText(file.DropDownItems[i].Text) != "exit") continue;
                    insertAt = i;
                    break;
                }
                if (insertAt > 0 && !(file.DropDownItems[insertAt - 1] is ToolStripSeparator))
                    file.DropDownItems.Insert(insertAt++, new ToolStripSeparator());
                file.DropDownItems.Insert(insertAt, root);
            }

            if (!root.DropDownItems.ContainsKey(PreviewSimpleMenuName))
            {
                ToolStripMenuItem item = new ToolStripMenuItem("Preview && Import (Speed)") { Name = PreviewSimpleMenuName };
                item.Click += (s, e) => PeriscopeApp.Run(false);
                root.DropDownItems.Add(item);
            }

            if (!root.DropDownItems.ContainsKey(PreviewOriginalMenuName))
            {
                ToolStripMenuItem item = new ToolStripMenuItem("Preview && Import (Original)") { Name = PreviewOriginalMenuName };
                item.Click += (s, e) => PeriscopeApp.Run(true);
                root.DropDownItems.Add(item);
            }

            if (!root.DropDownItems.ContainsKey(SafeOpenMenuName))
            {
                ToolStripMenuItem item = new ToolStripMenuItem("Open with Heavy Components Disabled...") { Name = SafeOpenMenuName };
                item.Click += (s, e) => PeriscopeApp.RunSafeOpen();
                root.DropDownItems.Add(item);
            }

            if (!root.DropDownItems.ContainsKey(FindDefinitionsMenuName))
            {
                root.DropDownItems.Add(new ToolStripSeparator());
                ToolStripMenuItem item = new ToolStripMenuItem("Search Components in Definitions...") { Name = FindDefinitionsMenuName };
                item.Click += (s, e) => PeriscopeApp.RunFindDefinitions();
                root.DropDownItems.Add(item);
            }

            if (!root.DropDownItems.ContainsKey(ReportMenuName))
            {
                root.DropDownItems.Add(new ToolStripSeparator());
                ToolStripMenuItem item = new ToolStripMenuItem("Report...") { Name = ReportMenuName };
                item.Click += (s, e) => PeriscopeApp.RunReport();
                root.DropDownItems.Add(item);
            }

            if (!root.DropDownItems.ContainsKey(CompareMenuName))
            {
                ToolStripMenuItem item = new ToolStripMenuItem("Compare Two Definitions...") { Name = CompareMenuName };
                item.Click += (s, e) => PeriscopeApp.RunCompare();
                root.DropDownItems.Add(item);
            }
        }

        private static string NormalizeMenuText(string text)
        {
            // Drops mnemonic ampersands, trims and lower-cases the text, so "E&xit " becomes
            // "exit".
            return (text ?? "").Replace("&", "").Trim().ToLowerInvariant();
        }
    }
}
