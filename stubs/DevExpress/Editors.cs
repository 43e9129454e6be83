// Stand-in for DevExpress XtraEditors: plain WinForms replacement of the forms, buttons, labels, panels and editors Periscope calls.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { MiddleCenter, TopCenter }
    public enum LabelAutoSizeMode { Default, None, Vertical }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) { return MessageBox.Show(text); }
        public static DialogResult Show(string text, string caption) { return MessageBox.Show(text, caption); }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) { return MessageBox.Show(text, caption, buttons); }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return MessageBox.Show(text, caption, buttons, icon); }
    }

    public class XtraForm : Form
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        /// <summary>Default grows with the text; None and Vertical keep the designed width and wrap.</summary>
        public LabelAutoSizeMode AutoSizeMode { set { AutoSize = value == LabelAutoSizeMode.Default; } }
        public string ToolTip { set { ToolTipController.SetToolTip(this, value); } }
    }

    /// <summary>
    /// A button drawn here in full, so its text shows even on buttons as low as the designer made them (Mono's own
    /// drawing drops the text of buttons under about 22 px); a checked CheckButton is drawn pressed.
    /// </summary>
    public class SimpleButton : Button
    {
        bool pressed;
        public SimpleButton() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        public bool AllowFocus { set { SetStyle(ControlStyles.Selectable, value); } }
        public string ToolTip { set { ToolTipController.SetToolTip(this, value); } }
        public BorderStyles ButtonStyle { set { FlatStyle = value == BorderStyles.UltraFlat ? FlatStyle.Flat : FlatStyle.Standard; } }
        public ImageLocation ImageLocation { get; set; }

        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); pressed = e.Button == MouseButtons.Left; Invalidate(); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); pressed = false; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = ClientRectangle;
            bool down = pressed || (this as CheckButton)?.Checked == true;
            g.Clear(down && !pressed ? SystemColors.ControlLight : BackColor);
            if (FlatStyle == FlatStyle.Flat) ControlPaint.DrawBorder(g, r, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            else ControlPaint.DrawBorder3D(g, r, down ? Border3DStyle.Sunken : Border3DStyle.Raised);
            Image image = ImageList == null ? Image : ImageIndex >= 0 && ImageIndex < ImageList.Images.Count ? ImageList.Images[ImageIndex] : null;
            Rectangle textBounds = Rectangle.Inflate(r, -2, -2);
            if (image != null)
            {
                bool top = ImageLocation == ImageLocation.TopCenter;
                int x = (r.Width - image.Width) / 2, y = top ? 4 : (r.Height - image.Height) / 2;
                if (Enabled) g.DrawImage(image, x, y, image.Width, image.Height);
                else ControlPaint.DrawImageDisabled(g, image, x, y, BackColor);
                if (top) textBounds = Rectangle.FromLTRB(textBounds.Left, y + image.Height, textBounds.Right, textBounds.Bottom);
            }
            TextRenderer.DrawText(g, Text, Font, textBounds, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoClipping | TextFormatFlags.SingleLine);
            if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(r, -3, -3));
        }
    }

    /// <summary>A toggle button; buttons of one parent sharing a GroupIndex other than -1 act as radio buttons.</summary>
    public class CheckButton : SimpleButton
    {
        bool isChecked;
        public int GroupIndex { get; set; } = -1;
        public event EventHandler CheckedChanged;
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                Invalidate();
                if (value && GroupIndex != -1 && Parent != null)
                    foreach (Control c in Parent.Controls)
                        if (c != this && c is CheckButton other && other.GroupIndex == GroupIndex) other.Checked = false;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        protected override void OnClick(EventArgs e)
        {
            Checked = GroupIndex != -1 || !Checked;
            base.OnClick(e);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl() { base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle; Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public new BorderStyles BorderStyle
        {
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>The panel a <see cref="PopupContainerEdit"/> shows as its drop-down.</summary>
    public class PopupContainerControl : PanelControl { }

    /// <summary>A text box inside a frame; the frame passes the box's keys, focus, validation and text on as its own.</summary>
    public class TextEdit : Control
    {
        static readonly ErrorProvider Errors = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        internal readonly TextBox Box = new TextBox { Dock = DockStyle.Fill };
        readonly RepositoryItemTextEdit properties;
        Timer buffer;

        public TextEdit()
        {
            SetStyle(ControlStyles.Selectable, false);
            properties = CreateProperties();
            properties.Owner = this;
            Controls.Add(Box);
            Size = new Size(100, 20);
            Box.TextChanged += (s, e) => OnBoxTextChanged();
            Box.KeyDown += (s, e) => OnKeyDown(e);
            Box.KeyUp += (s, e) => OnKeyUp(e);
            Box.KeyPress += (s, e) => { FilterMask(e); OnKeyPress(e); };
            Box.LostFocus += (s, e) => OnLostFocus(e);
            Box.Validating += (s, e) => OnValidating(e);
        }

        internal virtual RepositoryItemTextEdit CreateProperties() { return new RepositoryItemTextEdit(); }
        public RepositoryItemTextEdit Properties { get { return properties; } }
        public event EventHandler EditValueChanged;
        /// <summary>
        /// EditValue always reads back the box text, so a number or other object set here comes
        /// back as a string. DevExpress keeps the object that was assigned.
        /// </summary>
        public object EditValue { get { return Box.Text; } set { Box.Text = value?.ToString(); } }
        public override string Text { get { return Box.Text; } set { Box.Text = value; } }
        public override Color BackColor { get { return Box.BackColor; } set { Box.BackColor = value; } }
        public override void ResetBackColor() { Box.ResetBackColor(); }
        public bool IsEditorActive { get { return Box.Focused; } }
        public new bool Focus() { return Box.Focus(); }
        public void SelectAll() { Box.SelectAll(); }
        public ErrorIconAlignment ErrorIconAlignment { set { Errors.SetIconAlignment(this, value); } }
        public string ErrorText { set { Errors.SetError(this, value ?? string.Empty); } }

        /// <summary>Buffered firing raises EditValueChanged once the text has rested for EditValueChangedDelay ms.</summary>
        void OnBoxTextChanged()
        {
            OnTextChanged(EventArgs.Empty);
            if (properties.EditValueChangedFiringMode != EditValueChangedFiringMode.Buffered || properties.EditValueChangedDelay <= 0)
            {
                EditValueChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (buffer == null)
            {
                buffer = new Timer();
                buffer.Tick += (s, e) => { buffer.Stop(); EditValueChanged?.Invoke(this, EventArgs.Empty); };
            }
            buffer.Stop();
            buffer.Interval = properties.EditValueChangedDelay;
            buffer.Start();
        }

        /// <summary>A RegEx mask refuses a typed character that would leave text the mask does not match.</summary>
        void FilterMask(KeyPressEventArgs e)
        {
            var mask = properties.Mask;
            // This stub enforces only RegEx masks, and only on typed characters, so pasted text is
            // not checked. DevExpress also applies its other mask types and checks pasted text.
            if (mask.MaskType != DevExpress.XtraEditors.Mask.MaskType.RegEx || char.IsControl(e.KeyChar)) return;
            string text = Box.Text.Remove(Box.SelectionStart, Box.SelectionLength).Insert(Box.SelectionStart, e.KeyChar.ToString());
            if (!Regex.IsMatch(text, "^(?:" + mask.EditMask + ")$")) e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) buffer?.Dispose();
            base.Dispose(disposing);
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() { Box.Multiline = true; }
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemMemoEdit(); }
        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
    }

    /// <summary>A text edit with the buttons of Properties.Buttons at its sides; a press raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemButtonEdit(); }
        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }
        public event ButtonPressedEventHandler ButtonClick;

        /// <summary>Auto-scaling moves the editor but keeps its designed size, so a wider font does not push its buttons out of its parent.</summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) { base.ScaleControl(factor, specified & BoundsSpecified.Location); }

        internal void RebuildButtons()
        {
            for (int i = Controls.Count - 1; i >= 0; i--)
                if (Controls[i] != Box) Controls[i].Dispose();
            foreach (EditorButton eb in Properties.Buttons)
            {
                if (!eb.Visible) continue;
                string glyph = !string.IsNullOrEmpty(eb.Caption) ? eb.Caption
                    : eb.Kind == ButtonPredefines.Combo ? "v" : eb.Kind == ButtonPredefines.Up ? "^" : eb.Kind == ButtonPredefines.Right ? ">" : "...";
                var b = new SimpleButton { Text = glyph, Width = 18, Dock = eb.IsLeft ? DockStyle.Left : DockStyle.Right, AllowFocus = false, Enabled = eb.Enabled };
                b.Click += (s, e) => OnButtonPressed(eb);
                if (!string.IsNullOrEmpty(eb.ToolTip)) ToolTipController.SetToolTip(b, eb.ToolTip);
                Controls.Add(b);
            }
            Box.BringToFront();
        }

        internal virtual void OnButtonPressed(EditorButton button)
        {
            ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));
        }
    }

    /// <summary>A button edit whose Combo button (or ShowPopup) drops down Properties.PopupControl below it; that button raises no ButtonClick.</summary>
    public class PopupContainerEdit : ButtonEdit
    {
        ToolStripDropDown dropDown;
        ToolStripControlHost host;
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemPopupContainerEdit(); }
        public new RepositoryItemPopupContainerEdit Properties { get { return (RepositoryItemPopupContainerEdit)base.Properties; } }
        public event CancelEventHandler QueryPopUp;
        public event ClosedEventHandler Closed;
        public event QueryDisplayTextEventHandler QueryDisplayText;

        internal override void OnButtonPressed(EditorButton button)
        {
            if (button.Kind == ButtonPredefines.Combo) ShowPopup();
            else base.OnButtonPressed(button);
        }

        public void ShowPopup()
        {
            PopupContainerControl panel = Properties.PopupControl;
            if (panel == null) return;
            var query = new CancelEventArgs();
            QueryPopUp?.Invoke(this, query);
            if (query.Cancel) return;
            if (dropDown == null)
            {
                host = new ToolStripControlHost(panel) { AutoSize = false, Margin = Padding.Empty, Padding = Padding.Empty };
                dropDown = new ToolStripDropDown { Padding = Padding.Empty };
                dropDown.Items.Add(host);
                dropDown.Closed += (s, e) => OnPopupClosed();
            }
            panel.Visible = true;
            panel.Font = Font;
            panel.Location = Point.Empty;
            Size min = Properties.PopupFormMinSize;
            host.Size = new Size(Math.Max(panel.Width, min.Width), Math.Max(panel.Height, min.Height));
            dropDown.Show(this, new Point(0, Height));
        }

        public void ClosePopup() { dropDown?.Close(); }

        void OnPopupClosed()
        {
            Closed?.Invoke(this, new ClosedEventArgs());
            if (QueryDisplayText == null) return;
            // Display text is queried only when the popup closes, and it is written into Text,
            // which in this stub is also EditValue. In DevExpress the display text does not change
            // EditValue.
            var args = new QueryDisplayTextEventArgs(Text);
            QueryDisplayText(this, args);
            Text = args.DisplayText;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) dropDown?.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SpinEdit : NumericUpDown
    {
        public SpinEdit()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
            Properties = new RepositoryItemSpinEdit { Owner = this };
        }
        public RepositoryItemSpinEdit Properties { get; private set; }
        public object EditValue { get { return Value; } set { Value = value == null ? 0 : Convert.ToDecimal(value); } }
        public event EventHandler EditValueChanged;
        protected override void OnValueChanged(EventArgs e) { base.OnValueChanged(e); EditValueChanged?.Invoke(this, e); }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit() { Properties = new RepositoryItemCheckEdit { Owner = this }; }
        public RepositoryItemCheckEdit Properties { get; private set; }
        public object EditValue { get { return Checked; } set { Checked = value != null && Convert.ToBoolean(value); } }
        public event EventHandler EditValueChanged;
        protected override void OnCheckedChanged(EventArgs e) { base.OnCheckedChanged(e); EditValueChanged?.Invoke(this, e); }
    }

    /// <summary>Radio buttons for Properties.Items, one below the other; EditValue is the checked item's value.</summary>
    public class RadioGroup : Panel
    {
        object editValue;
        bool syncing;
        public RadioGroup() { Properties = new RepositoryItemRadioGroup { Owner = this }; }
        public RepositoryItemRadioGroup Properties { get; private set; }
        public event EventHandler SelectedIndexChanged;
        public event EventHandler EditValueChanged;
        public int SelectedIndex { get { return Properties.Items.FindIndex(i => Equals(i.Value, editValue)); } }
        public object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                Sync();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void RebuildItems()
        {
            Controls.Clear();
            foreach (RadioGroupItem item in Properties.Items)
            {
                var rb = new RadioButton { Text = item.Description, Tag = item };
                rb.CheckedChanged += (s, e) => { if (rb.Checked && !syncing) EditValue = item.Value; };
                Controls.Add(rb);
            }
            Sync();
            PerformLayout();
        }

        void Sync()
        {
            syncing = true;
            foreach (RadioButton rb in Controls) rb.Checked = Equals(((RadioGroupItem)rb.Tag).Value, editValue);
            syncing = false;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Controls.Count == 0) return;
            int h = ClientSize.Height / Controls.Count;
            for (int i = 0; i < Controls.Count; i++) Controls[i].Bounds = new Rectangle(4, i * h, ClientSize.Width - 4, h);
        }
    }

    /// <summary>A track bar whose EditValueChanging can veto a move before EditValueChanged.</summary>
    public class TrackBarControl : TrackBar
    {
        int oldValue;
        bool reverting;
        public TrackBarControl() { Properties = new RepositoryItemTrackBar { Owner = this }; ValueChanged += OnValueChanged; }
        public RepositoryItemTrackBar Properties { get; private set; }
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        /// <summary>A value outside the range widens it, so a value set before the maximum is kept.</summary>
        public object EditValue
        {
            get { return Value; }
            set
            {
                int v = value == null ? Minimum : Convert.ToInt32(value);
                if (v > Maximum) Maximum = v;
                if (v < Minimum) Minimum = v;
                Value = v;
            }
        }
        // Mono raises ValueChanged without calling OnValueChanged, so the event itself is followed.
        void OnValueChanged(object sender, EventArgs e)
        {
            if (reverting) return;
            var args = new ChangingEventArgs(Value);
            EditValueChanging?.Invoke(this, args);
            if (args.Cancel)
            {
                reverting = true;
                Value = oldValue;
                reverting = false;
                return;
            }
            oldValue = Value;
            EditValueChanged?.Invoke(this, e);
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new RepositoryItemProgressBar { Owner = this }; }
        public RepositoryItemProgressBar Properties { get; private set; }
        public object EditValue
        {
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value == null ? 0 : Convert.ToInt32(value))); }
        }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Underlined link text showing Properties.Caption (or the address) that opens EditValue when clicked.</summary>
    public class HyperLinkEdit : Label
    {
        object editValue;
        public HyperLinkEdit()
        {
            ForeColor = SystemColors.HotTrack;
            Cursor = Cursors.Hand;
            Font = new Font(Font, FontStyle.Underline);
            Properties = new RepositoryItemHyperLinkEdit { Owner = this };
        }
        public RepositoryItemHyperLinkEdit Properties { get; private set; }
        public object EditValue
        {
            set { editValue = value; if (string.IsNullOrEmpty(Properties.Caption)) Text = value?.ToString(); }
        }
        protected override void OnFontChanged(EventArgs e)
        {
            if (!Font.Underline) Font = new Font(Font, Font.Style | FontStyle.Underline);
            base.OnFontChanged(e);
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // No browser may be installed here; the link then simply does not open.
            try { Process.Start(editValue?.ToString()); }
            catch (Exception) { }
        }
    }
}
