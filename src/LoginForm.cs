using System;
using System.Drawing;
using System.Windows.Forms;
using Periscope.Properties;

namespace Periscope
{
    /// <summary>
    /// Asks for the music server, user and password; OK closes it only when the server accepts
    /// them (a refusal is shown through AuthClient.hb and the previous values are kept).
    /// </summary>
    public sealed class LoginForm : Form
    {
        private readonly TextBox serverEdit = new TextBox();
        private readonly TextBox userEdit = new TextBox();
        private readonly TextBox passwordEdit = new TextBox {UseSystemPasswordChar = true};

        public LoginForm()
        {
            Text = "Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(330, 140);
            AddRow("Server", serverEdit, 12);
            AddRow("User", userEdit, 40);
            AddRow("Password", passwordEdit, 68);
            var ok = new Button {Text = "OK", Location = new Point(162, 102), Size = new Size(75, 25)};
            var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(243, 102), Size = new Size(75, 25)};
            ok.Click += OkClick;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            serverEdit.Text = Settings.Default.Server;
            userEdit.Text = Settings.Default.User;
            passwordEdit.Text = Settings.Default.Password;
        }

        private void AddRow(string caption, TextBox edit, int top)
        {
            Controls.Add(new Label {Text = caption, Location = new Point(12, top + 3), AutoSize = true});
            edit.Location = new Point(90, top);
            edit.Width = 228;
            Controls.Add(edit);
        }

        private void OkClick(object sender, EventArgs e)
        {
            string server = Settings.Default.Server, user = Settings.Default.User, password = Settings.Default.Password;
            Settings.Default.Server = serverEdit.Text.Trim();
            Settings.Default.User = userEdit.Text.Trim();
            Settings.Default.Password = passwordEdit.Text;
            if (AuthClient.ano())
            {
                DialogResult = DialogResult.OK;
                return;
            }
            Settings.Default.Server = server;
            Settings.Default.User = user;
            Settings.Default.Password = password;
        }
    }
}
