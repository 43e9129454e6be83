using System;
using DevExpress.XtraEditors;
using Periscope;

public sealed class ShareControl : XtraUserControl {
    System.ComponentModel.IContainer components;
    DevExpress.XtraEditors.PopupContainerEdit sharePopupEdit;
    DevExpress.XtraEditors.PopupContainerControl sharePopup;
    SharePanel sharePanel;
    DevExpress.XtraEditors.MemoEdit messageEdit;
    DevExpress.XtraEditors.SimpleButton sendButton;
    DevExpress.XtraEditors.SimpleButton optionsButton;

    public ShareControl() {
        InitializeComponent();
    }

    void OnOptionsButtonClick( object sender, EventArgs e ) {
        try {
            MainForm form = this.ParentForm as MainForm;
            sharePanel.SetSelectionCallback( form.ShowOptions );
            this.sharePopupEdit.ShowPopup();
        } catch ( Exception ) {}

    }

    void UpdateSendButton() {
        try {
            sendButton.Enabled = sharePanel.AnyShareSelected();
        } catch ( Exception ) {}
    }

    void OnSendButtonClick( object sender, EventArgs e ) {
        try {
            Song song = PlaybackBar.GetCurrentSong();
            if ( sharePanel.IsFacebookSelected() ) {
                FacebookService.GetInstance().PostSongToFacebook( song, messageEdit.Text );
            }
            if ( this.sharePanel.IsTwitterSelected() ) {
                TwitterSharer.GetInstance().PostSongAsync( song );
            }
            if ( this.sharePanel.IsScrobbleSelected() ) {
                AppEvents.Scrobble( song );
            }
        } catch ( Exception ) {} finally {
            this.sharePopupEdit.ClosePopup();
        }
    }

    void OnSharePopupClosed( object sender, DevExpress.XtraEditors.Controls.ClosedEventArgs e ) {
        try {
            this.messageEdit.Text = null;
        } catch ( Exception ) {}

    }
    protected override void Dispose( bool disposing ) {
        if ( disposing && components != null ) {
            components.Dispose();
        }
        base.Dispose( disposing );
    }
    void InitializeComponent() {
        this.sharePopupEdit = new DevExpress.XtraEditors.PopupContainerEdit();
        sharePopup = new DevExpress.XtraEditors.PopupContainerControl();
        messageEdit = new DevExpress.XtraEditors.MemoEdit();
        sendButton = new DevExpress.XtraEditors.SimpleButton();
        optionsButton = new DevExpress.XtraEditors.SimpleButton();
        sharePanel = new SharePanel();
        ( (System.ComponentModel.ISupportInitialize)( this.sharePopupEdit.Properties ) ).BeginInit();
        ( (System.ComponentModel.ISupportInitialize)( this.sharePopup ) ).BeginInit();
        sharePopup.SuspendLayout();
        ( (System.ComponentModel.ISupportInitialize)( this.messageEdit.Properties ) ).BeginInit();
        SuspendLayout();
        // 
        // twitterHelper1
        // 
        this.sharePopupEdit.EditValue = string.Empty;
        this.sharePopupEdit.Location = new System.Drawing.Point( 0, 15 );
        this.sharePopupEdit.Name = "twitterHelper1";
        this.sharePopupEdit.Properties.AllowFocused = false;
        this.sharePopupEdit.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
        this.sharePopupEdit.Properties.Appearance.Options.UseBackColor = true;
        this.sharePopupEdit.Properties.PopupControl = sharePopup;
        this.sharePopupEdit.Properties.PopupSizeable = false;
        this.sharePopupEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
        this.sharePopupEdit.Size = new System.Drawing.Size( 34, 10 );
        this.sharePopupEdit.TabIndex = 9;
        // 
        // twitterHelper1
        // 
        this.sharePopupEdit.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler( this.OnSharePopupClosed );
        // 
        // popupContainerControl1
        // 
        sharePopup.Controls.Add( sharePanel );
        sharePopup.Controls.Add( messageEdit );
        sharePopup.Controls.Add( sendButton );
        sharePopup.Location = new System.Drawing.Point( 8, 105 );
        sharePopup.Name = "popupContainerControl1";
        sharePopup.Size = new System.Drawing.Size( 226, 175 );
        sharePopup.TabIndex = 10;
        //
        // MessageBox
        // 
        messageEdit.Location = new System.Drawing.Point( 5, 77 );
        messageEdit.Name = "MessageBox";
        this.messageEdit.Properties.Appearance.Font = new System.Drawing.Font( "Segoe UI Light", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
        this.messageEdit.Properties.Appearance.Options.UseFont = true;
        this.messageEdit.Properties.MaxLength = 75;
        this.messageEdit.Properties.NullValuePrompt = "Edit Message Before Sending";
        this.messageEdit.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
        messageEdit.Size = new System.Drawing.Size( 215, 54 );
        messageEdit.TabIndex = 3;
        // 
        // sendButton
        // 
        sendButton.Enabled = false;
        sendButton.Location = new System.Drawing.Point( 138, 137 );
        sendButton.Name = "sendButton";
        sendButton.Size = new System.Drawing.Size( 82, 31 );
        sendButton.TabIndex = 1;
        sendButton.Text = "Send";
        sendButton.Click += new System.EventHandler( this.OnSendButtonClick );
        // 
        // gtmsbutton
        // 
        optionsButton.AllowFocus = false;
        optionsButton.Appearance.BackColor = System.Drawing.Color.Transparent;
        optionsButton.Appearance.Options.UseBackColor = true;
        optionsButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.UltraFlat;
        optionsButton.Image = IconResources.GetTwitterImage();
        optionsButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
        optionsButton.Location = new System.Drawing.Point( 0, 0 );
        optionsButton.Name = "gtmsbutton";
        optionsButton.Size = new System.Drawing.Size( 32, 32 );
        optionsButton.TabIndex = 11;
        optionsButton.ToolTip = "Click for Options";
        optionsButton.Click += new System.EventHandler( this.OnOptionsButtonClick );
        // 
        // twitterConnectionControl1
        // 
        sharePanel.Location = new System.Drawing.Point( 5, 5 );
        sharePanel.Name = "twitterConnectionControl1";
        sharePanel.Size = new System.Drawing.Size( 215, 70 );
        sharePanel.TabIndex = 4;
        this.sharePanel.AddShareChangedHandler( new SharePanel.ShareChangedHandler( this.UpdateSendButton ) );
        // 
        // TwitterBar
        // 
        this.Appearance.BackColor = System.Drawing.Color.Transparent;
        this.Appearance.Options.UseBackColor = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add( optionsButton );
        this.Controls.Add( this.sharePopupEdit );
        this.Controls.Add( sharePopup );
        this.MinimumSize = new System.Drawing.Size( 32, 32 );
        this.Name = "TwitterBar";
        this.Size = new System.Drawing.Size( 32, 32 );
        ( (System.ComponentModel.ISupportInitialize)( this.sharePopupEdit.Properties ) ).EndInit();
        ( (System.ComponentModel.ISupportInitialize)( this.sharePopup ) ).EndInit();
        sharePopup.ResumeLayout( false );
        ( (System.ComponentModel.ISupportInitialize)( this.messageEdit.Properties ) ).EndInit();
        ResumeLayout( false );

    }
}
