// Stand-in for the Grasshopper host's document file and clipboard I/O (GH_DocumentIO, GH_Archive).
// Definitions (.gh and .ghx alike) are the stand-in's own plain XML form:
//   <Definition id="..."> <Object kind="Component|Param|Panel|Slider|Group|Scribble|Markup|Cluster|Code" id="..." .../> ... </Definition>
// Ids are GUIDs or any text (hashed to a stable GUID); an object without id gets one from its position.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Special;

namespace Grasshopper.Kernel
{
    public enum GH_ClipboardType { System }

    public sealed class GH_DocumentIO
    {
        public GH_DocumentIO() { }
        public GH_DocumentIO(GH_Document document) { Document = document; }

        public GH_Document Document { get; private set; }

        public string OpenDocumentDialog(IWin32Window owner, string title)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = "Grasshopper definitions (*.gh;*.ghx)|*.gh;*.ghx|All files (*.*)|*.*" })
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
        }

        /// <summary>Reads a definition file; false when it is missing or not in the stand-in's XML form.</summary>
        public bool Open(string path)
        {
            try
            {
                Document = DefinitionXml.ReadDocument(XElement.Load(path), "definition");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Puts the chosen objects on the system clipboard as a definition in the XML form.</summary>
        public bool Copy(GH_ClipboardType type, IEnumerable<Guid> ids)
        {
            HashSet<Guid> chosen = new HashSet<Guid>(ids);
            try
            {
                Clipboard.SetText(DefinitionXml.WriteDocument(Document, Document.Objects.Where(x => chosen.Contains(x.InstanceGuid))).ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    internal static class DefinitionXml
    {
        internal static readonly string[] Kinds = { "Component", "Param", "Panel", "Slider", "Group", "Scribble", "Markup", "Cluster", "Code" };

        internal static Guid Id(string text)
        {
            Guid id;
            if (Guid.TryParse(text, out id)) return id;
            using (MD5 md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        internal static double Num(XElement e, string name, double fallback)
        {
            string text = (string)e.Attribute(name);
            return text == null ? fallback : double.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static GH_DocumentObject Create(string kind)
        {
            switch (kind)
            {
                case "Component": return new GH_Component();
                case "Param": return new GH_Param();
                case "Panel": return new GH_Panel();
                case "Slider": return new GH_NumberSlider();
                case "Group": return new GH_Group();
                case "Scribble": return new GH_Scribble();
                case "Markup": return new GH_Markup();
                case "Cluster": return new GH_Cluster();
                case "Code": return new GH_CodeComponent();
                default: throw new InvalidDataException("Unknown object kind: " + kind);
            }
        }

        internal static GH_Document ReadDocument(XElement definition, string key)
        {
            GH_Document document = new GH_Document { DocumentID = Id((string)definition.Attribute("id") ?? key) };
            List<KeyValuePair<GH_Param, string>> wires = new List<KeyValuePair<GH_Param, string>>();
            int n = 0;
            foreach (XElement e in definition.Elements("Object"))
            {
                GH_DocumentObject obj = Create((string)e.Attribute("kind") ?? "Component");
                obj.Read(e, key + "/" + n++, wires);
                document.Objects.Add(obj);
            }

            Dictionary<Guid, IGH_Param> pars = new Dictionary<Guid, IGH_Param>();
            foreach (IGH_DocumentObject obj in document.Objects)
            {
                IGH_Component c = obj as IGH_Component;
                foreach (IGH_Param p in c == null ? new[] { obj as IGH_Param } : c.Params.Input.Concat(c.Params.Output))
                    if (p != null) pars[p.InstanceGuid] = p;
            }
            IGH_Param source;
            foreach (KeyValuePair<GH_Param, string> w in wires)
                foreach (string s in w.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (pars.TryGetValue(Id(s), out source)) w.Key.Sources.Add(source);
            foreach (GH_Group g in document.Objects.OfType<GH_Group>()) g.Fit(document);
            return document;
        }

        internal static XElement WriteDocument(GH_Document document, IEnumerable<IGH_DocumentObject> objects)
        {
            GH_Archive archive = new GH_Archive();
            foreach (GH_ISerializable obj in objects.OfType<GH_ISerializable>()) archive.AppendObject(obj, "Object");
            archive.Root.SetAttributeValue("id", document.DocumentID);
            return archive.Root;
        }
    }
}

namespace GH_IO
{
    public interface GH_ISerializable
    {
        void Write(XElement element);
    }
}

namespace GH_IO.Serialization
{
    /// <summary>Collects objects as elements of one definition in the stand-in's XML form.</summary>
    public sealed class GH_Archive
    {
        internal XElement Root { get; } = new XElement("Definition");

        public bool AppendObject(GH_ISerializable obj, string name)
        {
            XElement element = new XElement(name);
            obj.Write(element);
            Root.Add(element);
            return true;
        }

        public string Serialize_Xml() => Root.ToString();
    }
}
