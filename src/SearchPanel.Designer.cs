using DevExpress.XtraEditors;

public sealed partial class SearchPanel : XtraUserControl {
    System.ComponentModel.IContainer components;
    DevExpress.XtraEditors.PopupContainerEdit searchEdit;
    DevExpress.XtraEditors.PopupContainerControl searchPopup;
    DevExpress.XtraEditors.RadioGroup searchTypeGroup;

    public SearchPanel() {
        InitializeComponent();
    }

    protected override void Dispose( bool disposing ) {
        if ( disposing && components != null ) {
            components.Dispose();
        }
        base.Dispose( disposing );
    }
    private void InitializeComponent() {
        this.searchEdit = new DevExpress.XtraEditors.PopupContainerEdit();
        this.searchPopup = new DevExpress.XtraEditors.PopupContainerControl();
        this.searchTypeGroup = new DevExpress.XtraEditors.RadioGroup();
        ( (System.ComponentModel.ISupportInitialize)( this.searchEdit.Properties ) ).BeginInit();
        ( (System.ComponentModel.ISupportInitialize)( this.searchPopup ) ).BeginInit();
        this.searchPopup.SuspendLayout();
        ( (System.ComponentModel.ISupportInitialize)( this.searchTypeGroup.Properties ) ).BeginInit();
        this.SuspendLayout();
        // 
        // searchEdit
        // 
        this.searchEdit.Location = new System.Drawing.Point( 3, 3 );
        this.searchEdit.Name = "searchEdit";
        this.searchEdit.Properties.Appearance.ForeColor = System.Drawing.Color.Black;
        this.searchEdit.Properties.Appearance.Options.UseForeColor = true;
        this.searchEdit.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
        new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Up, "", -1, true, true, true, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), new DevExpress.Utils.SerializableAppearanceObject(), "", null, null, true),
        new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
        this.searchEdit.Properties.EditValueChangedDelay = 350;
        this.searchEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
        this.searchEdit.Properties.NullText = "Search Songs";
        this.searchEdit.Properties.NullValuePrompt = "Search Songs";
        this.searchEdit.Properties.NullValuePromptShowForEmptyValue = true;
        this.searchEdit.Properties.PopupControl = this.searchPopup;
        this.searchEdit.Properties.PopupSizeable = false;
        this.searchEdit.Properties.ShowPopupCloseButton = false;
        this.searchEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
        this.searchEdit.Size = new System.Drawing.Size( 175, 20 );
        this.searchEdit.TabIndex = 9;
        this.searchEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler( this.OnSearchButtonClick );
        this.searchEdit.EditValueChanged += new System.EventHandler( this.OnSearchTextChanged );
        this.searchEdit.KeyDown += new System.Windows.Forms.KeyEventHandler( this.OnSearchKeyDown );
        // 
        // popupContainerControl1
        // 
        this.searchPopup.Controls.Add( this.searchTypeGroup );
        this.searchPopup.Location = new System.Drawing.Point( 3, 29 );
        this.searchPopup.Name = "popupContainerControl1";
        this.searchPopup.Size = new System.Drawing.Size( 74, 105 );
        this.searchPopup.TabIndex = 10;
        // 
        // searchTypeGroup
        // 
        this.searchTypeGroup.Dock = System.Windows.Forms.DockStyle.Left;
        this.searchTypeGroup.EditValue = 2;
        this.searchTypeGroup.Location = new System.Drawing.Point( 0, 0 );
        this.searchTypeGroup.Margin = new System.Windows.Forms.Padding( 0 );
        this.searchTypeGroup.Name = "searchTypeGroup";
        this.searchTypeGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
        this.searchTypeGroup.Properties.Appearance.Options.UseBackColor = true;
        this.searchTypeGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        this.searchTypeGroup.Properties.Items.AddRange( new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
        new DevExpress.XtraEditors.Controls.RadioGroupItem(0, "Song"),
        new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Genre"),
		new DevExpress.XtraEditors.Controls.RadioGroupItem(3, "Camelot"),
        new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "Artist")} );
        this.searchTypeGroup.Size = new System.Drawing.Size( 82, 105 );
        this.searchTypeGroup.TabIndex = 9;
        this.searchTypeGroup.EditValueChanged += new System.EventHandler( this.OnSearchTypeChanged );
        // 
        // MusicSearchBar
        // 
        this.Appearance.BackColor = System.Drawing.Color.Transparent;
        this.Appearance.Options.UseBackColor = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add( this.searchPopup );
        this.Controls.Add( this.searchEdit );
        this.Name = "MusicSearchBar";
        this.Size = new System.Drawing.Size( 181, 26 );
        ( (System.ComponentModel.ISupportInitialize)( this.searchEdit.Properties ) ).EndInit();
        ( (System.ComponentModel.ISupportInitialize)( this.searchPopup ) ).EndInit();
        this.searchPopup.ResumeLayout( false );
        ( (System.ComponentModel.ISupportInitialize)( this.searchTypeGroup.Properties ) ).EndInit();
        this.ResumeLayout( false );

    }
}
