using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

/// <summary>
/// Dialog taking an email and a numeric serial, whose edits bind to the saved settings.
/// </summary>
public sealed class RegistrationForm : DevExpress.XtraEditors.XtraForm
{
   #region Methods (2)

  // Public Methods (1) 

  public RegistrationForm()
  {
    InitializeComponent();
    // Defaults to Cancel, so closing the dialog without a valid serial never reports OK.
    this.DialogResult = DialogResult.Cancel;
  }

  // Private Methods (1) 

  private void OnOkClick( object sender, EventArgs e )
  {
    errorLabel.Visible = false;
    LicenseChecker checker = new LicenseChecker();
    // The serial edit's mask allows only digits, but an empty text still reaches this check.
    bool isValid = checker.jy( serialEdit.Text );
    if ( isValid )
    {
      checker.aok( serialEdit.Text );
      // The bindings update settings on each keystroke, so Save writes the typed email and serial,
      // not only what aok stores.
      Periscope.Properties.Settings.Default.Save();
      this.DialogResult = DialogResult.OK;
      this.Close();
      return;
    }
    else
    {
      // An invalid serial keeps the dialog open and saves nothing.
      errorLabel.Visible = true;
    }
  }

  #endregion Methods

  #region Fields (7)

  private DevExpress.XtraEditors.SimpleButton okButton;
  private DevExpress.XtraEditors.TextEdit emailEdit;
  private DevExpress.XtraEditors.LabelControl emailLabel;
  private DevExpress.XtraEditors.LabelControl serialLabel;
  private DevExpress.XtraEditors.TextEdit serialEdit;
  private DevExpress.XtraEditors.LabelControl errorLabel;
  private IContainer components = null;

  #endregion Fields

  #region Methods (2)

  // Protected Methods (1) 

  protected override void Dispose( bool disposing )
  {
    if ( disposing && this.components != null )
    {
      this.components.Dispose();
    }
    base.Dispose( disposing );
  }

  // Private Methods (1) 

