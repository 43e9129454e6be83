/*
 * A row of three toggle buttons, Status, Tweet and Scrobble, through which the user picks where
 * the current song is shared. Under each button is a thin panel that turns light green while the
 * button is checked. All three buttons send CheckedChanged to one handler. That handler works out
 * which button changed from the control's Name, may offer to connect a missing account, updates
 * the underline and then raises the share-changed delegate. Other code reads the choice through
 * the Is...Selected and AnyShareSelected queries, and must call SetSelectionCallback before a Yes
 * answer to a connect prompt can lead anywhere.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;

#region Public Classes

public sealed class SharePanel : XtraUserControl
{
    #region Private Fields

    /// <summary>
    /// Multicast list of share-changed subscribers, null while there are none; only the
    /// compare-and-swap loops below replace it.
    /// </summary>
    private ShareChangedHandler shareChanged = null;
    /// <summary>
    /// Called with the Sharing tab when the user agrees to connect an account; while null, the
    /// connect prompt still shows but answering Yes does nothing.
    /// </summary>
    private System.Action<OptionsForm.OptionsTab> selectionCallback = null;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private ImageList imageList1;
    private CheckButton scrobbleButton;
    private CheckButton tweetButton;
    private CheckButton statusButton;
    private Panel scrobbleUnderline;
    private Panel tweetUnderline;
    private Panel statusUnderline;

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

    /// <summary>
    /// Delegates are immutable, so this builds a combined copy from a snapshot and publishes it
    /// only if the field still holds that snapshot. If another thread swapped the field in between,
    /// CompareExchange returns the newer value and the loop retries with it, so concurrent
    /// registrations are not lost.
    /// </summary>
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

    /// <summary>
    /// Same compare-and-swap retry as registration. Removing a handler that was never added leaves
    /// the list unchanged, and removing the last one sets the field back to null.
    /// </summary>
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

    /// <summary>
    /// Passing null turns off the jump to the options form after a Yes answer in PromptConnect.
    /// </summary>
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
        return (scrobbleButton.Checked ||
            statusButton.Checked ||
            tweetButton.Checked);
    }

    /// <summary>
    /// This reports the button labelled Status, which is the one whose connect prompt checks the
    /// fbtoken setting.
    /// </summary>
    public bool IsFacebookSelected()
    {
        return statusButton.Checked;
    }

    public bool IsScrobbleSelected()
    {
        return scrobbleButton.Checked;
    }

    public bool IsTwitterSelected()
    {
        return tweetButton.Checked;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Dispatch relies on the Names given in InitializeComponent: checkButton1 is statusButton,
    /// checkButton2 is tweetButton and checkButton3 is scrobbleButton. Renaming a control there
    /// stops its underline and prompt from working, yet the share-changed event is still raised.
    /// Any exception is swallowed.
    /// </summary>
    private void ShareButtonCheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckButton button = sender as CheckButton;

            switch (button.Name)
            {
                case "checkButton3":
                    UiChange(button.Checked, scrobbleUnderline);
                    break;
                case "checkButton2":
                    // The prompt is only considered when a button is turned on; unchecking just
                    // clears the underline.
                    if (button.Checked)
                    {
                        // val1 holds the encrypted access token that
                        // TwitterSharer.CompleteAuthorization stores, so an empty value means no
                        // Twitter account is linked yet.
                        PromptConnect(Periscope.Properties.Settings.Default.val1, "Twitter");
                    }
                    UiChange(button.Checked, tweetUnderline);
                    break;
                case "checkButton1":
                    if (button.Checked)
                    {
                        PromptConnect(Periscope.Properties.Settings.Default.fbtoken, "Facebook");
                    }
                    UiChange(button.Checked, statusUnderline);
                    break;
            }

            // The event is raised after the underline has been updated, so subscribers that query
            // the panel see the new state.
            if (shareChanged != null)
            {
                shareChanged();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The Yes/No dialog appears only when token is null or empty. The button stays checked
    /// whatever the user answers, so choosing No leaves a share selected that has no connected
    /// account.
    /// </summary>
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

    /// <summary>
    /// Checked shows a light green bar and unchecked makes the panel transparent, so the underline
    /// is the only visual cue for the selection.
    /// </summary>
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

    /// <summary>
    /// components owns imageList1, so disposing it releases the button icons.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The layout has three equal percentage columns for Status, Tweet and Scrobble, in that order.
    /// Row 0 fills the height with the buttons, and row 1 is a fixed 10-pixel strip holding the
    /// underline panels. The ImageIndex values 3, 2 and 1 refer to the keys set on imageList1.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharePanel));
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.scrobbleUnderline = new System.Windows.Forms.Panel();
        this.tweetUnderline = new System.Windows.Forms.Panel();
        this.scrobbleButton = new DevExpress.XtraEditors.CheckButton();
        this.imageList1 = new System.Windows.Forms.ImageList(this.components);
        this.tweetButton = new DevExpress.XtraEditors.CheckButton();
        this.statusButton = new DevExpress.XtraEditors.CheckButton();
        this.statusUnderline = new System.Windows.Forms.Panel();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 3;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
        this.tableLayoutPanel1.Controls.Add(this.scrobbleUnderline, 2, 1);
        this.tableLayoutPanel1.Controls.Add(this.tweetUnderline, 1, 1);
        this.tableLayoutPanel1.Controls.Add(this.scrobbleButton, 2, 0);
        this.tableLayoutPanel1.Controls.Add(this.tweetButton, 1, 0);
        this.tableLayoutPanel1.Controls.Add(this.statusButton, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.statusUnderline, 0, 1);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 2;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(215, 70);
        this.tableLayoutPanel1.TabIndex = 0;
        // 
        // scrobbleUnderline
        // 
        this.scrobbleUnderline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.scrobbleUnderline.Location = new System.Drawing.Point(153, 63);
        this.scrobbleUnderline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.scrobbleUnderline.Name = "checkButton3Underline";
        this.scrobbleUnderline.Size = new System.Drawing.Size(52, 4);
        this.scrobbleUnderline.TabIndex = 5;
        // 
        // tweetUnderline
        // 
        this.tweetUnderline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tweetUnderline.Location = new System.Drawing.Point(82, 63);
        this.tweetUnderline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.tweetUnderline.Name = "checkButton2Underline";
        this.tweetUnderline.Size = new System.Drawing.Size(50, 4);
        this.tweetUnderline.TabIndex = 4;
        // 
        // scrobbleButton
        // 
        this.scrobbleButton.AllowFocus = false;
        this.scrobbleButton.Dock = System.Windows.Forms.DockStyle.Fill;
        this.scrobbleButton.ImageIndex = 1;
        this.scrobbleButton.ImageList = this.imageList1;
        this.scrobbleButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.scrobbleButton.Location = new System.Drawing.Point(145, 3);
        this.scrobbleButton.Name = "checkButton3";
        this.scrobbleButton.Size = new System.Drawing.Size(67, 54);
        this.scrobbleButton.TabIndex = 2;
        this.scrobbleButton.Text = "Scrobble";
        this.scrobbleButton.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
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
        // tweetButton
        // 
        this.tweetButton.AllowFocus = false;
        this.tweetButton.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tweetButton.ImageIndex = 2;
        this.tweetButton.ImageList = this.imageList1;
        this.tweetButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.tweetButton.Location = new System.Drawing.Point(74, 3);
        this.tweetButton.Name = "checkButton2";
        this.tweetButton.Size = new System.Drawing.Size(65, 54);
        this.tweetButton.TabIndex = 1;
        this.tweetButton.Text = "Tweet";
        this.tweetButton.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
        // 
        // statusButton
        // 
        this.statusButton.AllowFocus = false;
        this.statusButton.Dock = System.Windows.Forms.DockStyle.Fill;
        this.statusButton.ImageIndex = 3;
        this.statusButton.ImageList = this.imageList1;
        this.statusButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopCenter;
        this.statusButton.Location = new System.Drawing.Point(3, 3);
        this.statusButton.Name = "checkButton1";
        this.statusButton.Size = new System.Drawing.Size(65, 54);
        this.statusButton.TabIndex = 0;
        this.statusButton.Text = "Status";
        this.statusButton.CheckedChanged += new System.EventHandler(this.ShareButtonCheckedChanged);
        // 
        // statusUnderline
        // 
        this.statusUnderline.Dock = System.Windows.Forms.DockStyle.Fill;
        this.statusUnderline.Location = new System.Drawing.Point(11, 63);
        this.statusUnderline.Margin = new System.Windows.Forms.Padding(11, 3, 10, 3);
        this.statusUnderline.Name = "checkButton3Underline";
        this.statusUnderline.Size = new System.Drawing.Size(50, 4);
        this.statusUnderline.TabIndex = 3;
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
