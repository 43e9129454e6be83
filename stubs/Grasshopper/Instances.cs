// Stand-in for the Grasshopper host's global state: the editor window, the active document, the
// canvas-created event, the component server and the folders.
using System;
using System.IO;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        /// <summary>Raised when the editor's canvas gets its window handle.</summary>
        public static event CanvasCreatedEventHandler CanvasCreated;

        public static GH_DocumentEditor DocumentEditor { get; set; }
        public static GH_Document ActiveDocument { get; set; }
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        internal static void RaiseCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
    }

    public static class Folders
    {
        public static string AutoSaveFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "AutoSave");
    }

    /// <summary>Makes new objects of the kinds the stand-in knows, by their ComponentGuid.</summary>
    public sealed class GH_ComponentServer
    {
        public IGH_DocumentObject EmitObject(Guid componentGuid) =>
            DefinitionXml.Kinds.Select(DefinitionXml.Create).FirstOrDefault(x => x.ComponentGuid == componentGuid);
    }
}
