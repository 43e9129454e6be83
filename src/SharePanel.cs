using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;

#region Public Classes

public sealed class SharePanel : XtraUserControl
{
    #region Private Fields

    private ShareChangedHandler shareChanged = null;
    private System.Action<OptionsForm.OptionsTab> selectionCallback = null;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private ImageList imageList1;
    private CheckButton checkButton1;
    private CheckButton checkButton2;
    private CheckButton checkButton3;
    private Panel checkButton3Underline;
    private Panel checkButton2Underline;
    private Panel checkButton1Underline;

    #endregion Private Fields

    #region Public Events

    public delegate void ShareChangedHandler();

    #endregion Public Events

    #region Public Constructors

    public SharePanel()
    {
        InitializeComponent();
    }

    #endregion Public Constructors

    #region Public Methods

    public void AddShareChangedHandler(ShareChangedHandler handler)
    {
        ShareChangedHandler current = shareChanged;
        ShareChangedHandler previous;
        do
        {
            previous = current;
            ShareChangedHandler combined = (ShareChangedHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref shareChanged, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveShareChangedHandler(ShareChangedHandler handler)
    {
        ShareChangedHandler current = shareChanged;
        ShareChangedHandler previous;
        do
        {
            previous = current;
            ShareChangedHandler remaining = (ShareChangedHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref shareChanged, remaining, previous);
        }
        while (current != previous);
    }

    internal void SetSelectionCallback(System.Action<OptionsForm.OptionsTab> callback)
    {
        try
        {
            selectionCallback = callback;
        }
        catch (Exception)
        {
        }
    }

    public bool AnyShareSelected()
    {
        return (checkButton1.Checked ||
            checkButton3.Checked ||
            checkButton2.Checked);
    }

    public bool IsFacebookSelected()
    {
        return checkButton3.Checked;
    }

    public bool IsPlainSelected()
    {
        return checkButton1.Checked;
    }

    public bool IsTwitterSelected()
    {
        return checkButton2.Checked;
    }

    #endregion Public Methods

    #region Private Methods

    private void ShareButtonCheckedChanged(object e, EventArgs f)
    {
        try
        {
            CheckButton button = e as CheckButton;

            switch (button.Name)
            {
                case "checkButton3":
                    UiChange(button.Checked, checkButton3Underline);
                    break;
                case "checkButton2":
                    if (button.Checked)
                    {
                        PromptConnect(Periscope.Properties.Settings.Default.val1, "Twitter");
                    }
                    UiChange(button.Checked, checkButton2Underline);
                    break;
                case "checkButton1":
                    if (button.Checked)
                    {
                        PromptConnect(Periscope.Properties.Settings.Default.fbtoken, "Facebook");
                    }
                    UiChange(button.Checked, checkButton1Underline);
                    break;
            }

            if (shareChanged != null)
            {
                shareChanged();
            }
        }
        catch (Exception)
        {
        }
    }

    private void PromptConnect(string token, string service)
    {
        try
        {
            if (string.IsNullOrEmpty(token))
            {
                DialogResult result = XtraMessageBox.Show(string.Format("Clicking [Yes] will allow you to connect with your {0} account via a web authentication process to automatically share what you're listening too", service), "Connect Account", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.Yes && selectionCallback != null)
                {
                    selectionCallback(OptionsForm.OptionsTab.Sharing);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void UiChange(bool state, Panel panel)
    {
        try
        {
            if (state)
            {
                panel.BackColor = Color.LightGreen;
            }
            else
            {
                panel.BackColor = Color.Transparent;
            }
        }
        catch (Exception)
        {
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharePanel));
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.checkButton3Underline = new System.Windows.Forms.Panel();
        this.checkButton2Underline = new System.Windows.Forms.Panel();
        this.checkButton1 = new DevExpress.XtraEditors.CheckButton();
        this.imageList1 = new System.Windows.Forms.ImageList(this.components);
        this.checkButton2 = new DevExpress.XtraEditors.CheckButton();
        this.checkButton3 = new DevExpress.XtraEditors.CheckButton();
        this.checkButton1Underline = new System.Windows.Forms.Panel();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 3;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
        this.tableLayoutPanel1.Controls.Add(this.checkButton3Underline, 2, 1);
        this.tableLayoutPanel1.Controls.Add(this.checkButton2Underline, 1, 1);
        this.tableLayoutPanel1.Controls.Add(this.checkButton1, 2, 0);
        this.tableLayoutPanel1.Controls.Add(this.checkButton2, 1, 0);
        this.tableLayoutPanel1.Controls.Add(this.checkButton3, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.checkButton1Underline, 0, 1);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 2;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(215, 70);
        this.tableLayoutPanel1.TabIndex = 0;
        // 
        // checkButton3Underline
        // 
        this.checkButton3Underline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton3Underline.Location = new System.Drawing.Point(153, 63);
        this.checkButton3Underline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.checkButton3Underline.Name = "checkButton3Underline";
        this.checkButton3Underline.Size = new System.Drawing.Size(52, 4);
        this.checkButton3Underline.TabIndex = 5;
        // 
        // checkButton2Underline
        // 
        this.checkButton2Underline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton2Underline.Location = new System.Drawing.Point(82, 63);
        this.checkButton2Underline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.checkButton2Underline.Name = "checkButton2Underline";
        this.checkButton2Underline.Size = new System.Drawing.Size(50, 4);
        this.checkButton2Underline.TabIndex = 4;
        // 
        // checkButton1
        // 
        this.checkButton1.AllowFocus = false;
        this.checkButton1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton1.ImageIndex = 1;
        this.checkButton1.ImageList = this.imageList1;
        this.checkButton1.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.checkButton1.Location = new System.Drawing.Point(145, 3);
        this.checkButton1.Name = "checkButton3";
        this.checkButton1.Size = new System.Drawing.Size(67, 54);
        this.checkButton1.TabIndex = 2;
        this.checkButton1.Text = "Scrobble";
        this.checkButton1.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
        // 
        // imageList1
        // 
        this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
        this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
        this.imageList1.Images.SetKeyName(0, "$bPeriscope.Icons.iconmonstr-facebook-icon-16.ico");
        this.imageList1.Images.SetKeyName(1, "iconmonstr-lastfm-icon-16.ico");
        this.imageList1.Images.SetKeyName(2, "iconmonstr-twitter-icon-16.ico");
        this.imageList1.Images.SetKeyName(3, "iconmonstr-chat-icon-16.ico");
        // 
        // checkButton2
        // 
        this.checkButton2.AllowFocus = false;
        this.checkButton2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton2.ImageIndex = 2;
        this.checkButton2.ImageList = this.imageList1;
        this.checkButton2.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.checkButton2.Location = new System.Drawing.Point(74, 3);
        this.checkButton2.Name = "checkButton2";
        this.checkButton2.Size = new System.Drawing.Size(65, 54);
        this.checkButton2.TabIndex = 1;
        this.checkButton2.Text = "Tweet";
        this.checkButton2.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
        // 
        // checkButton3
        // 
        this.checkButton3.AllowFocus = false;
        this.checkButton3.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton3.ImageIndex = 3;
        this.checkButton3.ImageList = this.imageList1;
        this.checkButton3.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.checkButton3.Location = new System.Drawing.Point(3, 3);
        this.checkButton3.Name = "checkButton1";
        this.checkButton3.Size = new System.Drawing.Size(65, 54);
        this.checkButton3.TabIndex = 0;
        this.checkButton3.Text = "Status";
        this.checkButton3.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
        // 
        // checkButton1Underline
        // 
        this.checkButton1Underline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.checkButton1Underline.Location = new System.Drawing.Point(11, 63);
        this.checkButton1Underline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.checkButton1Underline.Name = "checkButton3Underline";
        this.checkButton1Underline.Size = new System.Drawing.Size(50, 4);
        this.checkButton1Underline.TabIndex = 3;
        // 
        // SharePanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanel1);
        this.Name = "SharePanel";
        this.Size = new System.Drawing.Size(215, 70);
        this.tableLayoutPanel1.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    #endregion Private Methods
}

#endregion Public Classes
