// Stand-in for DevExpress Utils, Data, LookAndFeel, Skins, BonusSkins and UserSkins: plain WinForms replacement of the members Periscope calls (skins are names only).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum WordWrap { Wrap }

    public class TextOptions
    {
        readonly AppearanceObject owner;
        HorzAlignment hAlignment;
        internal TextOptions(AppearanceObject owner) { this.owner = owner; }
        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; owner.OnChanged(); } }
        public WordWrap WordWrap { set { owner.OnChanged(); } }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    /// <summary>Colours, font and text alignment; each change is applied to the owning control.</summary>
    public class AppearanceObject
    {
        Font font;
        Color foreColor, backColor;
        internal event Action Changed;
        public AppearanceObject() { TextOptions = new TextOptions(this); Options = new AppearanceOptions(); }
        internal AppearanceObject(Control owner) : this() { if (owner != null) Changed += () => ApplyTo(owner); }
        public TextOptions TextOptions { get; private set; }
        public AppearanceOptions Options { get; private set; }
        public Font Font { get { return font; } set { font = value; OnChanged(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; OnChanged(); } }
        public Color BackColor { set { backColor = value; OnChanged(); } }
        internal void OnChanged() { Changed?.Invoke(); }

        internal void ApplyTo(Control c)
        {
            if (font != null) c.Font = font;
            if (!foreColor.IsEmpty) c.ForeColor = foreColor;
            // Transparent is the control's own background here; WinForms refuses it on many controls.
            if (!backColor.IsEmpty && backColor.A == 255) c.BackColor = backColor;
            if (c is Label l && TextOptions.HAlignment != HorzAlignment.Default)
                l.TextAlign = TextOptions.HAlignment == HorzAlignment.Center ? ContentAlignment.MiddleCenter
                    : TextOptions.HAlignment == HorzAlignment.Far ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
        }
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    public class KeyShortcut
    {
        public KeyShortcut(Keys key) { }
    }

    /// <summary>Mouse arguments a handler can mark handled so the control skips its own handling.</summary>
    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta) { }
        public bool Handled { get; set; }
        public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e)
        {
            return e as DXMouseEventArgs ?? new DXMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
        }
    }

    /// <summary>Serialized images from a .resx; the placeholder resources hold none.</summary>
    public class ImageCollectionStreamer { }

    /// <summary>An indexed, keyed list of images.</summary>
    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection(IContainer container) { Images = new Images(); container?.Add(this); }
        public Size ImageSize { get; set; }
        public ImageCollectionStreamer ImageStream { get; set; }
        public Images Images { get; private set; }
        public void InsertImage(Image image, string name, Type resourceType, int index)
        {
            Images.Insert(index, image);
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class Images
    {
        readonly List<Image> images = new List<Image>();
        public Image this[int index] { get { return images[index]; } }
        internal void Insert(int index, Image image) { images.Insert(index, image); }
        public void SetKeyName(int index, string name) { }
    }

    /// <summary>Tool tips of the controls it serves; editors show theirs through <see cref="Shared"/>.</summary>
    public class ToolTipController : Component
    {
        internal static readonly ToolTip Shared = new ToolTip();
        public ToolTipController(IContainer container) { container?.Add(this); }
        public bool Rounded { get; set; }
        internal static void SetToolTip(Control c, string text) { Shared.SetToolTip(c, text ?? string.Empty); }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum UnboundColumnType { Bound, Decimal, Boolean }

    public class SelectionChangedEventArgs : EventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat }

    /// <summary>Look and feel settings; only the skin name means anything here.</summary>
    public class UserLookAndFeel
    {
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();
        public string SkinName { get; set; }
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
    }

    /// <summary>Component whose look and feel is the application-wide default.</summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container) { container?.Add(this); }
        public UserLookAndFeel LookAndFeel { get { return UserLookAndFeel.Default; } }
    }
}

namespace DevExpress.Skins
{
    public class SkinContainer
    {
        public SkinContainer(string name) { SkinName = name; }
        public string SkinName { get; private set; }
    }

    /// <summary>The list of skin names that can be chosen.</summary>
    public class SkinManager
    {
        public static readonly SkinManager Default = new SkinManager();
        readonly List<SkinContainer> skins = new List<SkinContainer> { new SkinContainer("Default"), new SkinContainer("Development") };
        public IEnumerable<SkinContainer> Skins { get { return skins; } }
        public static void EnableFormSkins() { }
        internal void Register(string name)
        {
            if (!skins.Exists(s => s.SkinName == name)) skins.Add(new SkinContainer(name));
        }
    }
}

namespace DevExpress.BonusSkins
{
    internal static class BonusSkinNames
    {
        internal static readonly string[] Names = { "Light", "Dark", "Blue", "Green" };
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        /// <summary>Adds the bonus skin names to the skin list.</summary>
        public static void Register()
        {
            foreach (string name in DevExpress.BonusSkins.BonusSkinNames.Names) DevExpress.Skins.SkinManager.Default.Register(name);
        }
    }
}
