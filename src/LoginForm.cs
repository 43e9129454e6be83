using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Periscope.Properties;

namespace Periscope
{
    /// <summary>
    /// Asks for the music server, user and password; OK closes it only when the server accepts
    /// them (a refusal is shown through AuthClient.ErrorReceived and the previous values are kept).
    /// </summary>
    public sealed class LoginForm : XtraForm
    {
        private LabelControl serverLabel;
        private LabelControl userLabel;
        private LabelControl passwordLabel;
        private TextEdit serverEdit;
        private TextEdit userEdit;
        private TextEdit passwordEdit;
        private SimpleButton okButton;
        private SimpleButton cancelButton;

        public LoginForm()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, EventArgs e)
        {
            // Login reads the values from Settings, so the typed ones are put there first and the
            // previous ones restored on refusal. The password is not trimmed, so its spaces count.
            string server = Settings.Default.Server, user = Settings.Default.User, password = Settings.Default.Password;
            Settings.Default.Server = serverEdit.Text.Trim();
            Settings.Default.User = userEdit.Text.Trim();
            Settings.Default.Password = passwordEdit.Text;
            if (AuthClient.Login())
            {
                // The OK button has no DialogResult of its own, so only a successful login closes
                // the form.
                DialogResult = DialogResult.OK;
                return;
            }
            Settings.Default.Server = server;
            Settings.Default.User = user;
            Settings.Default.Password = password;
        }

        private void InitializeComponent()
        {
            serverLabel = new LabelControl();
            userLabel = new LabelControl();
            passwordLabel = new LabelControl();
            serverEdit = new TextEdit();
            userEdit = new TextEdit();
            passwordEdit = new TextEdit();
            okButton = new SimpleButton();
            cancelButton = new SimpleButton();
            SuspendLayout();
            serverLabel.Location = new Point(12, 15);
            serverLabel.Name = "serverLabel";
            serverLabel.Text = "Server";
            userLabel.Location = new Point(12, 43);
            userLabel.Name = "userLabel";
            userLabel.Text = "User";
            passwordLabel.Location = new Point(12, 71);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Text = "Password";
            serverEdit.EditValue = Settings.Default.Server;
            serverEdit.Location = new Point(90, 12);
            serverEdit.Name = "serverEdit";
            serverEdit.Size = new Size(228, 20);
            userEdit.EditValue = Settings.Default.User;
            userEdit.Location = new Point(90, 40);
            userEdit.Name = "userEdit";
            userEdit.Size = new Size(228, 20);
            passwordEdit.EditValue = Settings.Default.Password;
            passwordEdit.Location = new Point(90, 68);
            passwordEdit.Name = "passwordEdit";
            passwordEdit.Properties.UseSystemPasswordChar = true;
            passwordEdit.Size = new Size(228, 20);
            okButton.Location = new Point(162, 102);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 25);
            okButton.Text = "OK";
            okButton.Click += new EventHandler(OkClick);
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(243, 102);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 25);
            cancelButton.Text = "Cancel";
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(330, 140);
            Controls.Add(serverLabel);
            Controls.Add(userLabel);
            Controls.Add(passwordLabel);
            Controls.Add(serverEdit);
            Controls.Add(userEdit);
            Controls.Add(passwordEdit);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Login";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
