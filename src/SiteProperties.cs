/*
 * Shows and edits the properties of one site node from the central services network, chosen by its
 * Guid. Show displays the form, disables the panel and starts a worker thread that runs Init. Init
 * fetches the network on that thread, then writes the node's values into the controls through
 * Invoke on the form's thread. On Ok, an admin profile with changes goes through the
 * OperatorPassword admin login. Its AdminLogged event starts a second worker thread that applies
 * UpdateChanges on the form's thread, commits the network, raises PbxNameChanged, logs the admin
 * out and closes the form. Guid and Profile must be set before Show, and m_CurrentNode, found by
 * Init, is the node that every later read and write uses.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using static vellaTra.cLocalizeBlf;
using AocCommon;
using AocCS;

namespace vellaTra
{
    /// <summary>
    /// Summary description for SiteProperties.
    /// </summary>
    /// 
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class SiteProperties : System.Windows.Forms.Form
    {
        #region ----------------------------------------------------------- Wizard Variables ---

        /// <summary>
        /// Wizard variables
        /// </summary>
        CSNode m_CurrentNode = null;

        /// <summary>
        /// User profil
        /// </summary>
        int m_Profile;

        /// <summary>
        /// Show and the write thread disable this panel, which holds every control, while the
        /// network is read or written, and enable it again when they finish.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox m_textAPIVersion;
        private System.Windows.Forms.TextBox m_textSiteName;
        private System.Windows.Forms.TextBox m_textPort;
        private DialogSeparator separatorOther;
        private DialogSeparator separatorPhonebook;
        private DialogSeparator separatorSync;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Label m_lblReferenceSite;
        private System.Windows.Forms.PictureBox pictureBox3;
        /// <summary>
        /// Hidden in the designer, yet Init sets it from bit 2 of SiteType, and SomethingHasChanged
        /// and UpdateChanges compare it with that bit, so its state is part of what gets saved.
        /// </summary>
        private System.Windows.Forms.CheckBox m_checkReferenceSite;
        /// <summary>
        /// Init fills this text by appending one localized word, each followed by a space, for
        /// every SiteType bit set among 1, 2, 4 and 8.
        /// </summary>
        private System.Windows.Forms.TextBox m_textType;
        private System.Windows.Forms.TextBox m_textOXORelease;
        private System.Windows.Forms.TextBox m_textState;
        private System.Windows.Forms.TextBox m_textInfo;
        private System.Windows.Forms.TextBox m_textSyncDate;
        private System.Windows.Forms.TextBox m_textIPAddress;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Its items are added as HTTP then HTTPS, so SelectedIndex equals the eProtocol value;
        /// Init, SomethingHasChanged and UpdateChanges all rely on that order.
        /// </summary>
        private System.Windows.Forms.DomainUpDown m_UpDownProtocol;
        /// <summary>
        /// Protocol
        /// </summary>
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        private enum eProtocol
        {
          ///<summary>http protocol</summary>
          HTTP = 0 ,
          ///<summary>https protocol</summary>
          HTTPS = 1
        } ;
        private DialogSeparator separatorGeneral;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Old Name
        /// </summary>
        private string m_szOldName;
        private DialogSeparator dialogSeparator5;
        /// <summary>
        /// Given name of site
        /// </summary>
        public string SiteName
        {
          get {return m_textSiteName.Text;}
          set 
          {
            m_textSiteName.Text = value;
            // Each set also retitles the window: with the name "North", the title becomes the
            // localized "Site Properties" text followed by ": North".
            this.Text = Localizer.GetString("2550=Site Properties") + ": " + SiteName;
          }
        }
        /// <summary>
        /// unique identifier
        /// </summary>
        private string m_strGuid;
        /// <summary>
        /// unique identifier
        /// </summary>
        public string Guid
        {
          // Init picks the first node whose "Guid" property equals this string; if none does, Init
          // logs an error and closes the form.
          get {return m_strGuid;}
          set {m_strGuid=value;}
        }
        /// <summary>
        /// Local Ip Address of the site
        /// </summary>
        public string IPAddress
        {
          get {return m_textIPAddress.Text;}
          set {m_textIPAddress.Text = value;}
        }
        /// <summary>
        /// Return User profil
        /// Operator = 1, Supervisor = 2 , Admin = 3
        /// </summary>
        public int Profile
        {
          // Compared with UserProfile.ADMIN to choose the network fetch overload, which controls
          // are editable and whether Ok saves; it is read as soon as Show starts loading, so set
          // it beforehand.
          get{return m_Profile;}
          set{m_Profile = value;}
        }

        /// <summary>
        /// Pbx name event
        /// </summary>
        public event SitePropertiesChangedEventHandler PbxNameChanged ;

        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public SiteProperties()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

          // LocalizeForm runs after InitializeComponent so that every control on the form already
          // exists when it is called.
          Localizer.LocalizeForm(this);
            helpProvider1.HelpNamespace = BlfForm.GetHelpFile();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer's container is disposed here; the controls in the form's Controls
            // collection are released by base.Dispose.
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region  ------------------------------------------------------ Windows Form Designer generated code ---

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SiteProperties));
      this.panel1 = new System.Windows.Forms.Panel();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.m_textAPIVersion = new System.Windows.Forms.TextBox();
      this.m_textSiteName = new System.Windows.Forms.TextBox();
      this.m_textPort = new System.Windows.Forms.TextBox();
      this.separatorOther = new DialogSeparator();
      this.separatorPhonebook = new DialogSeparator();
      this.separatorSync = new DialogSeparator();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.m_lblReferenceSite = new System.Windows.Forms.Label();
      this.pictureBox3 = new System.Windows.Forms.PictureBox();
      this.m_checkReferenceSite = new System.Windows.Forms.CheckBox();
      this.m_textType = new System.Windows.Forms.TextBox();
      this.m_textOXORelease = new System.Windows.Forms.TextBox();
      this.m_textState = new System.Windows.Forms.TextBox();
      this.m_textInfo = new System.Windows.Forms.TextBox();
      this.m_textSyncDate = new System.Windows.Forms.TextBox();
      this.m_textIPAddress = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.m_UpDownProtocol = new System.Windows.Forms.DomainUpDown();
      this.separatorGeneral = new DialogSeparator();
      this.label1 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.pictureBox2 = new System.Windows.Forms.PictureBox();
      this.helpProvider1 = new System.Windows.Forms.HelpProvider();
      this.dialogSeparator5 = new DialogSeparator();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Controls.Add(this.m_textAPIVersion);
      this.panel1.Controls.Add(this.m_textSiteName);
      this.panel1.Controls.Add(this.m_textPort);
      this.panel1.Controls.Add(this.separatorOther);
      this.panel1.Controls.Add(this.separatorPhonebook);
      this.panel1.Controls.Add(this.separatorSync);
      this.panel1.Controls.Add(this.btnOk);
      this.panel1.Controls.Add(this.btnCancel);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.label6);
      this.panel1.Controls.Add(this.label7);
      this.panel1.Controls.Add(this.label8);
      this.panel1.Controls.Add(this.label9);
      this.panel1.Controls.Add(this.m_lblReferenceSite);
      this.panel1.Controls.Add(this.pictureBox3);
      this.panel1.Controls.Add(this.m_checkReferenceSite);
      this.panel1.Controls.Add(this.m_textType);
      this.panel1.Controls.Add(this.m_textOXORelease);
      this.panel1.Controls.Add(this.m_textState);
      this.panel1.Controls.Add(this.m_textInfo);
      this.panel1.Controls.Add(this.m_textSyncDate);
      this.panel1.Controls.Add(this.m_textIPAddress);
      this.panel1.Controls.Add(this.label4);
      this.panel1.Controls.Add(this.m_UpDownProtocol);
      this.panel1.Controls.Add(this.separatorGeneral);
      this.panel1.Controls.Add(this.dialogSeparator5);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.label3);
      this.panel1.Controls.Add(this.pictureBox2);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(362, 348);
      this.panel1.TabIndex = 75;
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(15, 29);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(16, 16);
      this.pictureBox1.TabIndex = 101;
      this.pictureBox1.TabStop = false;
      // 
      // m_textAPIVersion
      // 
      this.m_textAPIVersion.BackColor = System.Drawing.SystemColors.Control;
      this.m_textAPIVersion.Enabled = false;
      this.m_textAPIVersion.Location = new System.Drawing.Point(166, 257);
      this.m_textAPIVersion.MaxLength = 50;
      this.m_textAPIVersion.Name = "m_textAPIVersion";
      this.m_textAPIVersion.Size = new System.Drawing.Size(189, 20);
      this.m_textAPIVersion.TabIndex = 84;
      this.m_textAPIVersion.Text = "";
      this.m_textAPIVersion.Visible = false;
      // 
      // m_textSiteName
      // 
      this.m_textSiteName.BackColor = System.Drawing.Color.White;
      this.m_textSiteName.Location = new System.Drawing.Point(166, 28);
      this.m_textSiteName.MaxLength = 50;
      this.m_textSiteName.Name = "m_textSiteName";
      this.m_textSiteName.Size = new System.Drawing.Size(189, 20);
      this.m_textSiteName.TabIndex = 75;
      this.m_textSiteName.Text = "";
      // 
      // m_textPort
      // 
      this.m_textPort.BackColor = System.Drawing.Color.White;
      this.m_textPort.Location = new System.Drawing.Point(166, 82);
      this.m_textPort.MaxLength = 50;
      this.m_textPort.Name = "m_textPort";
      this.m_textPort.Size = new System.Drawing.Size(102, 20);
      this.m_textPort.TabIndex = 79;
      this.m_textPort.Text = "";
      // 
      // separatorOther
      // 
      this.separatorOther.Location = new System.Drawing.Point(138, 212);
      this.separatorOther.Name = "separatorOther";
      this.separatorOther.Size = new System.Drawing.Size(342, 20);
      this.separatorOther.TabIndex = 96;
      this.separatorOther.Title = "2474=Other";
      this.separatorOther.Visible = false;
      // 
      // separatorPhonebook
      // 
      this.separatorPhonebook.Location = new System.Drawing.Point(21, 319);
      this.separatorPhonebook.Name = "separatorPhonebook";
      this.separatorPhonebook.Size = new System.Drawing.Size(46, 20);
      this.separatorPhonebook.TabIndex = 95;
      this.separatorPhonebook.Title = "Local Phonebook";
      this.separatorPhonebook.Visible = false;
      // 
      // separatorSync
      // 
      this.separatorSync.Location = new System.Drawing.Point(8, 139);
      this.separatorSync.Name = "separatorSync";
      this.separatorSync.Size = new System.Drawing.Size(342, 20);
      this.separatorSync.TabIndex = 94;
      this.separatorSync.Title = "2552=Synchronization";
      this.separatorSync.Visible = false;
      // 
      // btnOk
      // 
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.Location = new System.Drawing.Point(181, 316);
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new System.Drawing.Size(84, 26);
      this.btnOk.TabIndex = 85;
      this.btnOk.Text = "2352=&Ok";
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(271, 316);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(84, 26);
      this.btnCancel.TabIndex = 86;
      this.btnCancel.Text = "2000=&Cancel";
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(45, 57);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(110, 16);
      this.label2.TabIndex = 88;
      this.label2.Text = "2554=IP Address";
      // 
      // label6
      // 
      this.label6.Location = new System.Drawing.Point(45, 164);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(110, 16);
      this.label6.TabIndex = 90;
      this.label6.Text = "2557=Last Date";
      this.label6.Visible = false;
      // 
      // label7
      // 
      this.label7.Location = new System.Drawing.Point(45, 187);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(110, 16);
      this.label7.TabIndex = 91;
      this.label7.Text = "2558=Info";
      this.label7.Visible = false;
      // 
      // label8
      // 
      this.label8.Location = new System.Drawing.Point(81, 325);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(36, 16);
      this.label8.TabIndex = 92;
      this.label8.Text = "State";
      this.label8.Visible = false;
      // 
      // label9
      // 
      this.label9.Location = new System.Drawing.Point(45, 259);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(110, 16);
      this.label9.TabIndex = 93;
      this.label9.Text = "2560=API Version";
      this.label9.Visible = false;
      // 
      // m_lblReferenceSite
      // 
      this.m_lblReferenceSite.Location = new System.Drawing.Point(45, 114);
      this.m_lblReferenceSite.Name = "m_lblReferenceSite";
      this.m_lblReferenceSite.Size = new System.Drawing.Size(110, 16);
      this.m_lblReferenceSite.TabIndex = 104;
      this.m_lblReferenceSite.Text = "2555=Reference Site";
      this.m_lblReferenceSite.Visible = false;
      // 
      // pictureBox3
      // 
      this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
      this.pictureBox3.Location = new System.Drawing.Point(8, 237);
      this.pictureBox3.Name = "pictureBox3";
      this.pictureBox3.Size = new System.Drawing.Size(32, 32);
      this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox3.TabIndex = 103;
      this.pictureBox3.TabStop = false;
      this.pictureBox3.Visible = false;
      // 
      // m_checkReferenceSite
      // 
      this.m_checkReferenceSite.Location = new System.Drawing.Point(161, 113);
      this.m_checkReferenceSite.Name = "m_checkReferenceSite";
      this.m_checkReferenceSite.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.m_checkReferenceSite.Size = new System.Drawing.Size(19, 16);
      this.m_checkReferenceSite.TabIndex = 77;
      this.m_checkReferenceSite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.m_checkReferenceSite.Visible = false;
      // 
      // m_textType
      // 
      this.m_textType.BackColor = System.Drawing.SystemColors.Control;
      this.m_textType.Enabled = false;
      this.m_textType.Location = new System.Drawing.Point(184, 111);
      this.m_textType.MaxLength = 50;
      this.m_textType.Name = "m_textType";
      this.m_textType.Size = new System.Drawing.Size(171, 20);
      this.m_textType.TabIndex = 78;
      this.m_textType.Text = "";
      this.m_textType.Visible = false;
      // 
      // m_textOXORelease
      // 
      this.m_textOXORelease.BackColor = System.Drawing.SystemColors.Control;
      this.m_textOXORelease.Enabled = false;
      this.m_textOXORelease.Location = new System.Drawing.Point(166, 112);
      this.m_textOXORelease.MaxLength = 50;
      this.m_textOXORelease.Name = "m_textOXORelease";
      this.m_textOXORelease.Size = new System.Drawing.Size(189, 20);
      this.m_textOXORelease.TabIndex = 83;
      this.m_textOXORelease.Text = "";
      // 
      // m_textState
      // 
      this.m_textState.BackColor = System.Drawing.SystemColors.Control;
      this.m_textState.Enabled = false;
      this.m_textState.Location = new System.Drawing.Point(46, 325);
      this.m_textState.MaxLength = 50;
      this.m_textState.Name = "m_textState";
      this.m_textState.Size = new System.Drawing.Size(36, 20);
      this.m_textState.TabIndex = 99;
      this.m_textState.Text = "Synchronized / Changed / Don\'t Change";
      this.m_textState.Visible = false;
      // 
      // m_textInfo
      // 
      this.m_textInfo.BackColor = System.Drawing.SystemColors.Control;
      this.m_textInfo.Enabled = false;
      this.m_textInfo.Location = new System.Drawing.Point(166, 185);
      this.m_textInfo.MaxLength = 50;
      this.m_textInfo.Name = "m_textInfo";
      this.m_textInfo.Size = new System.Drawing.Size(189, 20);
      this.m_textInfo.TabIndex = 82;
      this.m_textInfo.Text = "";
      this.m_textInfo.Visible = false;
      // 
      // m_textSyncDate
      // 
      this.m_textSyncDate.BackColor = System.Drawing.SystemColors.Control;
      this.m_textSyncDate.Enabled = false;
      this.m_textSyncDate.Location = new System.Drawing.Point(166, 162);
      this.m_textSyncDate.MaxLength = 50;
      this.m_textSyncDate.Name = "m_textSyncDate";
      this.m_textSyncDate.Size = new System.Drawing.Size(189, 20);
      this.m_textSyncDate.TabIndex = 81;
      this.m_textSyncDate.Text = "";
      this.m_textSyncDate.Visible = false;
      // 
      // m_textIPAddress
      // 
      this.m_textIPAddress.BackColor = System.Drawing.Color.White;
      this.m_textIPAddress.Location = new System.Drawing.Point(166, 55);
      this.m_textIPAddress.MaxLength = 50;
      this.m_textIPAddress.Name = "m_textIPAddress";
      this.m_textIPAddress.Size = new System.Drawing.Size(189, 20);
      this.m_textIPAddress.TabIndex = 76;
      this.m_textIPAddress.Text = "";
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(45, 114);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(110, 16);
      this.label4.TabIndex = 100;
      this.label4.Text = "2559=OXO Release";
      // 
      // m_UpDownProtocol
      // 
      this.m_UpDownProtocol.BackColor = System.Drawing.Color.White;
      this.m_UpDownProtocol.Items.Add("HTTP");
      this.m_UpDownProtocol.Items.Add("HTTPS");
      this.m_UpDownProtocol.Location = new System.Drawing.Point(277, 83);
      this.m_UpDownProtocol.Name = "m_UpDownProtocol";
      this.m_UpDownProtocol.Size = new System.Drawing.Size(78, 20);
      this.m_UpDownProtocol.TabIndex = 80;
      this.m_UpDownProtocol.Text = "HTTPS";
      // 
      // separatorGeneral
      // 
      this.separatorGeneral.Location = new System.Drawing.Point(8, 4);
      this.separatorGeneral.Name = "separatorGeneral";
      this.separatorGeneral.Size = new System.Drawing.Size(342, 20);
      this.separatorGeneral.TabIndex = 98;
      this.separatorGeneral.Title = "2551=General";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(45, 30);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(110, 16);
      this.label1.TabIndex = 87;
      this.label1.Text = "2553=Name";
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(45, 84);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(110, 16);
      this.label3.TabIndex = 89;
      this.label3.Text = "2556=Port";
      // 
      // pictureBox2
      // 
      this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
      this.pictureBox2.Location = new System.Drawing.Point(8, 164);
      this.pictureBox2.Name = "pictureBox2";
      this.pictureBox2.Size = new System.Drawing.Size(32, 32);
      this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox2.TabIndex = 102;
      this.pictureBox2.TabStop = false;
      this.pictureBox2.Visible = false;
      // 
      // dialogSeparator5
      // 
      this.dialogSeparator5.Location = new System.Drawing.Point(8, 285);
      this.dialogSeparator5.Name = "dialogSeparator5";
      this.dialogSeparator5.Size = new System.Drawing.Size(342, 20);
      this.dialogSeparator5.TabIndex = 97;
      this.dialogSeparator5.Title = "";
      // 
      // SiteProperties
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(362, 348);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.helpProvider1.SetHelpKeyword(this, "sites_supervision_tab.htm");
      this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SiteProperties";
      this.helpProvider1.SetShowHelp(this, true);
      this.Text = "2550=Site Properties";
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

        }
        #endregion

        #region -------------------------------------------------------- Wizard methods and events ---
        /// <summary>
        /// SiteProperties form display 
        /// </summary>
        public new void Show()
        {
          // base.Show comes first so the form is on screen, with its panel disabled and a wait
          // cursor, while the worker thread reads the network. Because this method hides Form.Show
          // with new, a caller holding the form through a plain Form reference gets the base Show
          // and no loading.
          base.Show();
    
          panel1.Enabled = false;
          this.Cursor = Cursors.WaitCursor;

          // Init runs on this thread and sends each control update back with Invoke, so the form's
          // thread keeps painting; the thread is neither kept nor joined.
          Thread t = new Thread(new ThreadStart( InitThreadProc)); 
          t.Start();
        }

    /// <summary>
    /// Sets the focus on the form
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    private delegate void SiteProperties_SetFocusDelegate();

    /// <summary>
    /// Sets the focus on the form
    /// </summary>
    private void SiteProperties_SetFocus()
    {
      // Called from the worker thread, so it re-enters itself through Invoke on the form's thread
      // before touching any control.
      if (InvokeRequired)
      {
        Invoke(new SiteProperties_SetFocusDelegate( SiteProperties_SetFocus));
        return;
      }
      _SiteProperties_SetFocus();
    }

    /// <summary>
    /// Sets the focus on the form
    /// </summary>
    private void _SiteProperties_SetFocus()
    {
        // Re-enables the panel that Show disabled and gives Ok the focus.
        panel1.Enabled = true;
        btnOk.Focus();
    }

    #region InitThreadProc

    /// <summary>
    /// Initialize the site properties
    /// </summary>
    private void InitThreadProc()
    {
      // Init blocks on each of its Invoke calls, so when it returns the controls are either filled
      // or the form has been closed.
      Init();
      // Init closes the form when the site is not found: then nothing is left to set.
      if (IsDisposed) return;
      // The cursor is reset through Invoke because this method runs on the worker thread started
      // by Show.
      Invoke(new MethodInvoker(delegate { this.Cursor = Cursors.Default; }));
      SiteProperties_SetFocus();
    }

    #endregion

        #region Init

        /// <summary>
        /// Init SiteProperties
        /// </summary>
        public void Init()
        {
          Cursor.Current = Cursors.WaitCursor;
    
          // The controls are filled on the form's thread; the network is read here.
          Invoke(new MethodInvoker(SetEditionMode));
          m_CurrentNode = null;
          CSNetwork csNetwork;
          CSNode[] Nodes;
          string stringValue;
          int intValue, iErr, iRet;
          DateTime DateTimeValue;
          // Admin and other profiles call different GetNetworkGlobalProperties overloads; iRet
          // keeps the return code, which is only used to word the error message in the catch
          // below.
          if(Profile == UserProfile.ADMIN)
            iRet = BlfForm.m_CentralServices.GetNetworkGlobalProperties(out(csNetwork));
          else
            iRet = BlfForm.m_CentralServices.GetNetworkGlobalProperties(true, out(csNetwork));

          try
          {
            // Read properties
                  csNetwork.getNodes(out(Nodes));
            // Nodes are scanned in order and the first whose "Guid" property equals Guid becomes
            // m_CurrentNode; later nodes with the same Guid are ignored.
            foreach(CSNode Node in Nodes)
            {
              Node.ReadPropertyString("Guid", out(stringValue), out(iErr));
              if(stringValue == Guid)
              {
                m_CurrentNode = Node; // Get the current Node
                break;
              }
            }
            Invoke(new MethodInvoker(delegate
            {
                  // The per-property error codes in iErr are not checked; each control simply
                  // takes the value that the read returned.
                  if(m_CurrentNode != null)
                  {
                m_CurrentNode.ReadPropertyString("Name", out(stringValue), out(iErr));
                SiteName = stringValue;
                m_CurrentNode.ReadPropertyString("IPaddress", out(stringValue), out(iErr));
                IPAddress = stringValue;
                m_CurrentNode.ReadPropertyInt("SiteType", out(intValue), out(iErr));
                m_textType.Text = "";
                m_checkReferenceSite.Checked = false;
                // SiteType is a bit set: 1 Monosite, 2 Reference, 4 Secondary, 8 Local. For 10 (8
                // + 2) the type text becomes "Reference Local " and the reference box is checked.
                if((intValue & 1) == 1) m_textType.Text += Localizer.GetString("2561=Monosite") + " ";
                if((intValue & 2) == 2) { m_textType.Text += Localizer.GetString("2563=Reference") + " "; m_checkReferenceSite.Checked = true;    }
                if((intValue & 4) == 4) m_textType.Text += Localizer.GetString("2564=Secondary") + " ";
                if((intValue & 8) == 8) m_textType.Text += Localizer.GetString("2565=Local") + " ";
                m_CurrentNode.ReadPropertyInt("HttpsPort", out(intValue), out(iErr));
                // An HttpsPort of -1 marks HTTP, so the HTTP port is shown instead and the
                // selector moves to HTTP. HttpsPort 443 shows 443 with HTTPS; HttpsPort -1 with
                // HttpPort 80 shows 80 with HTTP.
                m_UpDownProtocol.SelectedIndex = (int) eProtocol.HTTPS;
                if(intValue == -1)
                {
                 m_CurrentNode.ReadPropertyInt("HttpPort", out(intValue), out(iErr));
                 m_UpDownProtocol.SelectedIndex = (int) eProtocol.HTTP;
                }
                m_textPort.Text = intValue.ToString();
                    m_CurrentNode.ReadPropertyDateTime("LastSyncDate", out(DateTimeValue), out(iErr));
                m_textSyncDate.Text = DateTimeValue.ToString();
                m_CurrentNode.ReadPropertyString("SyncInfo", out(stringValue), out(iErr));
                m_textInfo.Text = stringValue;
                    m_CurrentNode.ReadPropertyString("OXO_release", out(stringValue), out(iErr));
                m_textOXORelease.Text = stringValue;
                    m_CurrentNode.ReadPropertyString("API_version", out(stringValue), out(iErr));
                m_textAPIVersion.Text = stringValue;
              }
                  else
                  {
                      // No matching node: the failure is logged and the form is closed from here
                      // on the form's thread, which InitThreadProc then detects through
                      // IsDisposed.
                      BlfForm.m_GLog.Add( Assembly.VELLATRA, Severity.ERROR, Category.SUPERVISION, ToString() + " Unable to find site : " + Guid);
                      Close();
                  }
            }));
          }
          catch (Exception e)
          {
            // Any exception while reading is logged, but the message shown to the user is built
            // from iRet, the fetch's return code, not from the exception.
            BlfForm.m_GLog.Add( Assembly.VELLATRA, Severity.ERROR, Category.MIRROR_BLF_TO_EXCHANGE, ToString() + " Unable to read SiteProperties: " + e.Message);
                Invoke(new MethodInvoker(delegate
                {
                  Message oMsg = new Message(cErrorMessage.GetErrorMessageFromCode(iRet), Localizer.GetString("2566=Change site properties"));
                  oMsg.Show();
                }));
          }
          Cursor.Current = Cursors.Default;
        }

        #endregion

    #region SetEditionMode

    /// <summary>
    /// Set Edition mode
    /// </summary>
    private void SetEditionMode()
    {
      // Only the admin profile gets white, enabled name, IP, reference, port and protocol
      // controls; every other profile gets them greyed and disabled, matching btnOk_Click, which
      // saves only for an admin.
      Color color = Color.White;
      Color colorControl = Color.FromKnownColor(KnownColor.Control);

      if (Profile == UserProfile.ADMIN) // Admin mode
      {
        m_textSiteName.BackColor = color;
        m_textSiteName.Enabled = true;

        m_textIPAddress.BackColor = color;
        m_textIPAddress.Enabled = true;

        m_checkReferenceSite.Enabled = true;

        m_textPort.BackColor = color;
        m_textPort.Enabled = true;
        m_UpDownProtocol.BackColor = color;
        m_UpDownProtocol.Enabled = true;
      }
      else
      {
        m_textSiteName.BackColor = colorControl;
        m_textSiteName.Enabled = false;

        m_textIPAddress.BackColor = colorControl;
        m_textIPAddress.Enabled = false;

        m_checkReferenceSite.Enabled = false;

        m_textPort.BackColor = colorControl;
        m_textPort.Enabled = false;
        m_UpDownProtocol.BackColor = colorControl;
        m_UpDownProtocol.Enabled = false;
      }
    }

    #endregion

    #region SomethingHasChanged

    /// <summary>
    /// Something has change
    /// </summary>
    private bool SomethingHasChanged()
    {
      string stringValue;
      int iErr, intValue;
      bool bSomethingHasChanged = false;

      try
      {
        // Every field is compared against the node's stored values, not against what Init
        // displayed. If the port text is not a number, the exception is logged and the port
        // counts as changed, so the save reports the error.
        m_CurrentNode.ReadPropertyString("Name", out(m_szOldName), out(iErr));
        if(SiteName != m_szOldName) 
        {
          bSomethingHasChanged = true;
        } 

        m_CurrentNode.ReadPropertyString("IPaddress", out(stringValue), out(iErr));
        if(IPAddress != stringValue)
        {
          bSomethingHasChanged = true;
        } 

        m_CurrentNode.ReadPropertyInt("SiteType", out(intValue), out(iErr));
        // Only bit 2 of SiteType is compared, since the reference checkbox is the only type
        // setting this form edits.
        bool bValue = (intValue & 2) == 2;
        if(m_checkReferenceSite.Checked != bValue)
        {
          bSomethingHasChanged = true;
        } 

        int iProtocol = (int)eProtocol.HTTPS;
        m_CurrentNode.ReadPropertyInt("HttpsPort", out(intValue), out(iErr));
        if(intValue == -1)
        {
         m_CurrentNode.ReadPropertyInt("HttpPort", out(intValue), out(iErr));
         iProtocol = (int)eProtocol.HTTP;
        }
        // A different protocol, a different port, or both count as a change; the stored protocol
        // is derived the same way Init derives it, from HttpsPort being -1.
        if(iProtocol != m_UpDownProtocol.SelectedIndex || intValue != Convert.ToInt32(m_textPort.Text))
        {
          bSomethingHasChanged = true;
        }
      }
      catch (Exception e)
      {
        BlfForm.m_GLog.Add( Assembly.VELLATRA, Severity.ERROR, Category.MIRROR_BLF_TO_EXCHANGE, ToString() + " Unable to check SiteProperties: " + e.Message);
        bSomethingHasChanged = true;
      }
      return bSomethingHasChanged;
    }

    #endregion

    #region UpdateChanges

    /// <summary>
    /// Update changes
    /// </summary>
    private int UpdateChanges()
    {
      // Writes run in the order name, IP address, site type, port; each step runs only while iRet
      // is still 0, so the first non-zero return skips the rest and is returned. A step whose
      // value already matches the node writes nothing.
      int iRet = 0;

      try
      {
        string stringValue;
        int iErr, intValue;

        // Name
        m_CurrentNode.ReadPropertyString("Name", out(m_szOldName), out(iErr));
        // m_szOldName is read before the write, so after saving it still holds the previous name
        // that the PbxNameChanged event reports.
        if(SiteName != m_szOldName)
        {
          iRet = m_CurrentNode.WritePropertyString("Name", SiteName);
        }

        // IP Address
        if(iRet == 0)
        {
          m_CurrentNode.ReadPropertyString("IPaddress", out(stringValue), out(iErr));
          if(IPAddress != stringValue)
          {
            iRet = m_CurrentNode.WritePropertyString("IPaddress", IPAddress);
          }
        }

        // Reference site
        if(iRet == 0)
        {
          m_CurrentNode.ReadPropertyInt("SiteType", out(intValue), out(iErr));
          bool bValue = (intValue & 2) == 2;
          if(m_checkReferenceSite.Checked != bValue)
          {
            // The add or subtract only runs when bit 2 differs from the checkbox, so it sets or
            // clears exactly that bit: 8 becomes 10 when checked, 10 becomes 8 when unchecked.
            if(m_checkReferenceSite.Checked == true)
               intValue += 2;
            else
                   intValue -= 2;
            iRet = m_CurrentNode.WritePropertyInt("SiteType", intValue);
          }
        }

        // Port and Protocol
        if(iRet == 0)
        {
          int iProtocol = (int)eProtocol.HTTPS;
          m_CurrentNode.ReadPropertyInt("HttpsPort", out(intValue), out(iErr));
          if(intValue == -1)
          {
           m_CurrentNode.ReadPropertyInt("HttpPort", out(intValue), out(iErr));
           iProtocol = (int)eProtocol.HTTP;
          }
          if(iProtocol != m_UpDownProtocol.SelectedIndex || intValue != Convert.ToInt32(m_textPort.Text))
          {
            // Non-numeric or out-of-range port text makes Convert.ToInt32 throw, and the catch
            // below fails the save.
            intValue = Convert.ToInt32(m_textPort.Text);
            // HTTPS stores the port in HttpsPort and 0 in HttpPort; HTTP stores -1 in HttpsPort,
            // the marker that Init and SomethingHasChanged read, and the port in HttpPort.
            // Choosing HTTP with 80 thus writes HttpsPort -1 and HttpPort 80.
            if((int)eProtocol.HTTPS == m_UpDownProtocol.SelectedIndex)
            {
              iRet = m_CurrentNode.WritePropertyInt("HttpsPort", intValue);
              if (iRet == 0)
              {
                iRet = m_CurrentNode.WritePropertyInt("HttpPort", 0);
              }
            }
            else
            {
              iRet = m_CurrentNode.WritePropertyInt("HttpsPort", -1);
              if (iRet == 0)
              {
                iRet = m_CurrentNode.WritePropertyInt("HttpPort", intValue);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        BlfForm.m_GLog.Add( Assembly.VELLATRA, Severity.ERROR, Category.MIRROR_BLF_TO_EXCHANGE, ToString() + " Unable to update SiteProperties: " + e.Message);
        // -1 marks an exception; WritePropThreadProc then skips the commit and shows the error
        // message for that code.
        iRet = -1;
      }

      return iRet;
    }

    #endregion

    #region WritePropThreadProc

    /// <summary>
    /// Update changes, on the form's thread
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    private delegate int UpdateChangesDelegate();

    /// <summary>
    /// Write node to CentralService Thread proc
    /// </summary>
    private void WritePropThreadProc()
    {
      // Log
      BlfForm.m_GLog.Add( Assembly.VELLATRA, Severity.DEBUG, Category.SUPERVISION, ToString() + " Admin Logged in, writing Network node to CentralServices");

      // Set form mode (the controls are used on the form's thread; the server calls run here)
      Invoke(new MethodInvoker(delegate
      {
        panel1.Enabled = false;
        this.Cursor = Cursors.WaitCursor;
      }));

      // UpdateChanges reads the controls, so it is invoked on the form's thread and its return
      // code comes back through Invoke; only a 0 result goes on to the network commit.
      int iRet = (int)Invoke(new UpdateChangesDelegate(UpdateChanges));
            if (iRet == 0)
            {
      // The commit runs only when every node write returned 0; a non-zero code from the writes or
      // from the commit takes the error branch below.
      iRet = BlfForm.m_CentralServices.CommitNetworkGlobalProperties();
            }
      if (iRet == 0)
      {    
        // Raise event
        Invoke(new MethodInvoker(delegate
        {
          // The event fires only after a successful commit, and only when a handler is attached.
          if(PbxNameChanged != null)
          {
              int iSiteType, iErr;
            SitePropertiesChangedEventArgs myEventArgs = new SitePropertiesChangedEventArgs();
            // An empty name falls back to the IP address for both the old and the new name, so a
            // site without a name is identified by its IP. IPAddress here is the value just saved,
            // not the previous one.
            if (m_szOldName != String.Empty)
            {
              myEventArgs.OldName = m_szOldName;
            } else
            {
              myEventArgs.OldName = IPAddress;
            }
            if(m_textSiteName.Text!=String.Empty)
            {
              myEventArgs.NewName = m_textSiteName.Text;
            } else
            {
              myEventArgs.NewName = IPAddress;
            }

            // SiteType is read again after the writes, so ReferenceSite reflects the checkbox just
            // saved; LocalSite comes from bit 8.
            m_CurrentNode.ReadPropertyInt("SiteType", out(iSiteType), out(iErr));
            myEventArgs.LocalSite = (iSiteType & 8) == 8;
            myEventArgs.ReferenceSite = (iSiteType & 2) == 2;
            PbxNameChanged(this, myEventArgs);
          }
        }));

        // Logout admin
        BlfForm.m_CentralServices.LogoutAdmin();
      }
      else
      {
        // Logout admin
        BlfForm.m_CentralServices.LogoutAdmin();

        // The admin is logged out on both branches; here it happens before the modal error
        // message, which blocks this worker until dismissed, and the form is then closed anyway.
        Invoke(new MethodInvoker(delegate
        {
          Message oMsg = new Message(cErrorMessage.GetErrorMessageFromCode(iRet), Localizer.GetString("2566=Change site properties"));
          oMsg.ShowDialog();
        }));
      }
      // Whatever the outcome, the panel is re-enabled and the form closed at the end of the write.
      Invoke(new MethodInvoker(delegate
      {
        panel1.Enabled = true;
        this.Cursor = Cursors.Default;
        this.Close();
      }));
    }

    #endregion

    #region btnCancel_Click

    /// <summary>
    /// Cancel button on click event
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    #endregion

    #region btnOk_Click

    /// <summary>
    /// Ok button on click event
    /// </summary>
    private void btnOk_Click(object sender, System.EventArgs e)
    {
      
      // Non-admin profiles cannot edit, so Ok just closes. For an admin, the admin login starts
      // only when SomethingHasChanged finds a difference, and saving continues in
      // PasswordForm_AdminLogged, not here.
      if (Profile == UserProfile.ADMIN) // Admin mode
      {
        // Write sequence
        if (SomethingHasChanged() == true)
        {
          // The form stays open while the login runs; only the AdminLogged handler starts the
          // write, so if that event is never raised nothing is saved.
          OperatorPassword opwdf = new OperatorPassword();
          opwdf.AdminLogged += new System.EventHandler(PasswordForm_AdminLogged);
          opwdf.LoginAdmin();
        } 
        else 
        {
            Close();
        }
      }
      else
      {
        this.Close();
      }
    }

    /// <summary>
    /// Admin logged event
    /// </summary>
    private void PasswordForm_AdminLogged(object sender, EventArgs e)
    {
      // The write runs on its own thread; WritePropThreadProc sends every control access and the
      // event raise back to the form's thread with Invoke.
      Thread t = new Thread(new ThreadStart( WritePropThreadProc)); 
      t.Start();
    }
    #endregion

        #endregion
   }
}
