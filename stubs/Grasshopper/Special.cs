// Stand-in for the Grasshopper host's special objects: group, scribble, markup, panel, number slider
// and cluster, each read from and written to the stand-in's plain XML definition form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Special
{
    /// <summary>A frame around member objects; its bounds follow the members.</summary>
    public sealed class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", 100, 60) { }

        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        internal override string Kind => "Group";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            ObjectIDs.AddRange(((string)e.Attribute("members") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(DefinitionXml.Id));
        }

        internal void Fit(GH_Document document)
        {
            List<RectangleF> members = document.Objects.Where(x => ObjectIDs.Contains(x.InstanceGuid)).Select(x => x.Attributes.Bounds).ToList();
            if (members.Count == 0) return;
            RectangleF b = members.Aggregate(RectangleF.Union);
            b.Inflate(10, 10);
            Place(RectangleF.FromLTRB(b.Left, b.Top - 14, b.Right, b.Bottom));
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.SetAttributeValue("members", string.Join(" ", ObjectIDs));
        }
    }

    /// <summary>Free text on the canvas.</summary>
    public sealed class GH_Scribble : GH_DocumentObject
    {
        public GH_Scribble() : base("Scribble", 0, 0) { }

        public string Text { get; set; }
        internal override string Kind => "Scribble";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            Text = e.Value.Trim();
            string[] lines = Text.Split('\n');
            Attributes.Bounds = new RectangleF(0, 0, 9 * lines.Max(x => x.Trim().Length) + 8, 20 * lines.Length);
            base.Read(e, key, wires);
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.Add(Text);
        }
    }

    public sealed class GH_MarkupProperties
    {
        public Color Colour { get; set; } = Color.FromArgb(70, 70, 70);
        public float Width { get; set; } = 3f;
    }

    public sealed class GH_MarkupAttributes : GH_Attributes
    {
        public GH_MarkupProperties Properties { get; } = new GH_MarkupProperties();
    }

    /// <summary>Strokes drawn on the canvas, in canvas coordinates; the bounds enclose the strokes.</summary>
    public sealed class GH_Markup : GH_DocumentObject
    {
        public GH_Markup() : base("Markup", 0, 0) { Attributes = new GH_MarkupAttributes(); }

        public List<Polyline> Marks { get; } = new List<Polyline>();
        internal override string Kind => "Markup";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            GH_MarkupProperties p = ((GH_MarkupAttributes)Attributes).Properties;
            if (e.Attribute("colour") != null) p.Colour = ColorTranslator.FromHtml((string)e.Attribute("colour"));
            p.Width = (float)DefinitionXml.Num(e, "width", p.Width);
            foreach (XElement m in e.Elements("Mark"))
                Marks.Add(new Polyline(m.Value.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(xy =>
                {
                    double[] v = xy.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    return new Point3d(v[0], v[1], 0);
                })));
            List<Point3d> all = Marks.SelectMany(x => x).ToList();
            if (all.Count > 0) Place(RectangleF.FromLTRB((float)all.Min(q => q.X), (float)all.Min(q => q.Y), (float)all.Max(q => q.X), (float)all.Max(q => q.Y)));
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            GH_MarkupProperties p = ((GH_MarkupAttributes)Attributes).Properties;
            e.SetAttributeValue("colour", ColorTranslator.ToHtml(p.Colour));
            e.SetAttributeValue("width", p.Width);
            foreach (Polyline m in Marks)
                e.Add(new XElement("Mark", string.Join(" ", m.Select(q => q.X.ToString(CultureInfo.InvariantCulture) + "," + q.Y.ToString(CultureInfo.InvariantCulture)))));
        }
    }

    /// <summary>A param showing text typed by the user.</summary>
    public sealed class GH_Panel : GH_Param
    {
        public GH_Panel() : base("Panel", 160, 100) { }

        public string UserText { get; set; }
        internal override string Kind => "Panel";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            UserText = e.Value.Trim();
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.Add(UserText);
        }
    }

    /// <summary>A param holding one number between a minimum and a maximum.</summary>
    public sealed class GH_NumberSlider : GH_Param
    {
        public GH_NumberSlider() : base("Number Slider", 200, 24) { }

        public double Minimum { get; set; }
        public double Value { get; set; }
        public double Maximum { get; set; } = 1;
        public int DecimalPlaces { get; set; }
        internal override string Kind => "Slider";

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            Minimum = DefinitionXml.Num(e, "min", 0);
            Maximum = DefinitionXml.Num(e, "max", 1);
            Value = DefinitionXml.Num(e, "value", Minimum);
            DecimalPlaces = (int)DefinitionXml.Num(e, "decimals", 0);
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            e.SetAttributeValue("min", Minimum);
            e.SetAttributeValue("value", Value);
            e.SetAttributeValue("max", Maximum);
            e.SetAttributeValue("decimals", DecimalPlaces);
        }
    }

    /// <summary>A component whose inside is a nested definition (a &lt;Definition&gt; element, which may hold clusters again).</summary>
    public sealed class GH_Cluster : GH_Component
    {
        private GH_Document _document;

        public GH_Cluster() : base("Cluster") { }

        internal override string Kind => "Cluster";

        public GH_Document Document(string password) => _document;

        internal override void Read(XElement e, string key, List<KeyValuePair<GH_Param, string>> wires)
        {
            base.Read(e, key, wires);
            XElement inner = e.Element("Definition");
            if (inner != null) _document = DefinitionXml.ReadDocument(inner, key);
        }

        public override void Write(XElement e)
        {
            base.Write(e);
            if (_document != null) e.Add(DefinitionXml.WriteDocument(_document, _document.Objects));
        }
    }
}
