// Stand-in for DevExpress XtraEditors.Repository, XtraEditors.Controls and XtraEditors.Mask: plain WinForms replacement of the editor settings and event types Periscope calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { NoBorder, UltraFlat }
    public enum ProgressViewStyle { Solid }
    public enum EditValueChangedFiringMode { Default, Buffered }
    public enum TextEditStyles { Standard, DisableTextEditor }
    public enum ButtonPredefines { Ellipsis, Right, Up, Combo }

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; private set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ClosedEventArgs : EventArgs { }
    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    public class QueryDisplayTextEventArgs : EventArgs
    {
        public QueryDisplayTextEventArgs(string displayText) { DisplayText = displayText; }
        public string DisplayText { get; set; }
    }
    public delegate void QueryDisplayTextEventHandler(object sender, QueryDisplayTextEventArgs e);

    /// <summary>A button shown inside a button editor, on its left or right side.</summary>
    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; Enabled = true; Visible = true; }
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            ImageLocation imageLocation, Image image, KeyShortcut shortcut, SerializableAppearanceObject appearance,
            string toolTip, object tag, object superTip, bool enableImageTransparency)
        {
            Kind = kind; Caption = caption; Enabled = enabled; Visible = visible; IsLeft = isLeft; ToolTip = toolTip;
        }
        public ButtonPredefines Kind { get; private set; }
        public string Caption { get; private set; }
        public bool Enabled { get; private set; }
        public bool Visible { get; private set; }
        public bool IsLeft { get; private set; }
        public string ToolTip { get; private set; }
    }

    public class EditorButtonCollection : List<EditorButton>
    {
        internal event Action Changed;
        public new void AddRange(IEnumerable<EditorButton> buttons) { base.AddRange(buttons); Changed?.Invoke(); }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; private set; }
        public string Description { get; private set; }
    }

    public class RadioGroupItemCollection : List<RadioGroupItem>
    {
        internal event Action Changed;
        public new void AddRange(IEnumerable<RadioGroupItem> items) { base.AddRange(items); Changed?.Invoke(); }
        public RadioGroupItem GetItemByValue(object value) { return Find(i => Equals(i.Value, value)); }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, RegEx }

    public class MaskProperties
    {
        public string EditMask { get; set; }
        public MaskType MaskType { get; set; }
        public bool ShowPlaceHolders { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Editor settings; each setting that shows is applied to the owning editor.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        Control owner;
        public RepositoryItem() { Appearance = new AppearanceObject(); Appearance.Changed += () => { if (owner != null) Appearance.ApplyTo(AppearanceTarget); }; }
        internal Control Owner { get { return owner; } set { owner = value; } }
        internal virtual Control AppearanceTarget { get { return owner; } }
        public AppearanceObject Appearance { get; private set; }
        public bool AutoHeight { get; set; }
        public string Name { get; set; }
        public BorderStyles BorderStyle { get; set; }
        public bool AllowFocused { get; set; } = true;
        public int EditValueChangedDelay { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal override Control AppearanceTarget { get { return (Owner as TextEdit)?.Box ?? Owner; } }
        public DevExpress.XtraEditors.Mask.MaskProperties Mask { get; } = new DevExpress.XtraEditors.Mask.MaskProperties();
        public string NullValuePrompt { get; set; }
        public bool NullValuePromptShowForEmptyValue { get; set; }
        public string NullText { get; set; }
        public int MaxLength { set { if (Owner is TextEdit t) t.Box.MaxLength = value; } }
        public bool UseSystemPasswordChar { set { if (Owner is TextEdit t) t.Box.UseSystemPasswordChar = value; } }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public ScrollBars ScrollBars { set { if (Owner is TextEdit t) t.Box.ScrollBars = value; } }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit() { Buttons.Changed += () => (Owner as ButtonEdit)?.RebuildButtons(); }
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle
        {
            set { if (Owner is TextEdit t) t.Box.ReadOnly = value == TextEditStyles.DisableTextEditor; }
        }
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItemButtonEdit
    {
        PopupContainerControl popupControl;
        /// <summary>The panel shown in the drop-down; it stays hidden in its own parent.</summary>
        public PopupContainerControl PopupControl
        {
            get { return popupControl; }
            set { popupControl = value; if (value != null) value.Visible = false; }
        }
        public bool PopupSizeable { get; set; }
        public bool ShowPopupCloseButton { get; set; }
        public bool ShowPopupShadow { get; set; }
        public Size PopupFormMinSize { get; set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        public bool IsFloatValue { set { if (Owner is SpinEdit s) s.DecimalPlaces = value ? 2 : 0; } }
        public decimal MaxValue { set { ((SpinEdit)Owner).Maximum = value; } }
        public decimal MinValue { set { ((SpinEdit)Owner).Minimum = value; } }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public string Caption { set { if (Owner != null) Owner.Text = value; } }
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItem
    {
        string caption;
        public string Caption { get { return caption; } set { caption = value; if (Owner != null) Owner.Text = value; } }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RepositoryItemRadioGroup() { Items.Changed += () => (Owner as RadioGroup)?.RebuildItems(); }
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        TrackBar Bar { get { return (TrackBar)Owner; } }
        public int LargeChange { set { Bar.LargeChange = value; } }
        public int SmallChange { set { Bar.SmallChange = value; } }
        public int Maximum { set { Bar.Maximum = value; } }
        public int TickFrequency { set { Bar.TickFrequency = value; } }
        public Orientation Orientation { set { Bar.Orientation = value; } }
        public bool AutoSize { set { Bar.AutoSize = value; } }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        public int Maximum { set { ((ProgressBar)Owner).Maximum = value; } }
        public ProgressViewStyle ProgressViewStyle { get; set; }
    }
}
