// Stand-in host example: does the Grasshopper host's part only. It makes the editor window, loads
// Periscope.exe (next to this program, or the path given as the first argument), runs the
// plug-in's GH_AssemblyPriority.PriorityLoad() and runs the window.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        GH_DocumentEditor editor = new GH_DocumentEditor();
        Instances.DocumentEditor = editor;

        Assembly plugin = Assembly.LoadFrom(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Periscope.exe"));
        Type[] types;
        try { types = plugin.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
        foreach (Type type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
            ((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad();

        Application.Run(editor);
    }
}
