/*
 * A fixed-size tool window, centred on its parent and kept off the taskbar, that shows a wrapped
 * message above a hyperlink editor, with an OK button below that closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace Periscope
{
    public sealed class LinkNoticeDialog : XtraForm
    {
        #region designer

        private System.ComponentModel.IContainer components;
        private HyperLinkEdit linkEdit;
        private LabelControl messageLabel;
        private SimpleButton okButton;

        private void InitializeComponent()
        {
            this.linkEdit = new DevExpress.XtraEditors.HyperLinkEdit();
            this.messageLabel = new DevExpress.XtraEditors.LabelControl();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.linkEdit.Properties)).BeginInit();
            base.SuspendLayout();
            // 
            // linkEdit
            // 
            this.linkEdit.EditValue = "https://app-updates.example/";
            this.linkEdit.Location = new System.Drawing.Point(12, 178);
            this.linkEdit.Name = "linkEdit";
            this.linkEdit.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.linkEdit.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkEdit.Properties.Appearance.Options.UseBackColor = true;
            this.linkEdit.Properties.Appearance.Options.UseFont = true;
            this.linkEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.linkEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.linkEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.linkEdit.Properties.Caption = "Website";
            this.linkEdit.Size = new System.Drawing.Size(268, 28);
            this.linkEdit.TabIndex = 1;
            this.linkEdit.TabStop = false;
            // 
            // messageLabel
            // 
            this.messageLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.messageLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.messageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.messageLabel.Location = new System.Drawing.Point(12, 5);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(268, 167);
            this.messageLabel.TabIndex = 2;
            this.messageLabel.Text = "Periscope is a small application that helps to download and manage your music lib" +
    "rary on a local machine.\r\n\r\nPlease check our website for updates and discussions" +
    ".";
            // 
            // okButton
            // 
            this.okButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.okButton.Appearance.Options.UseFont = true;
            this.okButton.Location = new System.Drawing.Point(87, 214);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(118, 19);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.messageButton_Click);
            // 
            // LinkNoticeDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 245);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.linkEdit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "About";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.linkEdit.Properties)).EndInit();
            base.ResumeLayout(false);

        }
        #endregion

        #region LinkNoticeDialog

        public LinkNoticeDialog()
        {
            this.InitializeComponent();
        }

        private void messageButton_Click(object sender, EventArgs e)
        {
            // The button reports Yes rather than OK, so a caller of ShowDialog that checks the
            // result must compare against DialogResult.Yes.
            base.DialogResult = DialogResult.Yes;
            base.Close();
        }
        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
