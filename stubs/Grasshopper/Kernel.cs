// Stand-in for the Grasshopper host's kernel: documents, objects, params, wires and components,
// each read from and written to the stand-in's own plain XML definition form (see DocumentIO.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GH_IO;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_LoadingInstruction { Proceed }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual Bitmap Icon => null;
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_Attributes
    {
        RectangleF Bounds { get; }
        PointF Pivot { get; }
        bool Selected { get; set; }
    }

    public class GH_Attributes : IGH_Attributes
    {
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
    }

    public interface IGH_InstanceDescription
    {
        Guid InstanceGuid { get; }
        string Name { get; }
        string NickName { get; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        IGH_Attributes Attributes { get; }
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        GH_ParamAccess Access { get; }
    }

    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public sealed class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    /// <summary>Data a param holds after a solution; the stand-in runs no solver, so it stays empty.</summary>
    public sealed class GH_Structure
    {
        private readonly List<object> _data = new List<object>();
        public IEnumerable<object> AllData(bool skipNulls) => _data.Where(x => !skipNulls || x != null);
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject, GH_ISerializable
    {
        protected GH_DocumentObject(string name, float width, float height)
        {
            Name = NickName = name;
            Attributes.Bounds = new RectangleF(0, 0, width, height);
        }

        public Guid InstanceGuid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Every object of one kind gets the same id here, hashed from its kind name, so all plain
        /// components share one. In Grasshopper, each component class declares its own fixed
        /// ComponentGuid.
        /// </summary>
        public Guid ComponentGuid => DefinitionXml.Id("kind:" + Kind);
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public GH_Attributes Attributes { get; protected set; } = new GH_Attributes();
        IGH_Attributes IGH_DocumentObject.Attributes => Attributes;
        internal abstract string Kind { get; }

        internal virtual void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            InstanceGuid = DefinitionXml.Id((string)e.Attribute("id") ?? key);
            Name = (string)e.Attribute("name") ?? Name;
            NickName = (string)e.Attribute("nick") ?? Name;
            Description = (string)e.Attribute("description");
            RectangleF b = Attributes.Bounds;
            Place(new RectangleF((float)DefinitionXml.Num(e, "x", 0), (float)DefinitionXml.Num(e, "y", 0), (float)DefinitionXml.Num(e, "w", b.Width), (float)DefinitionXml.Num(e, "h", b.Height)));
        }

        internal virtual void Place(RectangleF bounds)
        {
            Attributes.Bounds = bounds;
            Attributes.Pivot = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
        }

        public virtual void Write(XElement e)
        {
            RectangleF b = Attributes.Bounds;
            e.SetAttributeValue("kind", Kind);
            e.SetAttributeValue("id", InstanceGuid);
            e.SetAttributeValue("name", Name);
            e.SetAttributeValue("nick", NickName);
            e.SetAttributeValue("description", Description);
            e.SetAttributeValue("x", b.X);
            e.SetAttributeValue("y", b.Y);
            e.SetAttributeValue("w", b.Width);
            e.SetAttributeValue("h", b.Height);
        }
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        protected GH_ActiveObject(string name, float width, float height) : base(name, width, height) { }

        public bool Locked { get; set; }

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            Locked = (bool?)e.Attribute("locked") ?? false;
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            if (Locked) e.SetAttributeValue("locked", true);
        }
    }

    /// <summary>A param: floating on the canvas, or an input/output of a component. Wires are its Sources.</summary>
    public class GH_Param : GH_ActiveObject, IGH_Param
    {
        public GH_Param() : this("Param", 60, 24) { }
        protected GH_Param(string name, float width, float height) : base(name, width, height) { }

        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public GH_ParamAccess Access { get; set; }
        public string TypeName { get; set; }
        public GH_Structure VolatileData { get; } = new GH_Structure();
        internal override string Kind => "Param";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            TypeName = (string)e.Attribute("type");
            Access = (GH_ParamAccess)Enum.Parse(typeof(GH_ParamAccess), (string)e.Attribute("access") ?? "item", true);
            string source = (string)e.Attribute("source");
            if (source != null) wires.Add(new KeyValuePair<GH_Param, string>(this, source));
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.SetAttributeValue("type", TypeName);
            if (Access != GH_ParamAccess.item) e.SetAttributeValue("access", Access);
            if (Sources.Count > 0) e.SetAttributeValue("source", string.Join(" ", Sources.Select(x => x.InstanceGuid)));
        }
    }

    /// <summary>A component: a box with input params on its left edge and output params on its right edge.</summary>
    public class GH_Component : GH_ActiveObject, IGH_Component
    {
        public GH_Component() : this(null) { }
        protected GH_Component(string name) : base(name, 120, 40) { }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        internal override string Kind => "Component";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            int n = 0;
            foreach (XElement p in e.Elements().Where(x => x.Name == "Input" || x.Name == "Output"))
            {
                GH_Param param = new GH_Param();
                param.Read(p, key + "/" + n++, wires);
                (p.Name == "Input" ? Params.Input : Params.Output).Add(param);
            }
            base.Read(e, key, wires);
        }

        internal override void Place(RectangleF bounds)
        {
            bounds.Height = Math.Max(bounds.Height, 20 * Math.Max(Params.Input.Count, Params.Output.Count));
            base.Place(bounds);
            PlaceParams(Params.Input, bounds, bounds.Left);
            PlaceParams(Params.Output, bounds, bounds.Right);
        }

        private static void PlaceParams(List<IGH_Param> list, RectangleF b, float gripX)
        {
            for (int i = 0; i < list.Count; i++)
            {
                float h = b.Height / list.Count, y = b.Top + i * h;
                GH_Attributes a = ((GH_Param)list[i]).Attributes;
                a.Bounds = new RectangleF(gripX == b.Left ? b.Left : b.Right - 30, y, 30, h);
                a.Pivot = new PointF(gripX, y + h / 2f);
            }
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            foreach (IGH_Param p in Params.Input) e.Add(Element("Input", (GH_Param)p));
            foreach (IGH_Param p in Params.Output) e.Add(Element("Output", (GH_Param)p));
        }

        private static XElement Element(string name, GH_Param p)
        {
            XElement x = new XElement(name);
            p.Write(x);
            foreach (string a in new[] { "kind", "x", "y", "w", "h" }) x.SetAttributeValue(a, null);
            return x;
        }
    }

    /// <summary>A component holding source code; its Name tells the language (e.g. "Python 3 Script", "C# Script", "VB Script").</summary>
    public sealed class GH_CodeComponent : GH_Component
    {
        public GH_CodeComponent() : base("Script") { }

        public string Code { get; set; }
        internal override string Kind => "Code";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            Code = (string)e.Element("Code");
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.Add(new XElement("Code", new XCData(Code ?? "")));
        }
    }

    public class GH_Document : IDisposable
    {
        public static bool EnableSolutions { get; set; } = true;
        public static string AutoSaveFileName(string path) => Path.GetFileNameWithoutExtension(path) + "_autosave" + Path.GetExtension(path);

        public Guid DocumentID { get; set; } = Guid.NewGuid();
        public IList<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();
        public int ObjectCount => Objects.Count;
        public bool Enabled { get; set; } = true;
        public bool RaiseEvents { get; set; } = true;
        public bool IsModified { get; set; }
        /// <summary>Solutions started while solving was allowed; the stand-in computes nothing in them.</summary>
        public int SolutionCount { get; private set; }

        public void NewSolution(bool expireAllObjects)
        {
            if (EnableSolutions && Enabled) SolutionCount++;
        }

        public List<IGH_DocumentObject> SelectedObjects() => Objects.Where(x => x.Attributes.Selected).ToList();
        public void SelectAll() { foreach (IGH_DocumentObject o in Objects) o.Attributes.Selected = true; }
        public void DeselectAll() { foreach (IGH_DocumentObject o in Objects) o.Attributes.Selected = false; }
        public void Dispose() => Objects.Clear();
    }
}