  private void InitializeComponent()
  {
    #region Control definition

    this.okButton = new DevExpress.XtraEditors.SimpleButton();
    this.emailEdit = new DevExpress.XtraEditors.TextEdit();
    this.emailLabel = new DevExpress.XtraEditors.LabelControl();
    this.serialLabel = new DevExpress.XtraEditors.LabelControl();
    this.serialEdit = new DevExpress.XtraEditors.TextEdit();
    this.errorLabel = new DevExpress.XtraEditors.LabelControl();
    ( (System.ComponentModel.ISupportInitialize)( this.emailEdit.Properties ) ).BeginInit();
    ( (System.ComponentModel.ISupportInitialize)( this.serialEdit.Properties ) ).BeginInit();
    this.SuspendLayout();

    #endregion Control definition

    #region okButton

    this.okButton.Anchor = ( (AnchorStyles)( AnchorStyles.Bottom | AnchorStyles.Right ) );
    this.okButton.Location = new System.Drawing.Point( 183, 88 );
    this.okButton.Name = "vx";
    this.okButton.Size = new System.Drawing.Size( 75, 23 );
    this.okButton.TabIndex = 0;
    this.okButton.Text = "ok";
    this.okButton.Click += new EventHandler( this.OnOkClick );

    #endregion okButton

    #region emailEdit

    this.emailEdit.DataBindings.Add( new Binding( "EditValue", Periscope.Properties.Settings.Default, "Email", true, DataSourceUpdateMode.OnPropertyChanged ) );
    this.emailEdit.EditValue = Periscope.Properties.Settings.Default.Email;
    this.emailEdit.Location = new Point( 62, 13 );
    this.emailEdit.Name = "vy";
    this.emailEdit.Properties.Appearance.Font = new Font( "Tahoma", 9.75F, ( (FontStyle)( FontStyle.Regular ) ), GraphicsUnit.Point, ( (byte)( 0 ) ) );
    this.emailEdit.Properties.Appearance.Options.UseFont = true;
    this.emailEdit.Size = new System.Drawing.Size( 196, 22 );
    this.emailEdit.TabIndex = 1;

    #endregion emailEdit

    #region emailLabel

    this.emailLabel.Appearance.Font = new Font( "Tahoma", 9.75F, ( (FontStyle)( FontStyle.Bold ) ), GraphicsUnit.Point, ( (byte)( 0 ) ) );
    this.emailLabel.Location = new Point( 19, 16 );
    this.emailLabel.Name = "vz";
    this.emailLabel.Size = new System.Drawing.Size( 37, 16 );
    this.emailLabel.TabIndex = 2;
    this.emailLabel.Text = "Email:";

    #endregion emailLabel

    #region serialLabel

    this.serialLabel.Appearance.Font = new Font( "Tahoma", 9.75F, ( (FontStyle)( FontStyle.Bold ) ), GraphicsUnit.Point, ( (byte)( 0 ) ) );
    this.serialLabel.Location = new Point( 19, 44 );
    this.serialLabel.Name = "wa";
    this.serialLabel.Size = new System.Drawing.Size( 29, 16 );
    this.serialLabel.TabIndex = 4;
    this.serialLabel.Text = "מס\':";

    #endregion serialLabel

    #region serialEdit

    this.serialEdit.DataBindings.Add( new Binding( "EditValue", Periscope.Properties.Settings.Default, "Serial", true, DataSourceUpdateMode.OnPropertyChanged ) );
    this.serialEdit.EditValue = Periscope.Properties.Settings.Default.Serial;
    this.serialEdit.Location = new Point( 62, 41 );
    this.serialEdit.Name = "wb";
    this.serialEdit.Properties.Appearance.Font = new Font( "Tahoma", 9.75F, ( (FontStyle)( FontStyle.Regular ) ), GraphicsUnit.Point, ( (byte)( 0 ) ) );
    this.serialEdit.Properties.Appearance.Options.UseFont = true;
    this.serialEdit.Properties.Mask.EditMask = "\\d+";
    this.serialEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
    this.serialEdit.Properties.Mask.ShowPlaceHolders = false;
    this.serialEdit.Size = new System.Drawing.Size( 196, 22 );
    this.serialEdit.TabIndex = 3;

    #endregion serialEdit

    #region errorLabel

    this.errorLabel.Appearance.Font = new Font( "Tahoma", 8.25F, ( (FontStyle)( FontStyle.Italic | FontStyle.Underline ) ), GraphicsUnit.Point, ( (byte)( 0 ) ) );
    this.errorLabel.Appearance.ForeColor = Color.Red;
    this.errorLabel.Location = new Point( 62, 69 );
    this.errorLabel.Name = "wc";
    this.errorLabel.Size = new Size( 185, 13 );
    this.errorLabel.TabIndex = 12;
    this.errorLabel.Text = "אמייל אפשר לשים גם ריק (אבל מה זה בריקים.";
    this.errorLabel.Visible = false;

    #endregion errorLabel

    #region RegistrationForm

    this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
    this.AutoScaleMode = AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size( 270, 117 );
    this.Controls.Add( this.errorLabel );
    this.Controls.Add( this.serialLabel );
    this.Controls.Add( this.serialEdit );
    this.Controls.Add( this.emailLabel );
    this.Controls.Add( this.emailEdit );
    this.Controls.Add( this.okButton );
    this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "bs";
    this.ShowInTaskbar = false;
    this.StartPosition = FormStartPosition.CenterScreen;
    this.Text = "פרטי משתמש:";
    ( (System.ComponentModel.ISupportInitialize)( this.emailEdit.Properties ) ).EndInit();
    ( (System.ComponentModel.ISupportInitialize)( this.serialEdit.Properties ) ).EndInit();
    this.ResumeLayout( false );
    this.PerformLayout();

    #endregion RegistrationForm
  }

  #endregion Methods
}
