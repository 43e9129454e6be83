/*
 * A control for choosing a bit rate, shown as a drop-down whose popup holds a radio group of fixed
 * values that is bound to the saved settings. Picking an item stores its value, notifies
 * subscribers and saves the settings. Subscribers are kept in a delegate list changed without
 * locks. Calling LoadBitRate after construction pushes the saved value into the display and to
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Periscope.Properties;
namespace Periscope
{
    public sealed class BitRatePicker : XtraUserControl
    {
        public delegate void BitRateChangedHandler(int bitRate);
        private BitRatePicker.BitRateChangedHandler bitRateChanged;
        private IContainer components;
        private PopupContainerEdit bitRatePopupEdit;
        private PopupContainerControl popupContainer;
        private RadioGroup bitRateRadioGroup;
        private LabelControl bitRateLabel;
        private int bitRate;
        /// <summary>
        /// Builds a combined delegate and swaps it in only if the field still holds the value it
        /// started from. If another thread changed the field in the meantime, it retries with the
        /// newer value, so no subscription is lost.
        /// </summary>
        public void AddBitRateChanged(BitRatePicker.BitRateChangedHandler handler)
        {
            BitRatePicker.BitRateChangedHandler current = this.bitRateChanged;
            BitRatePicker.BitRateChangedHandler previous;
            do
            {
                previous = current;
                BitRatePicker.BitRateChangedHandler combined = (BitRatePicker.BitRateChangedHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<BitRatePicker.BitRateChangedHandler>(ref this.bitRateChanged, combined, previous);
            }
            while (current != previous);
        }
        /// <summary>
        /// Same retry loop as adding, but with Delegate.Remove. Removing a handler that was never
        /// added leaves the list as it was.
        /// </summary>
        public void RemoveBitRateChanged(BitRatePicker.BitRateChangedHandler handler)
        {
            BitRatePicker.BitRateChangedHandler current = this.bitRateChanged;
            BitRatePicker.BitRateChangedHandler previous;
            do
            {
                previous = current;
                BitRatePicker.BitRateChangedHandler combined = (BitRatePicker.BitRateChangedHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<BitRatePicker.BitRateChangedHandler>(ref this.bitRateChanged, combined, previous);
            }
            while (current != previous);
        }
        public int GetBitRate()
        {
            return this.bitRate;
        }
        private void SetBitRate(int value)
        {
            this.bitRate = value;
        }
        public BitRatePicker()
        {
            this.InitializeComponent();
        }
        public void LoadBitRate()
        {
            int bitRate = Periscope.Properties.Settings.Default.BitRate;
            // The bounds are the smallest and largest radio item values. A saved value outside
            // them leaves the display empty and raises no event.
            if (bitRate >= 64 && bitRate <= 10000)
            {
                this.bitRatePopupEdit.Text = this.bitRateRadioGroup.Properties.Items.GetItemByValue(bitRate).Description;
                this.SetBitRate(bitRate);
                this.RaiseBitRateChanged();
            }
        }
        /// <summary>
        /// The editor calls this when it needs its text, including after a pick. SelectedIndex of
        /// -1 means nothing is chosen, so nothing is updated or raised. The data binding has
        /// already written the choice into Settings.Default, so Save persists it.
        /// </summary>
        private void OnQueryDisplayText(object sender, QueryDisplayTextEventArgs args)
        {
            if (this.bitRateRadioGroup.SelectedIndex >= 0)
            {
                args.DisplayText = this.bitRateRadioGroup.Properties.Items[this.bitRateRadioGroup.SelectedIndex].Description;
                this.SetBitRate((int)this.bitRateRadioGroup.EditValue);
                this.RaiseBitRateChanged();
                Settings.Default.Save();
            }
        }
        private void OnQueryPopUp(object sender, CancelEventArgs args)
        {
            // Keeps the popup at least as wide as the edit box. A height of 0 sets no vertical
            // minimum.
            this.bitRatePopupEdit.Properties.PopupFormMinSize = new Size(this.bitRatePopupEdit.Width, 0);
        }
        private void RaiseBitRateChanged()
        {
            if (this.bitRateChanged != null)
            {
                this.bitRateChanged(this.GetBitRate());
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.bitRatePopupEdit = new DevExpress.XtraEditors.PopupContainerEdit();
            this.popupContainer = new DevExpress.XtraEditors.PopupContainerControl();
            this.bitRateRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.bitRateLabel = new DevExpress.XtraEditors.LabelControl();
            this.bitRatePopupEdit.Properties.BeginInit();
            this.popupContainer.BeginInit();
            this.popupContainer.SuspendLayout();
            this.bitRateRadioGroup.Properties.BeginInit();
            base.SuspendLayout();
            this.bitRatePopupEdit.EditValue = string.Empty;
            this.bitRatePopupEdit.Location = new Point(70, 0);
            this.bitRatePopupEdit.Name = StringTable.Get(-1274274497);
            this.bitRatePopupEdit.Properties.Buttons.AddRange(new EditorButton[]
            {
                new EditorButton(ButtonPredefines.Combo)
            });
            this.bitRatePopupEdit.Properties.PopupControl = this.popupContainer;
            this.bitRatePopupEdit.Properties.PopupSizeable = false;
            this.bitRatePopupEdit.Properties.ShowPopupShadow = false;
            this.bitRatePopupEdit.Size = new Size(76, 20);
            this.bitRatePopupEdit.TabIndex = 0;
            this.bitRatePopupEdit.QueryDisplayText += new QueryDisplayTextEventHandler(this.OnQueryDisplayText);
            this.bitRatePopupEdit.QueryPopUp += new CancelEventHandler(this.OnQueryPopUp);
            this.popupContainer.Controls.Add(this.bitRateRadioGroup);
            this.popupContainer.Location = new Point(3, 26);
            this.popupContainer.Name = StringTable.Get(-1274274517);
            this.popupContainer.Size = new Size(96, 153);
            this.popupContainer.TabIndex = 1;
            this.bitRateRadioGroup.DataBindings.Add(new Binding(StringTable.Get(-1274266681), Settings.Default, StringTable.Get(-1274276016), true, DataSourceUpdateMode.OnPropertyChanged));
            this.bitRateRadioGroup.Dock = DockStyle.Fill;
            this.bitRateRadioGroup.EditValue = Settings.Default.BitRate;
            this.bitRateRadioGroup.Location = new Point(0, 0);
            this.bitRateRadioGroup.Name = StringTable.Get(-1274274534);
            this.bitRateRadioGroup.Properties.Items.AddRange(new RadioGroupItem[]
            {
                new RadioGroupItem(64, StringTable.Get(-1274274552)),
                new RadioGroupItem(96, StringTable.Get(-1274274438)),
                new RadioGroupItem(128, StringTable.Get(-1274274452)),
                new RadioGroupItem(160, StringTable.Get(-1274274467)),
                new RadioGroupItem(192, StringTable.Get(-1274274482)),
                new RadioGroupItem(256, StringTable.Get(-1274274369)),
                new RadioGroupItem(10000, StringTable.Get(-1274274384))
            });
            this.bitRateRadioGroup.Size = new Size(96, 153);
            this.bitRateRadioGroup.TabIndex = 0;
            this.bitRateLabel.Location = new Point(3, 3);
            this.bitRateLabel.Name = StringTable.Get(-1274274400);
            this.bitRateLabel.Size = new Size(61, 13);
            this.bitRateLabel.TabIndex = 2;
            this.bitRateLabel.Text = StringTable.Get(-1274274420);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.bitRateLabel);
            base.Controls.Add(this.popupContainer);
            base.Controls.Add(this.bitRatePopupEdit);
            base.Name = StringTable.Get(-1274274311);
            base.Size = new Size(146, 20);
            this.bitRatePopupEdit.Properties.EndInit();
            this.popupContainer.EndInit();
            this.popupContainer.ResumeLayout(false);
            this.bitRateRadioGroup.Properties.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
