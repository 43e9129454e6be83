using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;

/// <summary>
/// Help > About: the program's name and version, closed by OK.
/// </summary>
internal sealed class AboutDialog : XtraForm
{
    public AboutDialog()
    {
        Version version = Assembly.GetExecutingAssembly().GetName().Version;
        LabelControl nameLabel = new LabelControl();
        nameLabel.Appearance.Font = new Font("Tahoma", 12F, FontStyle.Bold);
        nameLabel.Location = new Point(20, 20);
        nameLabel.Text = string.Format("Periscope v{0}.{1}", version.Major, version.Build);
        LabelControl versionLabel = new LabelControl();
        versionLabel.Location = new Point(20, 52);
        versionLabel.Text = "Version " + version;
        SimpleButton okButton = new SimpleButton();
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(187, 80);
        okButton.Size = new Size(75, 23);
        okButton.Text = "OK";
        // Enter presses OK, and its DialogResult closes the dialog when it is shown modally.
        AcceptButton = okButton;
        ClientSize = new Size(274, 115);
        Controls.Add(nameLabel);
        Controls.Add(versionLabel);
        Controls.Add(okButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        // CenterParent takes effect when the dialog is shown with an owner.
        StartPosition = FormStartPosition.CenterParent;
        Text = "About Periscope";
    }
}
