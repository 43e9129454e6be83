/*
 * Hosts the preferences window: skin and cover transparency, the song cache, social posting,
 * media-key shortcuts, update timeout and auto-update. Most controls are data-bound to
 * Settings.Default so edits go into the settings at once, and Settings.Default.Save runs only when
 * the form closes. Cache size is kept in step across a trackbar (percent of free disk space) and a
 * megabyte text box, both measured against the free space read on load. Skin and transparency
 * changes are sent out through two delegate fields that other code subscribes to with the Add and
 * Remove methods. Hotkey capture arrives through a handler registered on load and removed on
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraBars;
using DevExpress.XtraNavBar;
using DevExpress.XtraTab;
using NLog;
using Periscope.Properties;

public sealed partial class OptionsForm : XtraForm
{
    private IContainer components;
    private SimpleButton buttonClose;
    private XtraTabControl tabControl;
    private XtraTabPage skinsTabPage;
    private LabelControl labelTransparency;
    private TrackBarControl trackbarTransparency;
    private ListBoxControl listboxSkins;
    private XtraTabPage systemTrayTabPage;
    private LabelControl labelPathNotFound;
    private SimpleButton buttonShow;
    private CheckEdit checkboxEnable;
    private XtraTabPage notificationsTabPage;
    private PanelControl panelTrayOptions;
    private LabelControl labelIconDisplay;
    private RadioGroup radioGroupDisplay;
    private PanelControl panelCache;
    private LabelControl labelCacheMB;
    private TextEdit textCacheMB;
    private LabelControl labelCacheSize;
    private TrackBarControl trackbarCacheSize;
    private LabelControl labelCacheInfo;
    private LabelControl labelSkin;
    private PictureBox logoTwitter;
    private PictureBox logoLastfm;
    private LabelControl labelTrackbarMax;
    private LabelControl labelTrackbarMin;
    private LabelControl labelThresholdValue;
    private TrackBarControl trackbarSocialThreshold;
    private SimpleButton buttonAuthTwitter;
    private SimpleButton buttonApplyPin;
    private LabelControl labelPin;
    private TextEdit textPin;
    private XtraTabPage updatesTabPage;
    private GroupControl groupTimeout;
    private SpinEdit spinTimeout;
    private LabelControl labelTimeout;
    private CheckEdit checkboxAutoTweet;
    private CheckEdit checkboxAutoScrobble;
    private DevExpress.Utils.ToolTipController toolTipController;
    private GroupControl groupAutoUpdate;
    private CheckEdit checkboxAutoUpdate;
    private XtraTabPage hotkeysTabPage;
    private GroupControl groupHotKeys;
    private LabelControl labelVolDown;
    private LabelControl labelVolUp;
    private LabelControl labelShuffle;
    private LabelControl labelPrevious;
    private LabelControl labelPause;
    private LabelControl labelMute;
    private LabelControl labelPlay;
    private PanelControl panelUI;
    private PanelControl panelSysTray;
    private PanelControl panelNotifications;
    private PanelControl panelHotKeys;
    private KeyCaptureBox keyCaptureBox;
    private LabelControl labelSkip;
    private ButtonEdit textPause;
    private ButtonEdit textPlay;
    private ButtonEdit textMute;
    private ButtonEdit textSkip;
    private ButtonEdit textPrevious;
    private ButtonEdit textShuffle;
    private ButtonEdit textVolUp;
    private ButtonEdit textVolDown;
    private PictureBox logoFacebook;
    private SimpleButton buttonAuthFacebook;
    private CheckEdit checkboxAutoStatus;
    private PanelControl panelBalloons;
    private CheckEdit checkboxMusicPopups;
    private PanelControl panelSocialMedia;
    /// <summary>
    /// Its messages are logged under the same name that InitializeComponent gives the form.
    /// </summary>
    private Logger logger = LogManager.GetLogger("ConfigurationWindow");
    private CoverTransparencyChangedHandler coverTransparencyChanged;
    private SkinChangedHandler skinChanged;
    /// <summary>
    /// Free bytes on the cache drive, read once in OptionsForm_Load; every MB-to-percent conversion
    /// uses it, so it does not follow later disk changes.
    /// </summary>
    private long availableFreeSpace;
    /// <summary>
    /// Re-entry guard: while true, trackbar changes do not rewrite the MB text, so a value set from
    /// the text does not loop back and overwrite what was typed.
    /// </summary>
    private bool updatingCacheControls;
    public OptionsForm()
    {
        this.InitializeComponent();
    }
    /// <summary>
    /// enabled gates the UI, tray and hotkey panels, while the notifications panel is switched on
    /// whatever the value. Only OptionsTab.Notifications selects a tab other than the first.
    /// </summary>
    internal OptionsForm(bool enabled, OptionsTab tab)
        : this()
    {
        this.panelUI.Enabled = enabled;
        this.panelSysTray.Enabled = enabled;
        this.panelNotifications.Enabled = true;
        this.panelHotKeys.Enabled = enabled;
        if (tab == OptionsTab.Notifications)
        {
            this.tabControl.SelectedTabPage = this.notificationsTabPage;
            return;
        }
        this.tabControl.SelectedTabPage = this.skinsTabPage;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the control tree. Bindings that use DataSourceUpdateMode.OnPropertyChanged write each
    /// edit into Settings.Default right away, and the trackbar and text box event hooks set here
    /// drive the cache-size sync.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(OptionsForm));
        this.buttonClose = new SimpleButton();
        this.tabControl = new XtraTabControl();
        this.skinsTabPage = new XtraTabPage();
        this.panelUI = new PanelControl();
        this.labelSkin = new LabelControl();
        this.listboxSkins = new ListBoxControl();
        this.labelTransparency = new LabelControl();
        this.trackbarTransparency = new TrackBarControl();
        this.systemTrayTabPage = new XtraTabPage();
        this.panelSysTray = new PanelControl();
        this.checkboxEnable = new CheckEdit();
        this.panelTrayOptions = new PanelControl();
        this.labelIconDisplay = new LabelControl();
        this.radioGroupDisplay = new RadioGroup();
        this.panelCache = new PanelControl();
        this.labelCacheMB = new LabelControl();
        this.textCacheMB = new TextEdit();
        this.labelCacheSize = new LabelControl();
        this.trackbarCacheSize = new TrackBarControl();
        this.labelCacheInfo = new LabelControl();
        this.buttonShow = new SimpleButton();
        this.labelPathNotFound = new LabelControl();
        this.notificationsTabPage = new XtraTabPage();
        this.panelNotifications = new PanelControl();
        this.panelBalloons = new PanelControl();
        this.checkboxMusicPopups = new CheckEdit();
        this.panelSocialMedia = new PanelControl();
        this.checkboxAutoStatus = new CheckEdit();
        this.buttonAuthFacebook = new SimpleButton();
        this.logoFacebook = new PictureBox();
        this.logoLastfm = new PictureBox();
        this.checkboxAutoTweet = new CheckEdit();
        this.checkboxAutoScrobble = new CheckEdit();
        this.buttonApplyPin = new SimpleButton();
        this.labelPin = new LabelControl();
        this.textPin = new TextEdit();
        this.buttonAuthTwitter = new SimpleButton();
        this.logoTwitter = new PictureBox();
        this.trackbarSocialThreshold = new TrackBarControl();
        this.labelThresholdValue = new LabelControl();
        this.labelTrackbarMin = new LabelControl();
        this.labelTrackbarMax = new LabelControl();
        this.hotkeysTabPage = new XtraTabPage();
        this.panelHotKeys = new PanelControl();
        this.groupHotKeys = new GroupControl();
        this.textPause = new ButtonEdit();
        this.textPlay = new ButtonEdit();
        this.labelSkip = new LabelControl();
        this.labelVolDown = new LabelControl();
        this.labelVolUp = new LabelControl();
        this.labelShuffle = new LabelControl();
        this.labelPrevious = new LabelControl();
        this.labelPause = new LabelControl();
        this.labelMute = new LabelControl();
        this.labelPlay = new LabelControl();
        this.keyCaptureBox = new KeyCaptureBox();
        this.textMute = new ButtonEdit();
        this.textSkip = new ButtonEdit();
        this.textPrevious = new ButtonEdit();
        this.textShuffle = new ButtonEdit();
        this.textVolUp = new ButtonEdit();
        this.textVolDown = new ButtonEdit();
        this.updatesTabPage = new XtraTabPage();
        this.groupAutoUpdate = new GroupControl();
        this.checkboxAutoUpdate = new CheckEdit();
        this.groupTimeout = new GroupControl();
        this.spinTimeout = new SpinEdit();
        this.labelTimeout = new LabelControl();
        this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
        ((ISupportInitialize)this.tabControl).BeginInit();
        this.tabControl.SuspendLayout();
        this.skinsTabPage.SuspendLayout();
        ((ISupportInitialize)this.panelUI).BeginInit();
        this.panelUI.SuspendLayout();
        ((ISupportInitialize)this.listboxSkins).BeginInit();
        ((ISupportInitialize)this.trackbarTransparency).BeginInit();
        ((ISupportInitialize)this.trackbarTransparency.Properties).BeginInit();
        this.systemTrayTabPage.SuspendLayout();
        ((ISupportInitialize)this.panelSysTray).BeginInit();
        this.panelSysTray.SuspendLayout();
        ((ISupportInitialize)this.checkboxEnable.Properties).BeginInit();
        ((ISupportInitialize)this.panelTrayOptions).BeginInit();
        this.panelTrayOptions.SuspendLayout();
        ((ISupportInitialize)this.radioGroupDisplay.Properties).BeginInit();
        ((ISupportInitialize)this.panelCache).BeginInit();
        this.panelCache.SuspendLayout();
        ((ISupportInitialize)this.textCacheMB.Properties).BeginInit();
        ((ISupportInitialize)this.trackbarCacheSize).BeginInit();
        ((ISupportInitialize)this.trackbarCacheSize.Properties).BeginInit();
        this.notificationsTabPage.SuspendLayout();
        ((ISupportInitialize)this.panelNotifications).BeginInit();
        this.panelNotifications.SuspendLayout();
        ((ISupportInitialize)this.panelBalloons).BeginInit();
        this.panelBalloons.SuspendLayout();
        ((ISupportInitialize)this.checkboxMusicPopups.Properties).BeginInit();
        ((ISupportInitialize)this.panelSocialMedia).BeginInit();
        this.panelSocialMedia.SuspendLayout();
        ((ISupportInitialize)this.checkboxAutoStatus.Properties).BeginInit();
        ((ISupportInitialize)this.logoFacebook).BeginInit();
        ((ISupportInitialize)this.logoLastfm).BeginInit();
        ((ISupportInitialize)this.checkboxAutoTweet.Properties).BeginInit();
        ((ISupportInitialize)this.checkboxAutoScrobble.Properties).BeginInit();
        ((ISupportInitialize)this.textPin.Properties).BeginInit();
        ((ISupportInitialize)this.logoTwitter).BeginInit();
        ((ISupportInitialize)this.trackbarSocialThreshold).BeginInit();
        ((ISupportInitialize)this.trackbarSocialThreshold.Properties).BeginInit();
        this.hotkeysTabPage.SuspendLayout();
        ((ISupportInitialize)this.panelHotKeys).BeginInit();
        this.panelHotKeys.SuspendLayout();
        ((ISupportInitialize)this.groupHotKeys).BeginInit();
        this.groupHotKeys.SuspendLayout();
        ((ISupportInitialize)this.textPause.Properties).BeginInit();
        ((ISupportInitialize)this.textPlay.Properties).BeginInit();
        ((ISupportInitialize)this.textMute.Properties).BeginInit();
        ((ISupportInitialize)this.textSkip.Properties).BeginInit();
        ((ISupportInitialize)this.textPrevious.Properties).BeginInit();
        ((ISupportInitialize)this.textShuffle.Properties).BeginInit();
        ((ISupportInitialize)this.textVolUp.Properties).BeginInit();
        ((ISupportInitialize)this.textVolDown.Properties).BeginInit();
        this.updatesTabPage.SuspendLayout();
        ((ISupportInitialize)this.groupAutoUpdate).BeginInit();
        this.groupAutoUpdate.SuspendLayout();
        ((ISupportInitialize)this.checkboxAutoUpdate.Properties).BeginInit();
        ((ISupportInitialize)this.groupTimeout).BeginInit();
        this.groupTimeout.SuspendLayout();
        ((ISupportInitialize)this.spinTimeout.Properties).BeginInit();
        base.SuspendLayout();
        this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.buttonClose.Location = new global::System.Drawing.Point(319, 300);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new global::System.Drawing.Size(75, 23);
        this.buttonClose.TabIndex = 3;
        this.buttonClose.Text = "Close";
        this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
        this.tabControl.Location = new global::System.Drawing.Point(3, 12);
        this.tabControl.Name = "tabControl";
        this.tabControl.SelectedTabPage = this.skinsTabPage;
        this.tabControl.Size = new global::System.Drawing.Size(391, 279);
        this.tabControl.TabIndex = 5;
        XtraTabPageCollection tabPages = this.tabControl.TabPages;
        DevExpress.XtraTab.XtraTabPage[] pages = new DevExpress.XtraTab.XtraTabPage[5];
        pages[0] = this.skinsTabPage;
        pages[1] = this.systemTrayTabPage;
        pages[2] = this.notificationsTabPage;
        pages[3] = this.hotkeysTabPage;
        pages[4] = this.updatesTabPage;
        tabPages.AddRange(pages);
        this.skinsTabPage.Controls.Add(this.panelUI);
        this.skinsTabPage.Name = "skinsTabPage";
        this.skinsTabPage.Size = new global::System.Drawing.Size(385, 251);
        this.skinsTabPage.Text = "User Interface";
        this.panelUI.Appearance.BackColor = global::System.Drawing.Color.Transparent;
        this.panelUI.Appearance.Options.UseBackColor = true;
        this.panelUI.BorderStyle = global::DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        this.panelUI.Controls.Add(this.labelSkin);
        this.panelUI.Controls.Add(this.listboxSkins);
        this.panelUI.Controls.Add(this.labelTransparency);
        this.panelUI.Controls.Add(this.trackbarTransparency);
        this.panelUI.Dock = DockStyle.Fill;
        this.panelUI.Location = new global::System.Drawing.Point(0, 0);
        this.panelUI.Name = "panelUI";
        this.panelUI.Size = new global::System.Drawing.Size(385, 251);
        this.panelUI.TabIndex = 9;
        this.labelSkin.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
        this.labelSkin.Location = new global::System.Drawing.Point(6, 7);
        this.labelSkin.Name = "labelSkin";
        this.labelSkin.Size = new global::System.Drawing.Size(24, 13);
        this.labelSkin.TabIndex = 8;
        this.labelSkin.Text = "Skin:";
        this.listboxSkins.Location = new global::System.Drawing.Point(5, 20);
        this.listboxSkins.Name = "listbox";
        this.listboxSkins.Size = new global::System.Drawing.Size(214, 202);
        this.listboxSkins.TabIndex = 5;
        this.labelTransparency.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
        this.labelTransparency.Location = new global::System.Drawing.Point(225, 7);
        this.labelTransparency.Name = "labelTransparency";
        this.labelTransparency.Size = new global::System.Drawing.Size(104, 13);
        this.labelTransparency.TabIndex = 7;
        this.labelTransparency.Text = "Cover Transparency:";
        this.trackbarTransparency.DataBindings.Add(new Binding("EditValue", Settings.Default, "coverTransparency", true, DataSourceUpdateMode.OnPropertyChanged));
        this.trackbarTransparency.EditValue = 85;
        this.trackbarTransparency.Location = new global::System.Drawing.Point(225, 20);
        this.trackbarTransparency.Name = "trackbarTransparency";
        this.trackbarTransparency.Properties.LargeChange = 25;
        this.trackbarTransparency.Properties.Maximum = 100;
        this.trackbarTransparency.Properties.Orientation = global::System.Windows.Forms.Orientation.Vertical;
        this.trackbarTransparency.Properties.SmallChange = 5;
        this.trackbarTransparency.Properties.TickFrequency = 5;
        this.trackbarTransparency.Size = new global::System.Drawing.Size(45, 202);
        this.trackbarTransparency.TabIndex = 6;
        this.trackbarTransparency.Value = Settings.Default.coverTransparency;
        this.trackbarTransparency.EditValueChanged += new EventHandler(this.trackbarTransparency_EditValueChanged);
        this.systemTrayTabPage.Controls.Add(this.panelSysTray);
        this.systemTrayTabPage.Name = "systemTrayPage";
        this.systemTrayTabPage.Size = new global::System.Drawing.Size(385, 251);
        this.systemTrayTabPage.Text = "System Tray";
        this.panelSysTray.BorderStyle = global::DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        this.panelSysTray.Controls.Add(this.checkboxEnable);
        this.panelSysTray.Controls.Add(this.panelTrayOptions);
        this.panelSysTray.Controls.Add(this.buttonShow);
        this.panelSysTray.Controls.Add(this.labelPathNotFound);
        this.panelSysTray.Dock = DockStyle.Fill;
        this.panelSysTray.Location = new global::System.Drawing.Point(0, 0);
        this.panelSysTray.Name = "panelSysTray";
        this.panelSysTray.Size = new global::System.Drawing.Size(385, 251);
        this.panelSysTray.TabIndex = 12;
        this.checkboxEnable.EditValue = true;
        this.checkboxEnable.Location = new global::System.Drawing.Point(8, 14);
        this.checkboxEnable.Name = "checkBoxEnable";
        this.checkboxEnable.Properties.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
        this.checkboxEnable.Properties.Appearance.Options.UseFont = true;
        this.checkboxEnable.Properties.Caption = "Enable";
        this.checkboxEnable.Size = new global::System.Drawing.Size(139, 19);
        this.checkboxEnable.TabIndex = 7;
        this.checkboxEnable.CheckedChanged += new EventHandler(this.checkboxEnable_CheckedChanged);
        this.panelTrayOptions.Anchor = AnchorStyles.Left;
        this.panelTrayOptions.BorderStyle = global::DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        this.panelTrayOptions.Controls.Add(this.labelIconDisplay);
        this.panelTrayOptions.Controls.Add(this.radioGroupDisplay);
        this.panelTrayOptions.Controls.Add(this.panelCache);
        this.panelTrayOptions.Controls.Add(this.labelCacheInfo);
        this.panelTrayOptions.Location = new global::System.Drawing.Point(9, 80);
        this.panelTrayOptions.Name = "panelSysTray";
        this.panelTrayOptions.Size = new global::System.Drawing.Size(257, 158);
        this.panelTrayOptions.TabIndex = 11;
        this.labelIconDisplay.Location = new global::System.Drawing.Point(11, 102);
        this.labelIconDisplay.Name = "labelIconDisplay";
        this.labelIconDisplay.Size = new global::System.Drawing.Size(78, 13);
        this.labelIconDisplay.TabIndex = 11;
        this.labelIconDisplay.Text = "Display Options:";
        this.labelIconDisplay.ToolTip = "Choose how you'd like the tray icon to be show and updated.";
        this.radioGroupDisplay.EditValue = 0;
        this.radioGroupDisplay.Location = new global::System.Drawing.Point(92, 100);
        this.radioGroupDisplay.Name = "radioGroup";
        this.radioGroupDisplay.Properties.Appearance.BackColor = global::System.Drawing.Color.Transparent;
        this.radioGroupDisplay.Properties.Appearance.Options.UseBackColor = true;
        this.radioGroupDisplay.Properties.Items.AddRange(new global::DevExpress.XtraEditors.Controls.RadioGroupItem[] { new global::DevExpress.XtraEditors.Controls.RadioGroupItem(0, "Exe Icon"), new global::DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Album Art") });
        this.radioGroupDisplay.Size = new global::System.Drawing.Size(157, 54);
        this.radioGroupDisplay.TabIndex = 10;
        this.radioGroupDisplay.SelectedIndexChanged += new EventHandler(this.radioGroupDisplay_SelectedIndexChanged);
        this.panelCache.Controls.Add(this.labelCacheMB);
        this.panelCache.Controls.Add(this.textCacheMB);
        this.panelCache.Controls.Add(this.labelCacheSize);
        this.panelCache.Controls.Add(this.trackbarCacheSize);
        this.panelCache.Location = new global::System.Drawing.Point(6, 23);
        this.panelCache.Name = "panelOverlay";
        this.panelCache.Size = new global::System.Drawing.Size(243, 61);
        this.panelCache.TabIndex = 9;
        this.labelCacheMB.Location = new global::System.Drawing.Point(162, 40);
        this.labelCacheMB.Name = "labelOverlayMB";
        this.labelCacheMB.Size = new global::System.Drawing.Size(14, 13);
        this.labelCacheMB.TabIndex = 7;
        this.labelCacheMB.Text = "MB";
        this.textCacheMB.Location = new global::System.Drawing.Point(86, 36);
        this.textCacheMB.Name = "textOverlayCacheMB";
        this.textCacheMB.Properties.EditValueChangedDelay = 300;
        this.textCacheMB.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
        this.textCacheMB.Size = new global::System.Drawing.Size(70, 20);
        this.textCacheMB.TabIndex = 6;
        this.textCacheMB.Validating += new global::System.ComponentModel.CancelEventHandler(this.textCacheMB_Validating);
        this.labelCacheSize.Location = new global::System.Drawing.Point(5, 39);
        this.labelCacheSize.Name = "labelOverlayCache";
        this.labelCacheSize.Size = new global::System.Drawing.Size(75, 13);
        this.labelCacheSize.TabIndex = 5;
        this.labelCacheSize.Text = "Max Cache Size:";
        this.trackbarCacheSize.EditValue = null;
        this.trackbarCacheSize.Location = new global::System.Drawing.Point(5, 5);
        this.trackbarCacheSize.Name = "trackbarCacheSize";
        this.trackbarCacheSize.Properties.AutoSize = false;
        this.trackbarCacheSize.Properties.LargeChange = 10;
        this.trackbarCacheSize.Properties.Maximum = 100;
        this.trackbarCacheSize.Properties.TickFrequency = 10;
        this.trackbarCacheSize.Size = new global::System.Drawing.Size(206, 28);
        this.trackbarCacheSize.TabIndex = 4;
        this.trackbarCacheSize.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.trackbarCacheSize_EditValueChanging);
        this.labelCacheInfo.Location = new global::System.Drawing.Point(6, 4);
        this.labelCacheInfo.Name = "labelOverlayCacheInfo";
        this.labelCacheInfo.Size = new global::System.Drawing.Size(100, 13);
        this.labelCacheInfo.TabIndex = 8;
        this.labelCacheInfo.Text = "labelOverlayCacheInfo";
        this.buttonShow.Location = new global::System.Drawing.Point(153, 10);
        this.buttonShow.Name = "buttonShow";
        this.buttonShow.Size = new global::System.Drawing.Size(75, 23);
        this.buttonShow.TabIndex = 8;
        this.buttonShow.Text = "Show Now";
        this.buttonShow.Click += new EventHandler(this.buttonShow_Click);
        this.labelPathNotFound.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
        this.labelPathNotFound.Appearance.ForeColor = global::System.Drawing.Color.Red;
        this.labelPathNotFound.Location = new global::System.Drawing.Point(10, 39);
        this.labelPathNotFound.Name = "labelPathNotFound";
        this.labelPathNotFound.Size = new global::System.Drawing.Size(257, 13);
        this.labelPathNotFound.TabIndex = 10;
        this.labelPathNotFound.Text = "Could not find your music, create or select a folder.";
        this.notificationsTabPage.Controls.Add(this.panelNotifications);
        this.notificationsTabPage.Name = "notificationsTabPage";
        this.notificationsTabPage.Size = new global::System.Drawing.Size(385, 251);
        this.notificationsTabPage.Text = "Notifications";
        this.panelNotifications.BorderStyle = BorderStyles.NoBorder;
        this.panelNotifications.Controls.Add(this.panelBalloons);
        this.panelNotifications.Controls.Add(this.panelSocialMedia);
        this.panelNotifications.Controls.Add(this.trackbarSocialThreshold);
        this.panelNotifications.Controls.Add(this.labelThresholdValue);
        this.panelNotifications.Controls.Add(this.labelTrackbarMin);
        this.panelNotifications.Controls.Add(this.labelTrackbarMax);
        this.panelNotifications.Dock = DockStyle.Fill;
        this.panelNotifications.Location = new global::System.Drawing.Point(0, 0);
        this.panelNotifications.Name = "panel1";
        this.panelNotifications.Size = new global::System.Drawing.Size(385, 251);
        this.panelNotifications.TabIndex = 38;
        this.panelBalloons.Controls.Add(this.checkboxMusicPopups);
        this.panelBalloons.Location = new global::System.Drawing.Point(2, 172);
        this.panelBalloons.Name = "panelBalloons";
        this.panelBalloons.Size = new global::System.Drawing.Size(380, 23);
        this.panelBalloons.TabIndex = 43;
        this.checkboxMusicPopups.DataBindings.Add(new Binding("EditValue", Settings.Default, "showPopups", true, DataSourceUpdateMode.OnPropertyChanged));
        this.checkboxMusicPopups.EditValue = Settings.Default.showPopups;
        this.checkboxMusicPopups.Location = new global::System.Drawing.Point(7, 2);
        this.checkboxMusicPopups.Name = "checkboxMusicPopups";
        this.checkboxMusicPopups.Properties.Caption = "Show Tray Balloons";
        this.checkboxMusicPopups.Size = new global::System.Drawing.Size(152, 19);
        this.checkboxMusicPopups.TabIndex = 42;
        this.panelSocialMedia.Controls.Add(this.checkboxAutoStatus);
        this.panelSocialMedia.Controls.Add(this.buttonAuthFacebook);
        this.panelSocialMedia.Controls.Add(this.logoFacebook);
        this.panelSocialMedia.Controls.Add(this.logoLastfm);
        this.panelSocialMedia.Controls.Add(this.checkboxAutoTweet);
        this.panelSocialMedia.Controls.Add(this.checkboxAutoScrobble);
        this.panelSocialMedia.Controls.Add(this.buttonApplyPin);
        this.panelSocialMedia.Controls.Add(this.labelPin);
        this.panelSocialMedia.Controls.Add(this.textPin);
        this.panelSocialMedia.Controls.Add(this.buttonAuthTwitter);
        this.panelSocialMedia.Controls.Add(this.logoTwitter);
        this.panelSocialMedia.Location = new global::System.Drawing.Point(2, 3);
        this.panelSocialMedia.Name = "panelSocialMedia";
        this.panelSocialMedia.Size = new global::System.Drawing.Size(381, 167);
        this.panelSocialMedia.TabIndex = 42;
        this.checkboxAutoStatus.DataBindings.Add(new Binding("EditValue", Settings.Default, "autoPost", true, DataSourceUpdateMode.OnPropertyChanged));
        this.checkboxAutoStatus.EditValue = Settings.Default.autoPost;
        this.checkboxAutoStatus.Location = new global::System.Drawing.Point(287, 91);
        this.checkboxAutoStatus.Name = "checkboxAutoStatus";
        this.checkboxAutoStatus.Properties.Caption = "Post to Status";
        this.checkboxAutoStatus.Size = new global::System.Drawing.Size(92, 19);
        this.checkboxAutoStatus.TabIndex = 40;
        this.buttonAuthFacebook.Location = new global::System.Drawing.Point(290, 116);
        this.buttonAuthFacebook.Name = "buttonAuthFB";
        this.buttonAuthFacebook.Size = new global::System.Drawing.Size(89, 20);
        this.buttonAuthFacebook.TabIndex = 39;
        this.buttonAuthFacebook.Text = "Authenticate";
        this.buttonAuthFacebook.Click += new EventHandler(this.buttonAuthFacebook_Click);
        this.logoFacebook.Image = ((Image)IconResources.GetFacebookLogo());
        this.logoFacebook.Location = new global::System.Drawing.Point(305, 24);
        this.logoFacebook.Name = "logo_FB";
        this.logoFacebook.Size = new global::System.Drawing.Size(57, 57);
        this.logoFacebook.SizeMode = PictureBoxSizeMode.StretchImage;
        this.logoFacebook.TabIndex = 38;
        this.logoFacebook.TabStop = false;
        this.logoLastfm.Image = ((Image)IconResources.GetLastfmLogo());
        this.logoLastfm.Location = new global::System.Drawing.Point(9, 24);
        this.logoLastfm.Name = "logo_lfm";
        this.logoLastfm.Size = new global::System.Drawing.Size(57, 57);
        this.logoLastfm.TabIndex = 30;
        this.logoLastfm.TabStop = false;
        this.checkboxAutoTweet.DataBindings.Add(new Binding("EditValue", Settings.Default, "autoTweet", true, DataSourceUpdateMode.OnPropertyChanged));
        this.checkboxAutoTweet.EditValue = Settings.Default.autoTweet;
        this.checkboxAutoTweet.Location = new global::System.Drawing.Point(131, 91);
        this.checkboxAutoTweet.Name = "checkboxAutoTweet";
        this.checkboxAutoTweet.Properties.Caption = "Post to Tweet";
        this.checkboxAutoTweet.Size = new global::System.Drawing.Size(92, 19);
        this.checkboxAutoTweet.TabIndex = 37;
        this.checkboxAutoScrobble.DataBindings.Add(new Binding("EditValue", Settings.Default, "autoScrobble", true, DataSourceUpdateMode.OnPropertyChanged));
        this.checkboxAutoScrobble.EditValue = Settings.Default.autoScrobble;
        this.checkboxAutoScrobble.Location = new global::System.Drawing.Point(7, 91);
        this.checkboxAutoScrobble.Name = "checkboxAutoScrobble";
        this.checkboxAutoScrobble.Properties.Caption = "Auto Scrobble";
        this.checkboxAutoScrobble.Size = new global::System.Drawing.Size(92, 19);
        this.checkboxAutoScrobble.TabIndex = 36;
        this.buttonApplyPin.Location = new global::System.Drawing.Point(228, 140);
        this.buttonApplyPin.Name = "buttonToken";
        this.buttonApplyPin.Size = new global::System.Drawing.Size(37, 18);
        this.buttonApplyPin.TabIndex = 35;
        this.buttonApplyPin.Text = "Apply";
        this.buttonApplyPin.Click += new EventHandler(this.buttonApplyPin_Click);
        this.labelPin.Location = new global::System.Drawing.Point(131, 141);
        this.labelPin.Name = "labelTokenLabel";
        this.labelPin.Size = new global::System.Drawing.Size(17, 13);
        this.labelPin.TabIndex = 34;
        this.labelPin.Text = "PIN";
        this.textPin.Location = new global::System.Drawing.Point(156, 139);
        this.textPin.Name = "textTokenField";
        this.textPin.Size = new global::System.Drawing.Size(66, 20);
        this.textPin.TabIndex = 33;
        this.buttonAuthTwitter.Location = new global::System.Drawing.Point(133, 116);
        this.buttonAuthTwitter.Name = "buttonAuthTwitter";
        this.buttonAuthTwitter.Size = new global::System.Drawing.Size(132, 20);
        this.buttonAuthTwitter.TabIndex = 32;
        this.buttonAuthTwitter.Text = "Authenticate";
        this.buttonAuthTwitter.Click += new EventHandler(this.buttonAuthTwitter_Click);
        this.logoTwitter.Image = ((Image)resources.GetObject("ctrl_twt_logo.Image"));
        this.logoTwitter.Location = new global::System.Drawing.Point(161, 24);
        this.logoTwitter.Name = "logo_twt";
        this.logoTwitter.Size = new global::System.Drawing.Size(57, 57);
        this.logoTwitter.SizeMode = PictureBoxSizeMode.StretchImage;
        this.logoTwitter.TabIndex = 31;
        this.logoTwitter.TabStop = false;
        this.trackbarSocialThreshold.DataBindings.Add(new Binding("EditValue", Settings.Default, "socialMediaPercentage", true, DataSourceUpdateMode.OnPropertyChanged));
        this.trackbarSocialThreshold.EditValue = Settings.Default.socialMediaPercentage;
        this.trackbarSocialThreshold.Location = new global::System.Drawing.Point(67, 213);
        this.trackbarSocialThreshold.Name = "trackbarSocialThreshold";
        this.trackbarSocialThreshold.Properties.AutoSize = false;
        this.trackbarSocialThreshold.Properties.LargeChange = 25;
        this.trackbarSocialThreshold.Properties.Maximum = 100;
        this.trackbarSocialThreshold.Properties.SmallChange = 5;
        this.trackbarSocialThreshold.Properties.TickFrequency = 5;
        this.trackbarSocialThreshold.Size = new global::System.Drawing.Size(258, 24);
        this.trackbarSocialThreshold.TabIndex = 24;
        this.trackbarSocialThreshold.Value = 25;
        this.trackbarSocialThreshold.EditValueChanged += new EventHandler(this.trackbarSocialThreshold_EditValueChanged);
        this.labelThresholdValue.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.labelThresholdValue.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
        this.labelThresholdValue.AutoSizeMode = LabelAutoSizeMode.None;
        this.labelThresholdValue.Location = new global::System.Drawing.Point(3, 197);
        this.labelThresholdValue.Name = "labelThresholdValue";
        this.labelThresholdValue.Size = new global::System.Drawing.Size(380, 15);
        this.labelThresholdValue.TabIndex = 25;
        this.labelThresholdValue.Text = "?% of a song needs ?% played to post";
        this.labelTrackbarMin.Location = new global::System.Drawing.Point(52, 235);
        this.labelTrackbarMin.Name = "trackbarMin";
        this.labelTrackbarMin.Size = new global::System.Drawing.Size(17, 13);
        this.labelTrackbarMin.TabIndex = 26;
        this.labelTrackbarMin.Text = "10%";
        this.labelTrackbarMax.Location = new global::System.Drawing.Point(308, 235);
        this.labelTrackbarMax.Name = "trackbarMax";
        this.labelTrackbarMax.Size = new global::System.Drawing.Size(29, 13);
        this.labelTrackbarMax.TabIndex = 27;
        this.labelTrackbarMax.Text = "100%";
        this.hotkeysTabPage.Controls.Add(this.panelHotKeys);
        this.hotkeysTabPage.Name = "hotkeysTabPage";
        this.hotkeysTabPage.Size = new global::System.Drawing.Size(385, 251);
        this.hotkeysTabPage.Text = "Hot Keys";
        this.panelHotKeys.BorderStyle = BorderStyles.NoBorder;
        this.panelHotKeys.Controls.Add(this.groupHotKeys);
        this.panelHotKeys.Dock = DockStyle.Fill;
        this.panelHotKeys.Location = new global::System.Drawing.Point(0, 0);
        this.panelHotKeys.Name = "panelBackground";
        this.panelHotKeys.Size = new global::System.Drawing.Size(385, 251);
        this.panelHotKeys.TabIndex = 1;
        this.groupHotKeys.Controls.Add(this.textPause);
        this.groupHotKeys.Controls.Add(this.textPlay);
        this.groupHotKeys.Controls.Add(this.labelSkip);
        this.groupHotKeys.Controls.Add(this.labelVolDown);
        this.groupHotKeys.Controls.Add(this.labelVolUp);
        this.groupHotKeys.Controls.Add(this.labelShuffle);
        this.groupHotKeys.Controls.Add(this.labelPrevious);
        this.groupHotKeys.Controls.Add(this.labelPause);
        this.groupHotKeys.Controls.Add(this.labelMute);
        this.groupHotKeys.Controls.Add(this.labelPlay);
        this.groupHotKeys.Controls.Add(this.keyCaptureBox);
        this.groupHotKeys.Controls.Add(this.textMute);
        this.groupHotKeys.Controls.Add(this.textSkip);
        this.groupHotKeys.Controls.Add(this.textPrevious);
        this.groupHotKeys.Controls.Add(this.textShuffle);
        this.groupHotKeys.Controls.Add(this.textVolUp);
        this.groupHotKeys.Controls.Add(this.textVolDown);
        this.groupHotKeys.Location = new global::System.Drawing.Point(8, 12);
        this.groupHotKeys.Name = "groupControlHotKeys";
        this.groupHotKeys.Size = new global::System.Drawing.Size(374, 236);
        this.groupHotKeys.TabIndex = 0;
        this.groupHotKeys.Text = "Keyboard Key Shortcuts";
        this.textPause.DataBindings.Add(new Binding("EditValue", Settings.Default, "PauseShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textPause.EditValue = Settings.Default.PauseShortcut;
        this.textPause.Location = new global::System.Drawing.Point(104, 55);
        this.textPause.Name = "textPause";
        this.textPause.Properties.AllowFocused = false;
        this.textPause.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textPause.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textPause.Properties.NullValuePromptShowForEmptyValue = true;
        this.textPause.Size = new global::System.Drawing.Size(179, 20);
        this.textPause.TabIndex = 15;
        this.textPause.TabStop = false;
        this.textPause.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textPause.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textPlay.DataBindings.Add(new Binding("EditValue", Settings.Default, "PlayShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textPlay.EditValue = string.Empty;
        this.textPlay.Location = new global::System.Drawing.Point(104, 29);
        this.textPlay.Name = "textPlay";
        this.textPlay.Properties.AllowFocused = false;
        this.textPlay.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textPlay.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textPlay.Properties.NullValuePromptShowForEmptyValue = true;
        this.textPlay.Size = new global::System.Drawing.Size(179, 20);
        this.textPlay.TabIndex = 14;
        this.textPlay.TabStop = false;
        this.textPlay.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textPlay.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.labelSkip.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelSkip.Location = new global::System.Drawing.Point(14, 110);
        this.labelSkip.Name = "labelSkip";
        this.labelSkip.Size = new global::System.Drawing.Size(49, 13);
        this.labelSkip.TabIndex = 22;
        this.labelSkip.Text = "Skip Track";
        this.labelVolDown.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelVolDown.Location = new global::System.Drawing.Point(14, 213);
        this.labelVolDown.Name = "labelVolDown";
        this.labelVolDown.Size = new global::System.Drawing.Size(29, 13);
        this.labelVolDown.TabIndex = 12;
        this.labelVolDown.Text = "Vol. -";
        this.labelVolUp.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelVolUp.Location = new global::System.Drawing.Point(14, 188);
        this.labelVolUp.Name = "labelVolUp";
        this.labelVolUp.Size = new global::System.Drawing.Size(76, 13);
        this.labelVolUp.TabIndex = 10;
        this.labelVolUp.Text = "Increase Volume";
        this.labelShuffle.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelShuffle.Location = new global::System.Drawing.Point(14, 162);
        this.labelShuffle.Name = "labelShuffle";
        this.labelShuffle.Size = new global::System.Drawing.Size(60, 13);
        this.labelShuffle.TabIndex = 8;
        this.labelShuffle.Text = "Toggle Shuffle";
        this.labelPrevious.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelPrevious.Location = new global::System.Drawing.Point(14, 136);
        this.labelPrevious.Name = "labelPrevious";
        this.labelPrevious.Size = new global::System.Drawing.Size(80, 13);
        this.labelPrevious.TabIndex = 6;
        this.labelPrevious.Text = "Previous Track";
        this.labelPause.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelPause.Location = new global::System.Drawing.Point(14, 84);
        this.labelPause.Name = "labelPause";
        this.labelPause.Size = new global::System.Drawing.Size(24, 13);
        this.labelPause.TabIndex = 4;
        this.labelPause.Text = "Mute";
        this.labelMute.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelMute.Location = new global::System.Drawing.Point(14, 58);
        this.labelMute.Name = "labelMute";
        this.labelMute.Size = new global::System.Drawing.Size(34, 13);
        this.labelMute.TabIndex = 2;
        this.labelMute.Text = "Pause";
        this.labelPlay.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
        this.labelPlay.Location = new global::System.Drawing.Point(14, 32);
        this.labelPlay.Name = "labelPlay";
        this.labelPlay.Size = new global::System.Drawing.Size(24, 13);
        this.labelPlay.TabIndex = 0;
        this.labelPlay.Text = "Play";
        this.keyCaptureBox.Location = new global::System.Drawing.Point(270, 30);
        this.keyCaptureBox.Name = "timerMouseWheel";
        this.keyCaptureBox.Padding = new global::System.Windows.Forms.Padding(0, 0, 20, 0);
        this.keyCaptureBox.Size = new global::System.Drawing.Size(59, 41);
        this.keyCaptureBox.TabIndex = 21;
        this.keyCaptureBox.AddKeyCapturedHandler(new KeyCaptureBox.KeyCapturedHandler(this.OnPlayModeChanged));
        this.textMute.DataBindings.Add(new Binding("EditValue", Settings.Default, "MuteShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textMute.EditValue = string.Empty;
        this.textMute.Location = new global::System.Drawing.Point(104, 81);
        this.textMute.Name = "textMute";
        this.textMute.Properties.AllowFocused = false;
        this.textMute.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textMute.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textMute.Properties.NullValuePromptShowForEmptyValue = true;
        this.textMute.Size = new global::System.Drawing.Size(179, 20);
        this.textMute.TabIndex = 16;
        this.textMute.TabStop = false;
        this.textMute.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textMute.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textSkip.DataBindings.Add(new Binding("EditValue", Settings.Default, "SkipShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textSkip.EditValue = string.Empty;
        this.textSkip.Location = new global::System.Drawing.Point(104, 107);
        this.textSkip.Name = "textSkip";
        this.textSkip.Properties.AllowFocused = false;
        this.textSkip.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textSkip.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textSkip.Properties.NullValuePromptShowForEmptyValue = true;
        this.textSkip.Size = new global::System.Drawing.Size(179, 20);
        this.textSkip.TabIndex = 23;
        this.textSkip.TabStop = false;
        this.textSkip.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textSkip.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textPrevious.DataBindings.Add(new Binding("EditValue", Settings.Default, "PreviousShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textPrevious.EditValue = string.Empty;
        this.textPrevious.Location = new global::System.Drawing.Point(104, 133);
        this.textPrevious.Name = "textPrevious";
        this.textPrevious.Properties.AllowFocused = false;
        this.textPrevious.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textPrevious.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textPrevious.Properties.NullValuePromptShowForEmptyValue = true;
        this.textPrevious.Size = new global::System.Drawing.Size(179, 20);
        this.textPrevious.TabIndex = 17;
        this.textPrevious.TabStop = false;
        this.textPrevious.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textPrevious.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textShuffle.DataBindings.Add(new Binding("EditValue", Settings.Default, "ShuffleShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textShuffle.EditValue = string.Empty;
        this.textShuffle.Location = new global::System.Drawing.Point(104, 159);
        this.textShuffle.Name = "textShuffle";
        this.textShuffle.Properties.AllowFocused = false;
        this.textShuffle.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textShuffle.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textShuffle.Properties.NullValuePromptShowForEmptyValue = true;
        this.textShuffle.Size = new global::System.Drawing.Size(179, 20);
        this.textShuffle.TabIndex = 18;
        this.textShuffle.TabStop = false;
        this.textShuffle.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textShuffle.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textVolUp.DataBindings.Add(new Binding("EditValue", Settings.Default, "VolumeUpShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textVolUp.EditValue = string.Empty;
        this.textVolUp.Location = new global::System.Drawing.Point(104, 185);
        this.textVolUp.Name = "textVolUp";
        this.textVolUp.Properties.AllowFocused = false;
        this.textVolUp.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textVolUp.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textVolUp.Properties.NullValuePromptShowForEmptyValue = true;
        this.textVolUp.Size = new global::System.Drawing.Size(179, 20);
        this.textVolUp.TabIndex = 19;
        this.textVolUp.TabStop = false;
        this.textVolUp.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textVolUp.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.textVolDown.DataBindings.Add(new Binding("EditValue", Settings.Default, "VolumeDownShortcut", true, DataSourceUpdateMode.OnPropertyChanged));
        this.textVolDown.EditValue = string.Empty;
        this.textVolDown.Location = new global::System.Drawing.Point(104, 211);
        this.textVolDown.Name = "textVolDown";
        this.textVolDown.Properties.AllowFocused = false;
        this.textVolDown.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Right) });
        this.textVolDown.Properties.NullValuePrompt = "Enter New Shortcut";
        this.textVolDown.Properties.NullValuePromptShowForEmptyValue = true;
        this.textVolDown.Size = new global::System.Drawing.Size(179, 20);
        this.textVolDown.TabIndex = 20;
        this.textVolDown.TabStop = false;
        this.textVolDown.ButtonClick += new global::DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.shortcut_ButtonClick);
        this.textVolDown.KeyDown += new KeyEventHandler(this.shortcut_KeyDown);
        this.updatesTabPage.Controls.Add(this.groupAutoUpdate);
        this.updatesTabPage.Controls.Add(this.groupTimeout);
        this.updatesTabPage.Name = "updatesTabPage";
        this.updatesTabPage.Size = new global::System.Drawing.Size(385, 251);
        this.updatesTabPage.Text = "Application Updates";
        this.groupAutoUpdate.Controls.Add(this.checkboxAutoUpdate);
        this.groupAutoUpdate.Location = new global::System.Drawing.Point(8, 12);
        this.groupAutoUpdate.Name = "groupControlPatches";
        this.groupAutoUpdate.Size = new global::System.Drawing.Size(185, 52);
        this.groupAutoUpdate.TabIndex = 1;
        this.groupAutoUpdate.Text = "Automatic Update";
        this.checkboxAutoUpdate.DataBindings.Add(new Binding("EditValue", Settings.Default, "AutoUpdate", true, DataSourceUpdateMode.OnPropertyChanged));
        this.checkboxAutoUpdate.EditValue = Settings.Default.AutoUpdate;
        this.checkboxAutoUpdate.Location = new global::System.Drawing.Point(11, 24);
        this.checkboxAutoUpdate.Name = "checkboxAutoUpdate";
        this.checkboxAutoUpdate.Properties.Caption = "Automatically Update";
        this.checkboxAutoUpdate.Size = new global::System.Drawing.Size(169, 19);
        this.checkboxAutoUpdate.TabIndex = 0;
        this.groupTimeout.Controls.Add(this.spinTimeout);
        this.groupTimeout.Controls.Add(this.labelTimeout);
        this.groupTimeout.Location = new global::System.Drawing.Point(8, 70);
        this.groupTimeout.Name = "groupControlTimeout";
        this.groupTimeout.Size = new global::System.Drawing.Size(185, 60);
        this.groupTimeout.TabIndex = 0;
        this.groupTimeout.Text = "Timeout";
        this.spinTimeout.DataBindings.Add(new Binding("EditValue", Settings.Default, "timeout", true, DataSourceUpdateMode.OnPropertyChanged));
        this.spinTimeout.EditValue = Settings.Default.timeout;
        this.spinTimeout.Location = new global::System.Drawing.Point(91, 31);
        this.spinTimeout.Name = "spinTimeout";
        this.spinTimeout.Properties.Buttons.AddRange(new global::DevExpress.XtraEditors.Controls.EditorButton[] { new global::DevExpress.XtraEditors.Controls.EditorButton() });
        this.spinTimeout.Properties.EditValueChangedDelay = 1000;
        this.spinTimeout.Properties.IsFloatValue = false;
        this.spinTimeout.Properties.Mask.EditMask = "N00";
        this.spinTimeout.Properties.MaxValue = new decimal(new global::System.Int32[] { 2000, 0, 0, 0 });
        this.spinTimeout.Properties.MinValue = new decimal(new global::System.Int32[] { 5, 0, 0, 0 });
        this.spinTimeout.Size = new global::System.Drawing.Size(63, 20);
        this.spinTimeout.TabIndex = 11;
        this.labelTimeout.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        this.labelTimeout.Location = new global::System.Drawing.Point(5, 34);
        this.labelTimeout.Name = "labelTimeout";
        this.labelTimeout.Size = new global::System.Drawing.Size(80, 13);
        this.labelTimeout.TabIndex = 10;
        this.labelTimeout.Text = "Seconds to wait";
        this.toolTipController.Rounded = true;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new global::System.Drawing.Size(403, 333);
        base.Controls.Add(this.tabControl);
        base.Controls.Add(this.buttonClose);
        base.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "ConfigurationWindow";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Periscope - Preferences";
        this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
        this.Load += new global::System.EventHandler(this.OptionsForm_Load);
        ((ISupportInitialize)this.tabControl).EndInit();
        this.tabControl.ResumeLayout(false);
        this.skinsTabPage.ResumeLayout(false);
        ((ISupportInitialize)this.panelUI).EndInit();
        this.panelUI.ResumeLayout(false);
        this.panelUI.PerformLayout();
        ((ISupportInitialize)this.listboxSkins).EndInit();
        ((ISupportInitialize)this.trackbarTransparency.Properties).EndInit();
        ((ISupportInitialize)this.trackbarTransparency).EndInit();
        this.systemTrayTabPage.ResumeLayout(false);
        ((ISupportInitialize)this.panelSysTray).EndInit();
        this.panelSysTray.ResumeLayout(false);
        this.panelSysTray.PerformLayout();
        ((ISupportInitialize)this.checkboxEnable.Properties).EndInit();
        ((ISupportInitialize)this.panelTrayOptions).EndInit();
        this.panelTrayOptions.ResumeLayout(false);
        this.panelTrayOptions.PerformLayout();
        ((ISupportInitialize)this.radioGroupDisplay.Properties).EndInit();
        ((ISupportInitialize)this.panelCache).EndInit();
        this.panelCache.ResumeLayout(false);
        this.panelCache.PerformLayout();
        ((ISupportInitialize)this.textCacheMB.Properties).EndInit();
        ((ISupportInitialize)this.trackbarCacheSize.Properties).EndInit();
        ((ISupportInitialize)this.trackbarCacheSize).EndInit();
        this.notificationsTabPage.ResumeLayout(false);
        ((ISupportInitialize)this.panelNotifications).EndInit();
        this.panelNotifications.ResumeLayout(false);
        this.panelNotifications.PerformLayout();
        ((ISupportInitialize)this.panelBalloons).EndInit();
        this.panelBalloons.ResumeLayout(false);
        ((ISupportInitialize)this.checkboxMusicPopups.Properties).EndInit();
        ((ISupportInitialize)this.panelSocialMedia).EndInit();
        this.panelSocialMedia.ResumeLayout(false);
        this.panelSocialMedia.PerformLayout();
        ((ISupportInitialize)this.checkboxAutoStatus.Properties).EndInit();
        ((ISupportInitialize)this.logoFacebook).EndInit();
        ((ISupportInitialize)this.logoLastfm).EndInit();
        ((ISupportInitialize)this.checkboxAutoTweet.Properties).EndInit();
        ((ISupportInitialize)this.checkboxAutoScrobble.Properties).EndInit();
        ((ISupportInitialize)this.textPin.Properties).EndInit();
        ((ISupportInitialize)this.logoTwitter).EndInit();
        ((ISupportInitialize)this.trackbarSocialThreshold.Properties).EndInit();
        ((ISupportInitialize)this.trackbarSocialThreshold).EndInit();
        this.hotkeysTabPage.ResumeLayout(false);
        ((ISupportInitialize)this.panelHotKeys).EndInit();
        this.panelHotKeys.ResumeLayout(false);
        ((ISupportInitialize)this.groupHotKeys).EndInit();
        this.groupHotKeys.ResumeLayout(false);
        this.groupHotKeys.PerformLayout();
        ((ISupportInitialize)this.textPause.Properties).EndInit();
        ((ISupportInitialize)this.textPlay.Properties).EndInit();
        ((ISupportInitialize)this.textMute.Properties).EndInit();
        ((ISupportInitialize)this.textSkip.Properties).EndInit();
        ((ISupportInitialize)this.textPrevious.Properties).EndInit();
        ((ISupportInitialize)this.textShuffle.Properties).EndInit();
        ((ISupportInitialize)this.textVolUp.Properties).EndInit();
        ((ISupportInitialize)this.textVolDown.Properties).EndInit();
        this.updatesTabPage.ResumeLayout(false);
        ((ISupportInitialize)this.groupAutoUpdate).EndInit();
        this.groupAutoUpdate.ResumeLayout(false);
        ((ISupportInitialize)this.checkboxAutoUpdate.Properties).EndInit();
        ((ISupportInitialize)this.groupTimeout).EndInit();
        this.groupTimeout.ResumeLayout(false);
        this.groupTimeout.PerformLayout();
        ((ISupportInitialize)this.spinTimeout.Properties).EndInit();
        base.ResumeLayout(false);
    }
    /// <summary>
    /// Adds the handler without a lock: if another thread swaps the field between the read and
    /// CompareExchange, the returned value differs from previous and the loop retries with the
    /// newer list.
    /// </summary>
    public void AddCoverTransparencyChanged(CoverTransparencyChangedHandler handler)
    {
        CoverTransparencyChangedHandler current = this.coverTransparencyChanged;
        CoverTransparencyChangedHandler previous;
        do
        {
            previous = current;
            CoverTransparencyChangedHandler combined = (CoverTransparencyChangedHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<CoverTransparencyChangedHandler>(ref this.coverTransparencyChanged, combined, previous);
        }
        while (current != previous);
    }
    /// <summary>
    /// Same compare-and-swap retry as the add method. Delegate.Remove returns the list unchanged
    /// when handler is not in it, so removing twice does no harm.
    /// </summary>
    public void RemoveCoverTransparencyChanged(CoverTransparencyChangedHandler handler)
    {
        CoverTransparencyChangedHandler current = this.coverTransparencyChanged;
        CoverTransparencyChangedHandler previous;
        do
        {
            previous = current;
            CoverTransparencyChangedHandler remaining = (CoverTransparencyChangedHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<CoverTransparencyChangedHandler>(ref this.coverTransparencyChanged, remaining, previous);
        }
        while (current != previous);
    }
    /// <summary>
    /// Lock-free add through a CompareExchange retry loop, as for the transparency handlers.
    /// </summary>
    public void AddSkinChanged(SkinChangedHandler handler)
    {
        SkinChangedHandler current = this.skinChanged;
        SkinChangedHandler previous;
        do
        {
            previous = current;
            SkinChangedHandler combined = (SkinChangedHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<SkinChangedHandler>(ref this.skinChanged, combined, previous);
        }
        while (current != previous);
    }
    /// <summary>
    /// Lock-free removal; an empty result leaves the field null, which the raise site checks for.
    /// </summary>
    public void RemoveSkinChanged(SkinChangedHandler handler)
    {
        SkinChangedHandler current = this.skinChanged;
        SkinChangedHandler previous;
        do
        {
            previous = current;
            SkinChangedHandler remaining = (SkinChangedHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<SkinChangedHandler>(ref this.skinChanged, remaining, previous);
        }
        while (current != previous);
    }
    /// <summary>
    /// Fills the skin list, loads the cache controls from SongCache, tags each shortcut editor with
    /// its MediaKey and starts listening for hotkeys. Any exception is logged and the remaining
    /// steps are skipped, so a failing DriveInfo call, for example, also leaves the hotkey handler
    /// unregistered.
    /// </summary>
    private void OptionsForm_Load(object sender, EventArgs args)
    {
        try
        {
            foreach (SkinContainer skinContainer in SkinManager.Default.Skins)
            {
                this.listboxSkins.Items.Add(skinContainer.SkinName);
            }
            this.listboxSkins.SelectedItem = UserLookAndFeel.Default.SkinName;
            // Subscribing only after the current skin is selected keeps that first selection from
            // re-applying and re-saving the skin.
            this.listboxSkins.SelectedIndexChanged += new EventHandler(this.listboxSkins_SelectedIndexChanged);
            this.UpdateThresholdLabel(Settings.Default.socialMediaPercentage);
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(AppPaths.GetCacheFolder()));
            this.availableFreeSpace = driveInfo.AvailableFreeSpace;
            this.labelCacheInfo.Text = string.Format("Cache folder is using {0} MB", (this.availableFreeSpace / 1048576.0).ToString("N2"));
            // Keeps the trackbar quiet while the stored capacity is copied into the text box and
            // converted into a trackbar position.
            this.updatingCacheControls = true;
            this.textCacheMB.Text = SongCache.GetCapacityMegabytes().ToString();
            this.ValidateCacheSize();
            this.updatingCacheControls = false;
            this.checkboxEnable.EditValue = SongCache.IsEnabled();
            this.radioGroupDisplay.EditValue = (int)SongCache.GetCleanupPolicy();
            // Later handlers unbox these Tags to MediaKey, so they must be set before any shortcut
            // button or hotkey event reaches an editor.
            this.textVolDown.Tag = MediaKey.VolumeDown;
            this.textPause.Tag = MediaKey.Pause;
            this.textPlay.Tag = MediaKey.Play;
            this.textSkip.Tag = MediaKey.Skip;
            this.textPrevious.Tag = MediaKey.Previous;
            this.textMute.Tag = MediaKey.Mute;
            this.textVolUp.Tag = MediaKey.VolumeUp;
            this.textShuffle.Tag = MediaKey.Shuffle;
            EventHandlers.AddHotkeyHandler(new EventHandlers.HotkeyHandler(this.OnHotkeyPressed));
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Applies the selected skin globally, stores it for the next start, notifies subscribers, then
    /// gives focus back to the form.
    /// </summary>
    private void listboxSkins_SelectedIndexChanged(object sender, EventArgs args)
    {
        try
        {
            string text = (string)this.listboxSkins.SelectedItem;
            UserLookAndFeel.Default.SkinName = text;
            Settings.Default.userSkin = text;
            if (this.skinChanged != null)
            {
                this.skinChanged();
            }
            base.Focus();
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Saves every bound setting, then commits the cache capacity only if the box holds a whole
    /// number; otherwise the stored capacity stays as it was.
    /// </summary>
    private void OptionsForm_FormClosing(object sender, FormClosingEventArgs args)
    {
        try
        {
            Settings.Default.Save();
            this.listboxSkins.SelectedIndexChanged -= new EventHandler(this.listboxSkins_SelectedIndexChanged);
            long megabytes;
            if (long.TryParse(this.textCacheMB.Text, out megabytes))
            {
                SongCache.SetCapacityMegabytes(megabytes);
            }
            EventHandlers.RemoveHotkeyHandler(new EventHandlers.HotkeyHandler(this.OnHotkeyPressed));
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    private void buttonClose_Click(object sender, EventArgs args)
    {
        base.Close();
    }
    /// <summary>
    /// Raised while the trackbar is dragged; it writes the derived MB figure into the text box
    /// unless the change came from ValidateCacheSize.
    /// </summary>
    private void trackbarCacheSize_EditValueChanging(object sender, ChangingEventArgs args)
    {
        if (this.updatingCacheControls)
        {
            return;
        }
        // This maps the trackbar percentage to a share of the free disk space, in MB. For example,
        // 10737418240 free bytes at 50 gives 5368709120 bytes, shown as "5120" with the F0
        // format, which the whole-number checks parse.
        this.textCacheMB.Text = (this.availableFreeSpace * ((int)args.NewValue / 100.0) / 1048576.0).ToString("F0");
    }
    /// <summary>
    /// Cancelling validation keeps focus in the box until it holds an accepted value.
    /// </summary>
    private void textCacheMB_Validating(object sender, CancelEventArgs args)
    {
        if (!this.ValidateCacheSize())
        {
            args.Cancel = true;
        }
    }
    /// <summary>
    /// Returns true and moves the trackbar to match when the text is an accepted MB value. Worked
    /// example: 5120 MB with 10737418240 free bytes gives 5368709120 / 10737418240 * 100 = 50. With
    /// under 1 MB free, the upper bound is 0 and the check fails, so the division never runs on
    /// zero free space.
    /// </summary>
    private bool ValidateCacheSize()
    {
        bool result = false;
        try
        {
            long megabytes;
            // Text that is not a whole number, is zero or negative, or is more MB than the disk
            // has free, fails validation. The trackbar is left unchanged.
            if (long.TryParse(this.textCacheMB.Text, out megabytes) && megabytes <= this.availableFreeSpace / 1048576L && megabytes > 0L)
            {
                // The cast truncates, so 5121 MB in the example above gives 50.0097 and then 50.
                int percentage = (int)(megabytes * 1048576.0 / this.availableFreeSpace * 100.0);
                this.updatingCacheControls = true;
                this.trackbarCacheSize.EditValue = percentage;
                this.updatingCacheControls = false;
                result = true;
            }
        }
        catch (Exception ex)
        {
            result = false;
            this.logger.Log(LogLevel.Error, ex);
        }
        return result;
    }
    /// <summary>
    /// Clears the whole song cache; on failure the out text is appended to the message shown.
    /// </summary>
    private void buttonShow_Click(object sender, EventArgs args)
    {
        try
        {
            string text;
            if (!SongCache.TryClearAll(out text))
            {
                XtraMessageBox.Show("Error Paths are invalid, try re-detecting path. Error Code: " + text);
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// The radio items hold 0 and 1 as boxed ints, which are unboxed straight into the cleanup
    /// policy enum.
    /// </summary>
    private void radioGroupDisplay_SelectedIndexChanged(object sender, EventArgs args)
    {
        SongCache.SetCleanupPolicy((SongCache.CleanupPolicy)this.radioGroupDisplay.EditValue);
    }
    /// <summary>
    /// The tray options panel is enabled only while caching is on, and the choice is passed on to
    /// SongCache.
    /// </summary>
    private void checkboxEnable_CheckedChanged(object sender, EventArgs args)
    {
        this.panelTrayOptions.Enabled = this.checkboxEnable.Checked;
        SongCache.SetEnabled(this.checkboxEnable.Checked);
    }
    /// <summary>
    /// Sends the new 0 to 100 value to subscribers; the binding has already stored it in the
    /// settings.
    /// </summary>
    private void trackbarTransparency_EditValueChanged(object sender, EventArgs args)
    {
        if (this.coverTransparencyChanged != null)
        {
            this.coverTransparencyChanged(this.trackbarTransparency.Value);
        }
    }
    /// <summary>
    /// The TryParse check skips non-numeric values. A null EditValue or one that is not a boxed int
    /// throws, and the exception is logged.
    /// </summary>
    private void trackbarSocialThreshold_EditValueChanged(object sender, EventArgs args)
    {
        try
        {
            string text = this.trackbarSocialThreshold.EditValue.ToString();
            int num;
            if (int.TryParse(text, out num))
            {
                this.UpdateThresholdLabel((int)this.trackbarSocialThreshold.EditValue);
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    private void UpdateThresholdLabel(int percentage)
    {
        try
        {
            this.labelThresholdValue.Text = string.Format("{0}% of a song needs {0}% played to post", percentage);
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Asks for confirmation first; on OK it clears any old PIN and starts a new Twitter
    /// authorization, whose PIN the user then enters and applies.
    /// </summary>
    private void buttonAuthTwitter_Click(object sender, EventArgs args)
    {
        try
        {
            if (XtraMessageBox.Show("Really revoke your key?", "Be Sure", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
            {
                this.textPin.Text = string.Empty;
                TwitterSharer.GetInstance().BeginAuthorization();
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Sends the typed PIN to finish Twitter authorization. The wait cursor is restored in finally,
    /// even when the call throws.
    /// </summary>
    private void buttonApplyPin_Click(object sender, EventArgs args)
    {
        this.Cursor = Cursors.WaitCursor;
        try
        {
            if (TwitterSharer.GetInstance().CompleteAuthorization(this.textPin.Text))
            {
                XtraMessageBox.Show("Hooray, we could do it!\r\n\r\nYour Twitter feed should show Periscope now.", "Be Sure", MessageBoxButtons.OK);
            }
            else
            {
                XtraMessageBox.Show("Sorry, not authenticated. Check your PIN matches, or try re-authenticating", "Be Sure", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }
    /// <summary>
    /// Swallows every key so the shortcut editors change only through captured hotkeys, never
    /// through typing.
    /// </summary>
    private void shortcut_KeyDown(object sender, KeyEventArgs args)
    {
        args.SuppressKeyPress = true;
        args.Handled = true;
    }
    /// <summary>
    /// Called by the hotkey listener, possibly off the UI thread, so it first marshals itself onto
    /// the form's thread. It then writes the pressed combination into whichever shortcut editor has
    /// focus.
    /// </summary>
    private void OnHotkeyPressed(string shortcutText, ServiceHost.VKeys[] keys)
    {
        if (base.InvokeRequired)
        {
            base.Invoke(new Action<string, ServiceHost.VKeys[]>(this.OnHotkeyPressed), new object[] { shortcutText, keys });
            return;
        }
        try
        {
            TextEdit textEdit = null;
            // ButtonEdit derives from TextEdit, so a focused shortcut editor matches. If the
            // focused control is the key capture box, the cast yields null and nothing happens.
            foreach (Control control in this.groupHotKeys.Controls)
            {
                if (control.ContainsFocus)
                {
                    textEdit = (control as TextEdit);
                    break;
                }
            }
            if (textEdit == null)
            {
                return;
            }
            // Pressing the combination the editor already shows is a no-op, so its error state is
            // kept.
            if (string.Compare(textEdit.Text, shortcutText) == 0)
            {
                return;
            }
            MediaKey owner;
            // A combination owned elsewhere is rejected: the editor shows an error and its own
            // shortcut is cleared rather than left at its old keys.
            if (EventHandlers.IsShortcutInUse(keys, out owner))
            {
                textEdit.ErrorIconAlignment = ErrorIconAlignment.MiddleRight;
                textEdit.ErrorText = "Key already in use, please select another.";
                textEdit.Text = null;
                EventHandlers.ClearShortcut((MediaKey)textEdit.Tag);
            }
            else
            {
                // In PlayPause mode, Play and Pause share one combination, so a capture in either
                // editor sets both texts and both shortcuts.
                if (KeyCaptureBox.GetPlayMode() == PlayMode.PlayPause && (textEdit == this.textPlay || textEdit == this.textPause))
                {
                    this.textPlay.ErrorText = null;
                    this.textPause.ErrorText = null;
                    this.textPlay.Text = shortcutText;
                    this.textPause.Text = shortcutText;
                    EventHandlers.SetShortcut(MediaKey.Play, keys);
                    EventHandlers.SetShortcut(MediaKey.Pause, keys);
                }
                else
                {
                    textEdit.ErrorText = null;
                    textEdit.Text = shortcutText;
                    EventHandlers.SetShortcut((MediaKey)textEdit.Tag, keys);
                }
            }
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Only the Pause editor's text changes here: it mirrors Play in PlayPause mode and is blanked
    /// otherwise. No shortcut is registered or cleared here.
    /// </summary>
    private void OnPlayModeChanged(PlayMode mode)
    {
        if (mode == PlayMode.PlayPause)
        {
            this.textPause.Text = this.textPlay.Text;
            return;
        }
        this.textPause.Text = string.Empty;
    }
    /// <summary>
    /// The editor's side button removes its shortcut: the text is emptied and the key that the Tag
    /// holds is cleared.
    /// </summary>
    private void shortcut_ButtonClick(object sender, ButtonPressedEventArgs args)
    {
        ButtonEdit buttonEdit = sender as ButtonEdit;
        if (buttonEdit == null)
        {
            return;
        }
        buttonEdit.Text = null;
        EventHandlers.ClearShortcut((MediaKey)buttonEdit.Tag);
    }
    /// <summary>
    /// Opens the Facebook login dialog and logs any exception it throws.
    /// </summary>
    private void buttonAuthFacebook_Click(object sender, EventArgs args)
    {
        try
        {
            FacebookService.GetInstance().ShowLoginDialog();
        }
        catch (Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex);
        }
    }
    /// <summary>
    /// Raised without arguments after the global skin changes.
    /// </summary>
    public delegate void SkinChangedHandler();
    /// <summary>
    /// Receives the cover transparency trackbar value, from 0 to 100.
    /// </summary>
    public delegate void CoverTransparencyChangedHandler(int transparency);
}
