/*
 * Shows one phone user's profile and state from the central server, lets the caller-permitted
 * fields be edited, and writes back only what differs. Show opens the form and runs Init on a
 * worker thread. Init reads a user profile object and a user state object through
 * BlfForm.m_CentralServices and fills the controls through Invoke-based helpers, so the worker
 * never sets a control from its own thread. On Ok, btnOk_Click compares the controls with those
 * two objects and validates the names. In operator mode it then waits for an admin login, after
 * which WritePropThreadProc applies the edits and sends the profile first, then the state. The
 * caller sets EditMode, LocalSite, CurrentState and CurrentForwardState, which decide which
 * controls are enabled, which tabs remain and which forward icons appear.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using AocDial.Supervision;

namespace vellaTra
{
	/// <summary>
	/// Summary description for Properties.
	/// </summary>
	[ComVisible(false)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C1ADF903-AE11-4e05-9114-EEDE712E5D65")]
	public class Properties : System.Windows.Forms.Form
	{
		/// <summary>
		/// Who is editing, applied by SetEditionMode: View leaves every field read-only, Self lets
		/// users change their own numbers, e-mail, device language and forwarding, and Operator
		/// also unlocks barring, nomadic right, lock, reset, online update and, on the local site
		/// only, the names.
		/// </summary>
		[ComVisible(false)]
		public enum eEditionMode
		{
			View		= 0,
			Self		= 1,
			Operator	= 2
		};

		/// <summary>
		/// Tab chosen through SelectedTab; the numeric value is cast straight to
		/// tabControl1.SelectedIndex.
		/// </summary>
		[ComVisible(false)]
		public enum eTabSelection
		{
			/// <summary>
			/// Not a valid tab index; the SelectedTab setter turns it into TabPerson.
			/// </summary>
			TabDefault	= -1,
			TabPerson	= 0,
			TabPhone	= 1,
			TabPIMphony	= 2,
			TabSettings	= 3
		};

		/// <summary>
		/// Values of the "User_pwdStatus" profile property as this form reads and writes them, both
		/// in the profile and, through DuplicatedProperties, in the user state.
		/// </summary>
		[ComVisible(false)]
		private enum eAccountState
		{
			/// <summary>
			/// The lock check box swaps Ok and Locked in UpdateUserProfileChanges; MustBeChanged is
			/// only written by the reset check box and is left alone by the lock toggle.
			/// </summary>
			Ok				= 0,
			Locked			= 1,
			MustBeChanged	= 2
		};

		/// <summary>
		/// Bit flags combined in the "PMIphony_state" user-state property; Init tests each bit on
		/// its own, so a value of 13 (1 + 4 + 8) shows installed, configured and connected but not
		/// updated.
		/// </summary>
		[ComVisible(false)]
		private enum ePIMphonyState
		{
			Installed	= 1,
			Updated		= 2,
			InService	= 4,
			Running		= 8
		};

		/// <summary>
		/// Values of the PIMPHONY_TYPE profile property; for IP, Init also disables the device
		/// language combo.
		/// </summary>
		[ComVisible(false)]
		private enum ePIMphonyType
		{
			Monitor	= 0,
			IP		= 1
		};

		//DELEGATE
		[ComVisible(false)]
		public delegate void DelegateControlEnabled(Control ctrl, bool bEnabled);

		/// <summary>
		/// These delegate types let the Set/Add helpers at the end of the class re-run themselves
		/// on the control's own thread through Control.Invoke when Init or the write runs on a
		/// worker thread.
		/// </summary>
		[ComVisible(false)]
		public delegate void DelegateControlVisible(Control ctrl, bool bVisible);

		[ComVisible(false)]
		public delegate void DelegateControlCursor(Control ctrl, Cursor cursor);

		[ComVisible(false)]
		public delegate void DelegateControlText(Control ctrl, string text);

		[ComVisible(false)]
		public delegate void DelegateControlAddText(Control ctrl, string text);

		[ComVisible(false)]
		public delegate void DelegateCheckBoxChecked(CheckBox cBox, bool bChecked);

		[ComVisible(false)]
		public delegate void DelegateRadioButtonChecked(RadioButton rBtn, bool bChecked);

		[ComVisible(false)]
		public delegate void DelegateControlBackColor(Control ctrl, Color color);

		[ComVisible(false)]
		public delegate void DelegateComboBoxItem(ComboBox cBox, object item);

		[ComVisible(false)]
		public delegate DialogResult DelegateShowDialog();

		#region Variable declaration
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;

		private System.Windows.Forms.TextBox textFirstName;
		private System.Windows.Forms.TextBox textLastName;
		private System.Windows.Forms.TextBox textEmail;
		private System.Windows.Forms.TextBox textEDN;
		private System.Windows.Forms.ComboBox comboTextFwd;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.ComboBox comboCallBarring;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.ComboBox comboDeviceLanguage;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.CheckBox checkNomadicRight;
		private System.Windows.Forms.TextBox textCellular;
		private System.Windows.Forms.TextBox textOffice;
		private System.Windows.Forms.TextBox textHome;
		/// <summary>
		/// Checked means the save writes MustBeChanged to the password status; Init pre-checks it
		/// when the status already is MustBeChanged, and a checked box always counts as a profile
		/// change.
		/// </summary>
		private System.Windows.Forms.CheckBox checkResetPassword;
		/// <summary>
		/// Filled by Init from "User_pwdStatus" for display only; nothing reads it back.
		/// </summary>
		private System.Windows.Forms.TextBox textLockState;
		/// <summary>
		/// Checked means toggle: the save turns Ok into Locked and Locked into Ok, whatever the
		/// caption says.
		/// </summary>
		private System.Windows.Forms.CheckBox checkChangeLock;
		/// <summary>
		/// Checked makes UserStateHasChanged report a change and UpdateUserStateChanges write
		/// ONLINE_UPDATE_TOBEUPDATED as 1.
		/// </summary>
		private System.Windows.Forms.CheckBox checkUpdate;
		private System.Windows.Forms.TextBox textProfile;
		private System.Windows.Forms.TextBox textStateConnected;
		private System.Windows.Forms.TextBox textStateConfigured;
		private System.Windows.Forms.TextBox textPhoneType;
		/// <summary>
		/// Filled from "PIMphony_currentVersion"; an empty value makes Init mark the tabPIMphony
		/// page as not installed.
		/// </summary>
		private System.Windows.Forms.TextBox textVersion;

		private DialogSeparator dialogSeparator1;
		private DialogSeparator dialogSeparator2;
		private DialogSeparator dialogSeparator3;
		private DialogSeparator dialogSeparator4;
		private DialogSeparator dialogSeparator5;
		private DialogSeparator dialogSeparator6;
		private DialogSeparator dialogSeparator7;

		private TabPage tabPerson;
		private TabPage tabPhone;
		private TabPage tabPIMphony;
		private PictureBox pictureForward;
		private ImageList imageListForward;
		private PictureBox pictureBox1;
		private PictureBox pictureBox2;
		private PictureBox pictureBox3;
		private PictureBox pictureBox5;
		private PictureBox pictureBox4;
		private PictureBox pictureBox6;
		/// <summary>
		/// Like the other number boxes, shown in dialable form and converted to network form before
		/// it is compared with the profile or written.
		/// </summary>
		private TextBox textOtherNumber;
		private System.ComponentModel.IContainer components;

		private Label lblSetType;
		private Label lblOffice2SetType;

		private TabPage tabSettings;
		private Label labelEdn;
		private PictureBox pictureBox7;
		private PictureBox pictureBoxSite;
		/// <summary>
		/// Read-only, set only through PcxSite.
		/// </summary>
		private TextBox textSite;
		private Label lblSite;
		private PictureBox pictureBox8;
		private DialogSeparator dialogSeparator8;
		private PictureBox pictureNomadic;
		private Label labelNomadicMode;
		/// <summary>
		/// Enable maps to NomadicMode 2 and needs a home number from comboTextNomadic; Disable maps
		/// to NomadicMode 1.
		/// </summary>
		private RadioButton radioNomadicEnable;
		private RadioButton radioNomadicDisable;
		/// <summary>
		/// Editable combo whose text is either one of the phone labels or a typed number;
		/// GetComboTextEdn turns it into the number written as the nomadic home number.
		/// </summary>
		private ComboBox comboTextNomadic;
		private Panel pnlNomadic;
		/// <summary>
		/// Hidden until btnOk_Click finds an improper first or last name.
		/// </summary>
		private Label ErrorLbl;

		#endregion

		#region class 

		/// <summary>
		/// Call barring levels stored in the "Barring" user-state property; comboCallBarring lists
		/// them in reverse, so index 0 is BARRING_VERY_HIGH (4) and index 3 is BARRING_VERY_LOW
		/// (1).
		/// </summary>
		private const int BARRING_VERY_LOW	= 1;
		private const int BARRING_LOW		= 2;
		private const int BARRING_HIGH		= 3;
		private const int BARRING_VERY_HIGH	= 4;

		/// <summary>
		/// Captions for comboCallBarring, localized in place by LocalizeFormStrings before the
		/// constructor loads them; their order must stay in step with the index switches in Init,
		/// UserStateHasChanged and UpdateUserStateChanges.
		/// </summary>
		private string[] m_szCallBarring = new String[] 
			{
                "2489=Very High",
                "2488=High",
                "2487=Low",
                "2486=Very Low"};
#endregion



#region Private variables

		/// <summary>
		/// Forward flags given by the caller; SetForwardState reduces this field to a single flag,
		/// so the getter later returns the reduced value, not the one assigned.
		/// </summary>
		private AocDial.Supervision.DeviceForwardStates m_CurrentForwardState;
		/// <summary>
		/// Device state flags given by the caller; only DS_BUSY is tested, to disable and then
		/// remove the settings tab.
		/// </summary>
		private AocDial.Supervision.DeviceStates m_CurrentState;

		private System.Windows.Forms.Label label6;

		/// <summary>
		/// Fetched in Init; its stored values are the baseline for change detection, and
		/// UpdateUserProfileChanges writes the edits into it before SetUserProfile sends it. It is
		/// null until Init has run.
		/// </summary>
		private AocCS.CSUserProfile m_UserProfile;
		/// <summary>
		/// Fetched in Init; it plays the same role for language, forward, nomadic mode, barring and
		/// online update, and it also receives copies of the names and password status.
		/// </summary>
		private AocCS.CSUserState	m_UserState;
		private System.Windows.Forms.Label label12;
		/// <summary>
		/// Drop-down list whose selected index is matched against the s_iForward constants, so the
		/// order in which SetForwardCombo adds items matters.
		/// </summary>
		private System.Windows.Forms.ComboBox comboForwardState;

		/// <summary>
		/// View by default, so a form that is never given a mode stays read-only.
		/// </summary>
		private eEditionMode m_EditMode = eEditionMode.View;

		/// <summary>
		/// CurrentForwardText keeps the text after the first occurrence of this separator, and
		/// CurrentNomadicText keeps the text before it.
		/// </summary>
		private const string sSepForward = " \\ ";
		/// <summary>
		/// Init looks for this separator in labelNomadicMode when the stored nomadic home number is
		/// empty and takes what follows it.
		/// </summary>
		private const string sSepNomad = " -> ";
		/// <summary>
		/// Forward option captions; LocalizeFormStrings replaces them with localized text and must
		/// run before SetForwardCombo adds them to comboForwardState.
		/// </summary>
		private string s_strForwardImmediateOnVoiceMail = "2509=Immediate on voice mail";
		private string s_strForwardImmediate = "2508=Immediate";
		private string s_strForwardText = "2507=Text";
		private string s_strForwardCancel = "2507=Cancel";
		private string s_strForwardNone = "2506=No forward";
		/// <summary>
		/// Starts true; Init sets it false when the version text is empty, and Properties_Paint
		/// then removes tabPIMphony.
		/// </summary>
		private bool bPimphonyInstalled = true;

		/// <summary>
		/// Positions of the options in comboForwardState as filled by SetForwardCombo;
		/// s_iForwardNone has no matching item there.
		/// </summary>
		private const int s_iForwardImmediateOnVoiceMail = 0;
		private const int s_iForwardImmediate = 1;
		private const int s_iForwardCancel = 2;
		private const int s_iForwardText = 3;
		private const int s_iForwardNone = 4;

		/// <summary>
		/// Indices into imageListForward.
		/// </summary>
		private const int s_ImgForwardVM = 0;
		private const int s_ImgForwardText = 2;
		private const int s_ImgForward = 1;

		/// <summary>
		/// Passed with Edn to GetUserProfile and GetUserState to pick the user.
		/// </summary>
		private string m_PcxGuid;

		/// <summary>
		/// In Operator mode the names are editable only when this is LOCAL; SetEditionMode reads
		/// it when it runs, so LocalSite must be set before EditMode.
		/// </summary>
		private AocDial.Supervision.SiteLocation m_LocalSite = AocDial.Supervision.SiteLocation.LOCAL;
		/// <summary>
		/// Set by btnOk_Click just before the write starts and read by WritePropThreadProc to
		/// choose which object to update and send.
		/// </summary>
		private bool m_bProfileChanges = false;
		private bool m_bStateChanges = false;

		/// <summary>
		/// Short language codes offered in comboDeviceLanguage; the combo shows their localized
		/// names, and a selected name is mapped back by scanning this array, so when two codes
		/// share a name the earlier one wins.
		/// </summary>
		private string[] m_szAvailaibleLanguagesShort	= new String[] {
                                                                           "fr",
                                                                           "de",
                                                                           "gb",
                                                                           "es"
		};
		/// <summary>
		/// Init checks this radio button, so no forward change is written until the user selects
		/// radioNewFwdMode or clicks comboForwardState.
		/// </summary>
		private System.Windows.Forms.RadioButton radioCurrentFwdMode;
		private System.Windows.Forms.RadioButton radioNewFwdMode;
		/// <summary>
		/// Default messages for the text forward combo, used when the registry holds no saved ones;
		/// localized in place by LocalizeFormStrings.
		/// </summary>
		private string[] m_szTextForwardText	= new String[] {
                                                                  "2490=Call me back",
                                                                  "2491=Call the attendant",
                                                                  "2492=External meeting",
                                                                  "2493=At lunch"
		};

		/// <summary>
		/// The texts of these labels double as the entries in the forward and nomadic target
		/// combos; GetComboTextEdn and GetNameFromEdn match them back to the number boxes, so if
		/// two labels share a text the later one can never be resolved.
		/// </summary>
		private System.Windows.Forms.Label labelOffice2;
		private System.Windows.Forms.Label labelCellular;
		private System.Windows.Forms.Label labelHome;
		private System.Windows.Forms.Label labelOther;
		private System.Windows.Forms.HelpProvider helpProvider1;



		/// <summary>
		/// Only stored and returned through LocalExt.
		/// </summary>
		private AocDial.ExtensionItem m_LocalExt					= null;
		private static string[] TabDevices							= 
			{ "Analog",      "",                "",              "",
			  "",            "",                "",              "",
			  "",            "",                "",              "",
			  "",            "",                "A4001",         "A4011",
			  "A4012",       "A4023",           "A4034",         "Dect", 
			  "",            "",                "",              "",
			  "",            "",                "",              "",
			  "",            "",                "",              "",
			  "",            "",                "",              "",
			  "First",       "",                "Advanced",      "Premium",       
			  "Easy",          "",              "",              "",
			  "Analog Class",  "Pocket Pro",    "Virtual Terminal",  "Tiny",
			  "Tiny Light",    "",              "IP Subscriber", "",
			  "IPTouch 4019",  "IPTouch 4018",
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "",              
			  "",              "",              "",              "", 
			  "",              "",              "",              "",   
			  "",              "",              "",              "",    
			  "",              "",              "",              "",       
			  "",              "",              "",              "",           
			  "",              "",              "",              "",        
			  "",              "",              "",              "",        
			  "",              "",              "",              "",        
			  "",              "",              "",              "",        
			  "",              "",              "",              "",              
			  "",              "",              "",              "",        
			  "",              "",              "",              "", 
			  "",              "",              "",              "", 
			  "",              "",              "",              ""
             };


#endregion

		/// <summary>
		/// Builds the form in a fixed order: localize the controls and strings, fill the barring
		/// and forward combos from the localized arrays, then lock every field under the default
		/// View mode.
		/// </summary>
		public Properties()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			cLocalizeBlf.Localizer.LocalizeForm(this);
			// Must run before the AddRange and SetForwardCombo below, because both take the array
			// and field values that this call localizes.
			LocalizeFormStrings();

			tabPIMphony.Text			= General.CustomizeString(tabPIMphony.Text);

			helpProvider1.HelpNamespace = BlfForm.GetHelpFile();

			// Drops the items set in InitializeComponent so that the combo indices follow the
			// order of m_szCallBarring.
			comboCallBarring.Items.Clear();
			comboCallBarring.Items.AddRange(m_szCallBarring);
			comboTextFwd.Visible		= false;
			comboTextFwd.BackColor		= Color.White;
			// Shows the no-forward caption until the caller sets CurrentForwardText.
			radioCurrentFwdMode.Text	= s_strForwardNone;

			// m_EditMode is still View here, so every field starts disabled; the EditMode setter
			// applies the real mode later.
			SetEditionMode();
			SetForwardCombo();
			// Starting icon; SetForwardState clears it and uses images from BlfForm.s_imglistState
			// instead.
			pictureForward.Image		= imageListForward.Images[s_ImgForward];
			
		}//eof Properties

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Properties));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textFirstName = new System.Windows.Forms.TextBox();
			this.textLastName = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPerson = new System.Windows.Forms.TabPage();
			this.ErrorLbl = new System.Windows.Forms.Label();
			this.pictureBoxSite = new System.Windows.Forms.PictureBox();
			this.textSite = new System.Windows.Forms.TextBox();
			this.lblSite = new System.Windows.Forms.Label();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.dialogSeparator2 = new vellaTra.DialogSeparator();
			this.dialogSeparator1 = new vellaTra.DialogSeparator();
			this.checkChangeLock = new System.Windows.Forms.CheckBox();
			this.textLockState = new System.Windows.Forms.TextBox();
			this.checkResetPassword = new System.Windows.Forms.CheckBox();
			this.label20 = new System.Windows.Forms.Label();
			this.textEmail = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.tabPhone = new System.Windows.Forms.TabPage();
			this.pictureBox8 = new System.Windows.Forms.PictureBox();
			this.label6 = new System.Windows.Forms.Label();
			this.pictureBox6 = new System.Windows.Forms.PictureBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.dialogSeparator4 = new vellaTra.DialogSeparator();
			this.dialogSeparator3 = new vellaTra.DialogSeparator();
			this.lblOffice2SetType = new System.Windows.Forms.Label();
			this.textCellular = new System.Windows.Forms.TextBox();
			this.textOffice = new System.Windows.Forms.TextBox();
			this.textHome = new System.Windows.Forms.TextBox();
			this.labelCellular = new System.Windows.Forms.Label();
			this.labelHome = new System.Windows.Forms.Label();
			this.labelOffice2 = new System.Windows.Forms.Label();
			this.comboCallBarring = new System.Windows.Forms.ComboBox();
			this.label19 = new System.Windows.Forms.Label();
			this.comboDeviceLanguage = new System.Windows.Forms.ComboBox();
			this.label18 = new System.Windows.Forms.Label();
			this.checkNomadicRight = new System.Windows.Forms.CheckBox();
			this.lblSetType = new System.Windows.Forms.Label();
			this.textEDN = new System.Windows.Forms.TextBox();
			this.labelEdn = new System.Windows.Forms.Label();
			this.labelOther = new System.Windows.Forms.Label();
			this.textOtherNumber = new System.Windows.Forms.TextBox();
			this.tabPIMphony = new System.Windows.Forms.TabPage();
			this.label12 = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.dialogSeparator6 = new vellaTra.DialogSeparator();
			this.dialogSeparator5 = new vellaTra.DialogSeparator();
			this.checkUpdate = new System.Windows.Forms.CheckBox();
			this.textStateConnected = new System.Windows.Forms.TextBox();
			this.textStateConfigured = new System.Windows.Forms.TextBox();
			this.label25 = new System.Windows.Forms.Label();
			this.textPhoneType = new System.Windows.Forms.TextBox();
			this.textVersion = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.textProfile = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.tabSettings = new System.Windows.Forms.TabPage();
			this.pnlNomadic = new System.Windows.Forms.Panel();
			this.comboTextNomadic = new System.Windows.Forms.ComboBox();
			this.radioNomadicDisable = new System.Windows.Forms.RadioButton();
			this.radioNomadicEnable = new System.Windows.Forms.RadioButton();
			this.labelNomadicMode = new System.Windows.Forms.Label();
			this.pictureNomadic = new System.Windows.Forms.PictureBox();
			this.dialogSeparator8 = new vellaTra.DialogSeparator();
			this.radioNewFwdMode = new System.Windows.Forms.RadioButton();
			this.radioCurrentFwdMode = new System.Windows.Forms.RadioButton();
			this.comboForwardState = new System.Windows.Forms.ComboBox();
			this.pictureForward = new System.Windows.Forms.PictureBox();
			this.dialogSeparator7 = new vellaTra.DialogSeparator();
			this.comboTextFwd = new System.Windows.Forms.ComboBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.imageListForward = new System.Windows.Forms.ImageList(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.tabControl1.SuspendLayout();
			this.tabPerson.SuspendLayout();
			this.tabPhone.SuspendLayout();
			this.tabPIMphony.SuspendLayout();
			this.tabSettings.SuspendLayout();
			this.pnlNomadic.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(48, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(105, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "2451=Last Name";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(48, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(105, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "2452=First Name";
			// 
			// textFirstName
			// 
			this.textFirstName.BackColor = System.Drawing.Color.White;
			this.textFirstName.Enabled = false;
			this.textFirstName.Location = new System.Drawing.Point(188, 48);
			this.textFirstName.Name = "textFirstName";
			this.textFirstName.Size = new System.Drawing.Size(143, 20);
			this.textFirstName.TabIndex = 4;
			this.textFirstName.Text = "";
			// 
			// textLastName
			// 
			this.textLastName.BackColor = System.Drawing.Color.White;
			this.textLastName.Location = new System.Drawing.Point(188, 22);
			this.textLastName.Name = "textLastName";
			this.textLastName.Size = new System.Drawing.Size(143, 20);
			this.textLastName.TabIndex = 6;
			this.textLastName.Text = "";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPerson);
			this.tabControl1.Controls.Add(this.tabPhone);
			this.tabControl1.Controls.Add(this.tabPIMphony);
			this.tabControl1.Controls.Add(this.tabSettings);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabControl1.Location = new System.Drawing.Point(6, 6);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(356, 289);
			this.tabControl1.TabIndex = 36;
			// 
			// tabPerson
			// 
			this.tabPerson.Controls.Add(this.ErrorLbl);
			this.tabPerson.Controls.Add(this.pictureBoxSite);
			this.tabPerson.Controls.Add(this.textSite);
			this.tabPerson.Controls.Add(this.lblSite);
			this.tabPerson.Controls.Add(this.pictureBox7);
			this.tabPerson.Controls.Add(this.dialogSeparator2);
			this.tabPerson.Controls.Add(this.dialogSeparator1);
			this.tabPerson.Controls.Add(this.checkChangeLock);
			this.tabPerson.Controls.Add(this.textLockState);
			this.tabPerson.Controls.Add(this.checkResetPassword);
			this.tabPerson.Controls.Add(this.label20);
			this.tabPerson.Controls.Add(this.textEmail);
			this.tabPerson.Controls.Add(this.label9);
			this.tabPerson.Controls.Add(this.label2);
			this.tabPerson.Controls.Add(this.textLastName);
			this.tabPerson.Controls.Add(this.textFirstName);
			this.tabPerson.Controls.Add(this.label1);
			this.tabPerson.Location = new System.Drawing.Point(4, 22);
			this.tabPerson.Name = "tabPerson";
			this.tabPerson.Size = new System.Drawing.Size(348, 263);
			this.tabPerson.TabIndex = 0;
			this.tabPerson.Text = "2453=Person";
			// 
			// ErrorLbl
			// 
			this.ErrorLbl.Enabled = false;
			this.ErrorLbl.Location = new System.Drawing.Point(72, 138);
			this.ErrorLbl.Name = "ErrorLbl";
			this.ErrorLbl.Size = new System.Drawing.Size(239, 16);
			this.ErrorLbl.TabIndex = 91;
			this.ErrorLbl.Text = "3000=Improper first name or last name.";
			this.ErrorLbl.Visible = false;
			// 
			// pictureBoxSite
			// 
			this.pictureBoxSite.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxSite.Image")));
			this.pictureBoxSite.Location = new System.Drawing.Point(26, 104);
			this.pictureBoxSite.Name = "pictureBoxSite";
			this.pictureBoxSite.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxSite.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBoxSite.TabIndex = 90;
			this.pictureBoxSite.TabStop = false;
			// 
			// textSite
			// 
			this.textSite.BackColor = System.Drawing.SystemColors.Control;
			this.textSite.Enabled = false;
			this.textSite.Location = new System.Drawing.Point(188, 104);
			this.textSite.Name = "textSite";
			this.textSite.ReadOnly = true;
			this.textSite.Size = new System.Drawing.Size(143, 20);
			this.textSite.TabIndex = 10;
			this.textSite.Text = "";
			// 
			// lblSite
			// 
			this.lblSite.Location = new System.Drawing.Point(48, 106);
			this.lblSite.Name = "lblSite";
			this.lblSite.Size = new System.Drawing.Size(105, 16);
			this.lblSite.TabIndex = 9;
			this.lblSite.Text = "2600=Site";
			// 
			// pictureBox7
			// 
			this.pictureBox7.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox7.Image")));
			this.pictureBox7.Location = new System.Drawing.Point(26, 78);
			this.pictureBox7.Name = "pictureBox7";
			this.pictureBox7.Size = new System.Drawing.Size(16, 16);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox7.TabIndex = 87;
			this.pictureBox7.TabStop = false;
			// 
			// dialogSeparator2
			// 
			this.dialogSeparator2.Location = new System.Drawing.Point(2, 161);
			this.dialogSeparator2.Name = "dialogSeparator2";
			this.dialogSeparator2.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator2.TabIndex = 11;
			this.dialogSeparator2.Title = "2458=Account ";
			// 
			// dialogSeparator1
			// 
			this.dialogSeparator1.Location = new System.Drawing.Point(1, 2);
			this.dialogSeparator1.Name = "dialogSeparator1";
			this.dialogSeparator1.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator1.TabIndex = 2;
			this.dialogSeparator1.Title = "2457=General Information";
			// 
			// checkChangeLock
			// 
			this.checkChangeLock.Location = new System.Drawing.Point(48, 207);
			this.checkChangeLock.Name = "checkChangeLock";
			this.checkChangeLock.Size = new System.Drawing.Size(282, 24);
			this.checkChangeLock.TabIndex = 14;
			this.checkChangeLock.Text = "2462=Lock";
			// 
			// textLockState
			// 
			this.textLockState.BackColor = System.Drawing.SystemColors.Control;
			this.textLockState.Enabled = false;
			this.textLockState.ForeColor = System.Drawing.SystemColors.WindowText;
			this.textLockState.Location = new System.Drawing.Point(187, 185);
			this.textLockState.Name = "textLockState";
			this.textLockState.Size = new System.Drawing.Size(143, 20);
			this.textLockState.TabIndex = 13;
			this.textLockState.Text = "";
			// 
			// checkResetPassword
			// 
			this.checkResetPassword.Location = new System.Drawing.Point(48, 234);
			this.checkResetPassword.Name = "checkResetPassword";
			this.checkResetPassword.Size = new System.Drawing.Size(282, 24);
			this.checkResetPassword.TabIndex = 15;
			this.checkResetPassword.Text = "2464=Reset Password";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(48, 187);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(125, 16);
			this.label20.TabIndex = 12;
			this.label20.Text = "2459=State";
			// 
			// textEmail
			// 
			this.textEmail.BackColor = System.Drawing.Color.White;
			this.textEmail.Location = new System.Drawing.Point(188, 78);
			this.textEmail.Name = "textEmail";
			this.textEmail.Size = new System.Drawing.Size(143, 20);
			this.textEmail.TabIndex = 8;
			this.textEmail.Text = "";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(48, 80);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(105, 16);
			this.label9.TabIndex = 7;
			this.label9.Text = "2456=Email";
			// 
			// tabPhone
			// 
			this.tabPhone.Controls.Add(this.pictureBox8);
			this.tabPhone.Controls.Add(this.label6);
			this.tabPhone.Controls.Add(this.pictureBox6);
			this.tabPhone.Controls.Add(this.pictureBox4);
			this.tabPhone.Controls.Add(this.pictureBox5);
			this.tabPhone.Controls.Add(this.pictureBox3);
			this.tabPhone.Controls.Add(this.dialogSeparator4);
			this.tabPhone.Controls.Add(this.dialogSeparator3);
			this.tabPhone.Controls.Add(this.lblOffice2SetType);
			this.tabPhone.Controls.Add(this.textCellular);
			this.tabPhone.Controls.Add(this.textOffice);
			this.tabPhone.Controls.Add(this.textHome);
			this.tabPhone.Controls.Add(this.labelCellular);
			this.tabPhone.Controls.Add(this.labelHome);
			this.tabPhone.Controls.Add(this.labelOffice2);
			this.tabPhone.Controls.Add(this.comboCallBarring);
			this.tabPhone.Controls.Add(this.label19);
			this.tabPhone.Controls.Add(this.comboDeviceLanguage);
			this.tabPhone.Controls.Add(this.label18);
			this.tabPhone.Controls.Add(this.checkNomadicRight);
			this.tabPhone.Controls.Add(this.lblSetType);
			this.tabPhone.Controls.Add(this.textEDN);
			this.tabPhone.Controls.Add(this.labelEdn);
			this.tabPhone.Controls.Add(this.labelOther);
			this.tabPhone.Controls.Add(this.textOtherNumber);
			this.tabPhone.Location = new System.Drawing.Point(4, 22);
			this.tabPhone.Name = "tabPhone";
			this.tabPhone.Size = new System.Drawing.Size(348, 263);
			this.tabPhone.TabIndex = 1;
			this.tabPhone.Text = "2454=Phone";
			// 
			// pictureBox8
			// 
			this.pictureBox8.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox8.Image")));
			this.pictureBox8.Location = new System.Drawing.Point(26, 219);
			this.pictureBox8.Name = "pictureBox8";
			this.pictureBox8.Size = new System.Drawing.Size(16, 16);
			this.pictureBox8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox8.TabIndex = 89;
			this.pictureBox8.TabStop = false;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(48, 101);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(136, 16);
			this.label6.TabIndex = 24;
			this.label6.Text = "2470=Nomadic Right";
			// 
			// pictureBox6
			// 
			this.pictureBox6.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox6.Image")));
			this.pictureBox6.Location = new System.Drawing.Point(26, 197);
			this.pictureBox6.Name = "pictureBox6";
			this.pictureBox6.Size = new System.Drawing.Size(16, 16);
			this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox6.TabIndex = 88;
			this.pictureBox6.TabStop = false;
			// 
			// pictureBox4
			// 
			this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new System.Drawing.Point(26, 173);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(16, 16);
			this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox4.TabIndex = 87;
			this.pictureBox4.TabStop = false;
			// 
			// pictureBox5
			// 
			this.pictureBox5.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox5.Image")));
			this.pictureBox5.Location = new System.Drawing.Point(26, 149);
			this.pictureBox5.Name = "pictureBox5";
			this.pictureBox5.Size = new System.Drawing.Size(16, 16);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox5.TabIndex = 86;
			this.pictureBox5.TabStop = false;
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(10, 28);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(32, 32);
			this.pictureBox3.TabIndex = 84;
			this.pictureBox3.TabStop = false;
			// 
			// dialogSeparator4
			// 
			this.dialogSeparator4.Location = new System.Drawing.Point(1, 123);
			this.dialogSeparator4.Name = "dialogSeparator4";
			this.dialogSeparator4.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator4.TabIndex = 26;
			this.dialogSeparator4.Title = "2466=Other Phones";
			// 
			// dialogSeparator3
			// 
			this.dialogSeparator3.Location = new System.Drawing.Point(1, 2);
			this.dialogSeparator3.Name = "dialogSeparator3";
			this.dialogSeparator3.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator3.TabIndex = 79;
			this.dialogSeparator3.Title = "2465=Main Phone Set";
			// 
			// lblOffice2SetType
			// 
			this.lblOffice2SetType.Location = new System.Drawing.Point(275, 151);
			this.lblOffice2SetType.Name = "lblOffice2SetType";
			this.lblOffice2SetType.Size = new System.Drawing.Size(55, 16);
			this.lblOffice2SetType.TabIndex = 29;
			this.lblOffice2SetType.Text = "Mobile 200";
			this.lblOffice2SetType.Visible = false;
			// 
			// textCellular
			// 
			this.textCellular.BackColor = System.Drawing.SystemColors.Info;
			this.textCellular.Location = new System.Drawing.Point(188, 195);
			this.textCellular.Name = "textCellular";
			this.textCellular.Size = new System.Drawing.Size(143, 20);
			this.textCellular.TabIndex = 33;
			this.textCellular.Text = "";
			// 
			// textOffice
			// 
			this.textOffice.BackColor = System.Drawing.SystemColors.Info;
			this.textOffice.Location = new System.Drawing.Point(188, 149);
			this.textOffice.Name = "textOffice";
			this.textOffice.Size = new System.Drawing.Size(80, 20);
			this.textOffice.TabIndex = 28;
			this.textOffice.Text = "";
			// 
			// textHome
			// 
			this.textHome.BackColor = System.Drawing.SystemColors.Info;
			this.textHome.Location = new System.Drawing.Point(188, 172);
			this.textHome.Name = "textHome";
			this.textHome.Size = new System.Drawing.Size(143, 20);
			this.textHome.TabIndex = 31;
			this.textHome.Text = "";
			// 
			// labelCellular
			// 
			this.labelCellular.Location = new System.Drawing.Point(48, 197);
			this.labelCellular.Name = "labelCellular";
			this.labelCellular.Size = new System.Drawing.Size(136, 16);
			this.labelCellular.TabIndex = 32;
			this.labelCellular.Text = "2473=Mobile";
			// 
			// labelHome
			// 
			this.labelHome.Location = new System.Drawing.Point(48, 174);
			this.labelHome.Name = "labelHome";
			this.labelHome.Size = new System.Drawing.Size(136, 16);
			this.labelHome.TabIndex = 30;
			this.labelHome.Text = "2472=Home";
			// 
			// labelOffice2
			// 
			this.labelOffice2.Location = new System.Drawing.Point(48, 151);
			this.labelOffice2.Name = "labelOffice2";
			this.labelOffice2.Size = new System.Drawing.Size(136, 16);
			this.labelOffice2.TabIndex = 27;
			this.labelOffice2.Text = "2471=Office 2";
			// 
			// comboCallBarring
			// 
			this.comboCallBarring.BackColor = System.Drawing.SystemColors.Info;
			this.comboCallBarring.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCallBarring.Items.AddRange(new object[] {
																  "Very Low",
																  "Low",
																  "Middle",
																  "High"});
			this.comboCallBarring.Location = new System.Drawing.Point(188, 74);
			this.comboCallBarring.Name = "comboCallBarring";
			this.comboCallBarring.Size = new System.Drawing.Size(143, 21);
			this.comboCallBarring.TabIndex = 23;
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(48, 76);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(136, 16);
			this.label19.TabIndex = 22;
			this.label19.Text = "2469=Call Barring";
			// 
			// comboDeviceLanguage
			// 
			this.comboDeviceLanguage.BackColor = System.Drawing.SystemColors.Info;
			this.comboDeviceLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboDeviceLanguage.Items.AddRange(new object[] {
																	 "English",
																	 "French",
																	 "German",
																	 "Spanish"});
			this.comboDeviceLanguage.Location = new System.Drawing.Point(188, 50);
			this.comboDeviceLanguage.Name = "comboDeviceLanguage";
			this.comboDeviceLanguage.Size = new System.Drawing.Size(143, 21);
			this.comboDeviceLanguage.TabIndex = 21;
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(48, 52);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(136, 16);
			this.label18.TabIndex = 20;
			this.label18.Text = "2468=Device Language";
			// 
			// checkNomadicRight
			// 
			this.checkNomadicRight.Location = new System.Drawing.Point(183, 99);
			this.checkNomadicRight.Name = "checkNomadicRight";
			this.checkNomadicRight.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkNomadicRight.Size = new System.Drawing.Size(20, 21);
			this.checkNomadicRight.TabIndex = 25;
			this.checkNomadicRight.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.checkNomadicRight.CheckedChanged += new System.EventHandler(this.checkNomadicRight_CheckedChanged);
			// 
			// lblSetType
			// 
			this.lblSetType.Location = new System.Drawing.Point(275, 28);
			this.lblSetType.Name = "lblSetType";
			this.lblSetType.Size = new System.Drawing.Size(55, 16);
			this.lblSetType.TabIndex = 19;
			this.lblSetType.Text = "Advanced";
			this.lblSetType.Visible = false;
			// 
			// textEDN
			// 
			this.textEDN.BackColor = System.Drawing.SystemColors.Control;
			this.textEDN.Enabled = false;
			this.textEDN.Location = new System.Drawing.Point(188, 26);
			this.textEDN.Name = "textEDN";
			this.textEDN.Size = new System.Drawing.Size(80, 20);
			this.textEDN.TabIndex = 18;
			this.textEDN.Text = "";
			// 
			// labelEdn
			// 
			this.labelEdn.Location = new System.Drawing.Point(48, 28);
			this.labelEdn.Name = "labelEdn";
			this.labelEdn.Size = new System.Drawing.Size(136, 16);
			this.labelEdn.TabIndex = 17;
			this.labelEdn.Text = "2467=Office";
			// 
			// labelOther
			// 
			this.labelOther.Location = new System.Drawing.Point(48, 220);
			this.labelOther.Name = "labelOther";
			this.labelOther.Size = new System.Drawing.Size(136, 16);
			this.labelOther.TabIndex = 34;
			this.labelOther.Text = "2474=Other";
			// 
			// textOtherNumber
			// 
			this.textOtherNumber.BackColor = System.Drawing.SystemColors.Info;
			this.textOtherNumber.Location = new System.Drawing.Point(188, 218);
			this.textOtherNumber.Name = "textOtherNumber";
			this.textOtherNumber.Size = new System.Drawing.Size(143, 20);
			this.textOtherNumber.TabIndex = 35;
			this.textOtherNumber.Text = "";
			// 
			// tabPIMphony
			// 
			this.tabPIMphony.Controls.Add(this.label12);
			this.tabPIMphony.Controls.Add(this.pictureBox2);
			this.tabPIMphony.Controls.Add(this.pictureBox1);
			this.tabPIMphony.Controls.Add(this.dialogSeparator6);
			this.tabPIMphony.Controls.Add(this.dialogSeparator5);
			this.tabPIMphony.Controls.Add(this.checkUpdate);
			this.tabPIMphony.Controls.Add(this.textStateConnected);
			this.tabPIMphony.Controls.Add(this.textStateConfigured);
			this.tabPIMphony.Controls.Add(this.label25);
			this.tabPIMphony.Controls.Add(this.textPhoneType);
			this.tabPIMphony.Controls.Add(this.textVersion);
			this.tabPIMphony.Controls.Add(this.label14);
			this.tabPIMphony.Controls.Add(this.label13);
			this.tabPIMphony.Controls.Add(this.textProfile);
			this.tabPIMphony.Controls.Add(this.label10);
			this.tabPIMphony.Location = new System.Drawing.Point(4, 22);
			this.tabPIMphony.Name = "tabPIMphony";
			this.tabPIMphony.Size = new System.Drawing.Size(348, 263);
			this.tabPIMphony.TabIndex = 2;
			this.tabPIMphony.Text = "2350=PIMphony";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(48, 187);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(105, 16);
			this.label12.TabIndex = 47;
			this.label12.Text = "2479=Update Now";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(10, 28);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(32, 32);
			this.pictureBox2.TabIndex = 83;
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(10, 162);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 82;
			this.pictureBox1.TabStop = false;
			// 
			// dialogSeparator6
			// 
			this.dialogSeparator6.Location = new System.Drawing.Point(2, 133);
			this.dialogSeparator6.Name = "dialogSeparator6";
			this.dialogSeparator6.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator6.TabIndex = 44;
			this.dialogSeparator6.Title = "2475=Online Update";
			// 
			// dialogSeparator5
			// 
			this.dialogSeparator5.Location = new System.Drawing.Point(1, 2);
			this.dialogSeparator5.Name = "dialogSeparator5";
			this.dialogSeparator5.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator5.TabIndex = 80;
			this.dialogSeparator5.Title = "2457=General Information";
			// 
			// checkUpdate
			// 
			this.checkUpdate.Location = new System.Drawing.Point(163, 183);
			this.checkUpdate.Name = "checkUpdate";
			this.checkUpdate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkUpdate.Size = new System.Drawing.Size(19, 24);
			this.checkUpdate.TabIndex = 48;
			this.checkUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textStateConnected
			// 
			this.textStateConnected.BackColor = System.Drawing.SystemColors.Control;
			this.textStateConnected.Enabled = false;
			this.textStateConnected.Location = new System.Drawing.Point(168, 97);
			this.textStateConnected.Name = "textStateConnected";
			this.textStateConnected.ReadOnly = true;
			this.textStateConnected.Size = new System.Drawing.Size(163, 20);
			this.textStateConnected.TabIndex = 43;
			this.textStateConnected.Text = "";
			this.textStateConnected.Visible = false;
			// 
			// textStateConfigured
			// 
			this.textStateConfigured.BackColor = System.Drawing.SystemColors.Control;
			this.textStateConfigured.Enabled = false;
			this.textStateConfigured.Location = new System.Drawing.Point(168, 73);
			this.textStateConfigured.Name = "textStateConfigured";
			this.textStateConfigured.ReadOnly = true;
			this.textStateConfigured.Size = new System.Drawing.Size(163, 20);
			this.textStateConfigured.TabIndex = 42;
			this.textStateConfigured.Text = "";
			this.textStateConfigured.Visible = false;
			// 
			// label25
			// 
			this.label25.Location = new System.Drawing.Point(48, 75);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(105, 16);
			this.label25.TabIndex = 41;
			this.label25.Text = "2459=State";
			this.label25.Visible = false;
			// 
			// textPhoneType
			// 
			this.textPhoneType.BackColor = System.Drawing.SystemColors.Control;
			this.textPhoneType.Enabled = false;
			this.textPhoneType.Location = new System.Drawing.Point(168, 49);
			this.textPhoneType.Name = "textPhoneType";
			this.textPhoneType.ReadOnly = true;
			this.textPhoneType.Size = new System.Drawing.Size(163, 20);
			this.textPhoneType.TabIndex = 40;
			this.textPhoneType.Text = "";
			// 
			// textVersion
			// 
			this.textVersion.BackColor = System.Drawing.SystemColors.Control;
			this.textVersion.Enabled = false;
			this.textVersion.Location = new System.Drawing.Point(168, 159);
			this.textVersion.Name = "textVersion";
			this.textVersion.ReadOnly = true;
			this.textVersion.Size = new System.Drawing.Size(163, 20);
			this.textVersion.TabIndex = 46;
			this.textVersion.Text = "";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(48, 51);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(105, 16);
			this.label14.TabIndex = 39;
			this.label14.Text = "2477=Type";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(48, 161);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(105, 16);
			this.label13.TabIndex = 45;
			this.label13.Text = "2478=Current Version";
			// 
			// textProfile
			// 
			this.textProfile.BackColor = System.Drawing.SystemColors.Control;
			this.textProfile.Enabled = false;
			this.textProfile.Location = new System.Drawing.Point(168, 25);
			this.textProfile.Name = "textProfile";
			this.textProfile.ReadOnly = true;
			this.textProfile.Size = new System.Drawing.Size(163, 20);
			this.textProfile.TabIndex = 38;
			this.textProfile.Text = "";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(48, 27);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(105, 16);
			this.label10.TabIndex = 37;
			this.label10.Text = "2476=Profile";
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.pnlNomadic);
			this.tabSettings.Controls.Add(this.radioNewFwdMode);
			this.tabSettings.Controls.Add(this.radioCurrentFwdMode);
			this.tabSettings.Controls.Add(this.comboForwardState);
			this.tabSettings.Controls.Add(this.pictureForward);
			this.tabSettings.Controls.Add(this.dialogSeparator7);
			this.tabSettings.Controls.Add(this.comboTextFwd);
			this.tabSettings.Location = new System.Drawing.Point(4, 22);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.Size = new System.Drawing.Size(348, 263);
			this.tabSettings.TabIndex = 4;
			this.tabSettings.Text = "2455=Settings";
			// 
			// pnlNomadic
			// 
			this.pnlNomadic.Controls.Add(this.comboTextNomadic);
			this.pnlNomadic.Controls.Add(this.radioNomadicDisable);
			this.pnlNomadic.Controls.Add(this.radioNomadicEnable);
			this.pnlNomadic.Controls.Add(this.labelNomadicMode);
			this.pnlNomadic.Controls.Add(this.pictureNomadic);
			this.pnlNomadic.Controls.Add(this.dialogSeparator8);
			this.pnlNomadic.Location = new System.Drawing.Point(0, 128);
			this.pnlNomadic.Name = "pnlNomadic";
			this.pnlNomadic.Size = new System.Drawing.Size(337, 116);
			this.pnlNomadic.TabIndex = 91;
			// 
			// comboTextNomadic
			// 
			this.comboTextNomadic.BackColor = System.Drawing.SystemColors.Window;
			this.comboTextNomadic.Location = new System.Drawing.Point(170, 27);
			this.comboTextNomadic.Name = "comboTextNomadic";
			this.comboTextNomadic.Size = new System.Drawing.Size(160, 21);
			this.comboTextNomadic.TabIndex = 92;
			// 
			// radioNomadicDisable
			// 
			this.radioNomadicDisable.Location = new System.Drawing.Point(48, 56);
			this.radioNomadicDisable.Name = "radioNomadicDisable";
			this.radioNomadicDisable.Size = new System.Drawing.Size(282, 24);
			this.radioNomadicDisable.TabIndex = 91;
			this.radioNomadicDisable.Text = "2520=Disable";
			this.radioNomadicDisable.CheckedChanged += new System.EventHandler(this.radioNomadicDisable_CheckedChanged);
			// 
			// radioNomadicEnable
			// 
			this.radioNomadicEnable.Location = new System.Drawing.Point(48, 27);
			this.radioNomadicEnable.Name = "radioNomadicEnable";
			this.radioNomadicEnable.Size = new System.Drawing.Size(118, 24);
			this.radioNomadicEnable.TabIndex = 90;
			this.radioNomadicEnable.Text = "2521=Enable";
			// 
			// labelNomadicMode
			// 
			this.labelNomadicMode.Location = new System.Drawing.Point(235, 91);
			this.labelNomadicMode.Name = "labelNomadicMode";
			this.labelNomadicMode.Size = new System.Drawing.Size(91, 16);
			this.labelNomadicMode.TabIndex = 88;
			this.labelNomadicMode.Visible = false;
			// 
			// pictureNomadic
			// 
			this.pictureNomadic.Location = new System.Drawing.Point(15, 29);
			this.pictureNomadic.Name = "pictureNomadic";
			this.pictureNomadic.Size = new System.Drawing.Size(16, 16);
			this.pictureNomadic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureNomadic.TabIndex = 87;
			this.pictureNomadic.TabStop = false;
			// 
			// dialogSeparator8
			// 
			this.dialogSeparator8.Location = new System.Drawing.Point(0, 0);
			this.dialogSeparator8.Name = "dialogSeparator8";
			this.dialogSeparator8.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator8.TabIndex = 86;
			this.dialogSeparator8.Title = "2109=Nomadic";
			// 
			// radioNewFwdMode
			// 
			this.radioNewFwdMode.Location = new System.Drawing.Point(48, 58);
			this.radioNewFwdMode.Name = "radioNewFwdMode";
			this.radioNewFwdMode.Size = new System.Drawing.Size(13, 24);
			this.radioNewFwdMode.TabIndex = 50;
			// 
			// radioCurrentFwdMode
			// 
			this.radioCurrentFwdMode.Location = new System.Drawing.Point(48, 29);
			this.radioCurrentFwdMode.Name = "radioCurrentFwdMode";
			this.radioCurrentFwdMode.Size = new System.Drawing.Size(282, 24);
			this.radioCurrentFwdMode.TabIndex = 49;
			// 
			// comboForwardState
			// 
			this.comboForwardState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboForwardState.Location = new System.Drawing.Point(64, 58);
			this.comboForwardState.Name = "comboForwardState";
			this.comboForwardState.Size = new System.Drawing.Size(266, 21);
			this.comboForwardState.TabIndex = 51;
			this.comboForwardState.Click += new System.EventHandler(this.comboForwardState_Click);
			this.comboForwardState.SelectionChangeCommitted += new System.EventHandler(this.comboForwardState_SelectionChangeCommitted);
			// 
			// pictureForward
			// 
			this.pictureForward.Location = new System.Drawing.Point(15, 31);
			this.pictureForward.Name = "pictureForward";
			this.pictureForward.Size = new System.Drawing.Size(16, 16);
			this.pictureForward.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureForward.TabIndex = 84;
			this.pictureForward.TabStop = false;
			// 
			// dialogSeparator7
			// 
			this.dialogSeparator7.Location = new System.Drawing.Point(1, 2);
			this.dialogSeparator7.Name = "dialogSeparator7";
			this.dialogSeparator7.Size = new System.Drawing.Size(330, 19);
			this.dialogSeparator7.TabIndex = 81;
			this.dialogSeparator7.Title = "2480=Forward";
			// 
			// comboTextFwd
			// 
			this.comboTextFwd.BackColor = System.Drawing.SystemColors.Window;
			this.comboTextFwd.Location = new System.Drawing.Point(170, 86);
			this.comboTextFwd.Name = "comboTextFwd";
			this.comboTextFwd.Size = new System.Drawing.Size(160, 21);
			this.comboTextFwd.TabIndex = 52;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(267, 302);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(84, 26);
			this.btnCancel.TabIndex = 54;
			this.btnCancel.Text = "2000=&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(180, 302);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(84, 26);
			this.btnOk.TabIndex = 53;
			this.btnOk.Text = "2352=&Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// imageListForward
			// 
			this.imageListForward.ImageSize = new System.Drawing.Size(32, 32);
			this.imageListForward.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListForward.ImageStream")));
			this.imageListForward.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "";
			// 
			// Properties
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 340);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.tabControl1);
			this.DockPadding.All = 6;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.helpProvider1.SetHelpKeyword(this, "Operator.htm");
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TopicId);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Properties";
			this.helpProvider1.SetShowHelp(this, true);
			this.Text = "2450=Properties";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Properties_Paint);
			this.tabControl1.ResumeLayout(false);
			this.tabPerson.ResumeLayout(false);
			this.tabPhone.ResumeLayout(false);
			this.tabPIMphony.ResumeLayout(false);
			this.tabSettings.ResumeLayout(false);
			this.pnlNomadic.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Clicking the forward combo selects the new-forward radio, because the forward choice is
		/// only checked and written when radioNewFwdMode is checked.
		/// </summary>
		private void comboForwardState_Click(object sender, System.EventArgs e)
		{
			SetChecked(radioNewFwdMode,true);
		}

		/// <summary>
		/// Raised by OperatorPassword after an admin login, or called directly in Self mode; it
		/// starts the write on a new thread so the UI thread is free during the server calls.
		/// </summary>
		private void PasswordForm_AdminLogged( object sender, EventArgs e)
		{
			Thread thdWriteProp = new Thread(new ThreadStart(WritePropThreadProc));
			thdWriteProp.Start();			
		}
		/// <summary>
		/// In View mode it just closes. Otherwise it records whether the profile and the state
		/// differ from the loaded objects and closes if neither does. It then validates the names
		/// and starts the write, in Operator mode only after the admin login event.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool bChangeProfile = (m_EditMode !=eEditionMode.View);

			if( bChangeProfile == true )
			{
				// Both flags must be set here, before the worker starts, because
				// WritePropThreadProc reads them and does not recompute them.
				m_bProfileChanges	= UserProfileHasChanged();
				m_bStateChanges		= UserStateHasChanged();
				 
				if(m_bProfileChanges || m_bStateChanges)
				{
					// Final state of Login and First name name 
					string strFirstName	= this.textFirstName.Text;
					string strLastName	= this.textLastName.Text;
                    
					// A non empty name must begin with a letter ('*' also allowed for the last name)
                    bool bLastNameError = !(
                           (0 == strLastName.Length && 0 == strFirstName.Length)
                        || (0 != strLastName.Length 
                            && (Char.IsLetter(strLastName, 0) || strLastName.StartsWith("*"))));
                    // Examples: last "Smith" with empty first passes, both empty passes, and last
                    // "*x" passes; empty last with first "Anna" fails, because a first name needs
                    // a last name; first "2nd" fails because it does not begin with a letter.
                    bool bFirstNameError = (0 != strFirstName.Length 
                        && Char.IsLetter(strFirstName, 0) == false);

					// On failure the form stays open with the error label shown, and nothing is
					// written.
					if (bLastNameError || bFirstNameError)
					{
						ErrorLbl.Enabled = true;
						ErrorLbl.Visible = true;
						ErrorLbl.Text = cLocalizeBlf.Localizer.GetString("3000=Improper first name or last name.");
						return;
					}
					else 
					{
						ErrorLbl.Visible = false;

						if (m_EditMode == eEditionMode.Operator)
						{
							// Nothing is written here; only the AdminLogged event from this login
							// starts the write thread.
							OperatorPassword oPass = new OperatorPassword();
							oPass.AdminLogged += new EventHandler( PasswordForm_AdminLogged);
							oPass.LoginAdmin();
						}
						else
						{
							PasswordForm_AdminLogged( this, EventArgs.Empty);
						}
					}
				}
				else
				{
					// Nothing differs from the loaded values, so no server call is made.
					this.Close();
				}

			}
			else
			{
				this.Close();
			}
		}//eof btnOk_Click


		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// SetForwardState also calls this, with EventArgs.Empty. It shows the secondary combo that
		/// fits the option: Immediate gets the phone labels, Text gets the saved messages, and
		/// voice mail and cancel keep it hidden.
		/// </summary>
		private void comboForwardState_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if( comboForwardState.SelectedItem != null)
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.INFO, AocCommon.Category.Generic, this.ToString() + " Selected new forward state: " + comboForwardState.SelectedItem.ToString());
			}

			comboTextFwd.Visible = false;
			switch( comboForwardState.SelectedIndex)
			{
				case s_iForwardImmediateOnVoiceMail:
					break;
				case s_iForwardImmediate:
					// SetComboTextList clears the list, refills it from the current number boxes
					// and makes the combo visible.
					SetComboTextList(comboTextFwd);
					break;
				case s_iForwardCancel:
					break;
				case s_iForwardText:
					// Cleared first so that choosing Text again does not add the saved messages
					// twice.
					comboTextFwd.Items.Clear();
					this.LoadFwdTextMessages();
					comboTextFwd.Visible = true;
					break;
				default:
					break;
			}	
		}

		/// <summary>
		/// Tabs are removed here, on the UI thread, after Init (on its worker thread) has cleared
		/// bPimphonyInstalled and called Invalidate. The Contains checks make each removal happen
		/// once. The previous selection is kept if it is still a valid index, otherwise the last
		/// tab is chosen.
		/// </summary>
		private void Properties_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int iSelectedTab = tabControl1.SelectedIndex;

			// Hide the PIMphony tab when PIMphony is not installed
			if( bPimphonyInstalled == false)
			{
				this.SuspendLayout();
				if( tabControl1.Controls.Contains(tabPIMphony))
				{
					tabControl1.Controls.Remove(tabPIMphony);
					// Example: four tabs with index 3 selected; after tabPIMphony is removed three
					// remain, 3 is not below 3, so index 2 is selected, which is now the settings
					// tab.
					if( iSelectedTab < tabControl1.Controls.Count)
					{
						tabControl1.SelectedIndex = iSelectedTab;
					}
					else
					{
						tabControl1.SelectedIndex = tabControl1.Controls.Count - 1;
					}
				}
				this.ResumeLayout();
			}

			// Hide the settings tab when the device is busy
			if( ((m_CurrentState & AocDial.Supervision.DeviceStates.DS_BUSY) == AocDial.Supervision.DeviceStates.DS_BUSY))
			{
				// A busy device loses the settings tab altogether; the CurrentState setter has
				// already disabled it.
				this.SuspendLayout();
				if( tabControl1.Controls.Contains(tabSettings))
				{
					tabControl1.Controls.Remove(tabSettings);
					if( iSelectedTab < tabControl1.Controls.Count)
					{
						tabControl1.SelectedIndex = iSelectedTab;
					}
					else
					{
						tabControl1.SelectedIndex = tabControl1.Controls.Count - 1;
					}
				}
				this.ResumeLayout();
			}
		}

#region Public properties
		/// <summary>
		/// Both name setters go through SetText, which marshals to the UI thread, and rebuild the
		/// window title from the current text of both boxes.
		/// </summary>
		public string FirstName
		{
			get
			{
				return this.textFirstName.Text;
			}
			set
			{
				SetText(this.textFirstName,value);
				// Example: setting FirstName to "Anna" while the last name is still empty gives a
				// title ending in ": Anna " with a trailing space, until LastName is set.
				SetText(this,cLocalizeBlf.Localizer.GetString("2450=Properties") + ": " + FirstName + " " + LastName);
			}
		}
		public string LastName
		{
			get
			{
				return this.textLastName.Text;
			}
			set
			{
				SetText(this.textLastName,value);
				SetText(this,cLocalizeBlf.Localizer.GetString("2450=Properties") + ": " + FirstName + " " + LastName);
			}
		}
		public string Email
		{
			get
			{
				return this.textEmail.Text;
			}
			set
			{
				SetText(this.textEmail,value);
			}
		}

		/// <summary>
		/// This setter and the ones below assign the control directly, unlike FirstName, so they
		/// are meant to be called from the UI thread.
		/// </summary>
		public string PcxSite
		{
			get
			{
				return textSite.Text;
			}
			set
			{
				this.textSite.Text = value;
			}
		}
		/// <summary>
		/// Identifies the user, together with PcxGuid, when Init fetches the profile and state, so
		/// it must be set before Show.
		/// </summary>
		public string Edn
		{
			get
			{
				return this.textEDN.Text;
			}
			set
			{
				this.textEDN.Text = value;
			}
		}
		public string Office
		{
			get
			{
				return this.textOffice.Text;
			}
			set
			{
				this.textOffice.Text = value;
			}
		}
		public string Home
		{
			get
			{
				return this.textHome.Text;
			}
			set
			{
				this.textHome.Text = value;
			}
		}
		public string Mobile
		{
			get
			{
				return this.textCellular.Text;
			}
			set
			{
				this.textCellular.Text = value;
			}
		}
		public string OtherPhone
		{
			get
			{
				return this.textOtherNumber.Text;
			}
			set
			{
				this.textOtherNumber.Text = value;
			}
		}

		/// <summary>
		/// Reapplies the enable state and colors at once; Init may later disable more controls for
		/// some set types.
		/// </summary>
		public eEditionMode EditMode
		{
			get
			{
				return m_EditMode;
			}
			set
			{
				m_EditMode = value;
				SetEditionMode();
				return;
			}
		}


		/// <summary>
		/// The getter casts the current tab index to eTabSelection; the setter maps TabDefault to
		/// the person tab.
		/// </summary>
		public eTabSelection SelectedTab
		{
			get
			{
				return (eTabSelection)tabControl1.SelectedIndex;
			}
			set
			{
				if( value != eTabSelection.TabDefault )
				{
					tabControl1.SelectedIndex = (int)value;
				}
				else
				{
					if( value == eTabSelection.TabDefault )
					{
						tabControl1.SelectedIndex = (int)eTabSelection.TabPerson;
					}
				}
			}
		}

		/// <summary>
		/// Read only when SetEditionMode runs, so set it before EditMode.
		/// </summary>
		public AocDial.Supervision.SiteLocation LocalSite
		{
			get
			{
				return m_LocalSite;
			}
			set
			{
				m_LocalSite = value;
			}
		}

		/// <summary>
		/// The setter redraws the forward and nomadic icons and rebuilds the nomadic and forward
		/// target lists from the number boxes as they are at that moment.
		/// </summary>
		public AocDial.Supervision.DeviceForwardStates CurrentForwardState
		{
			get
			{
				return m_CurrentForwardState;
			}
			set
			{
				m_CurrentForwardState = value;
				SetForwardState();
				return;
			}
		}

		public AocDial.Supervision.DeviceStates CurrentState
		{
			get
			{
				return m_CurrentState;
			}
			set
			{
				m_CurrentState = value;
				
				if( ((m_CurrentState & AocDial.Supervision.DeviceStates.DS_BUSY) == AocDial.Supervision.DeviceStates.DS_BUSY))
				{
					SetEnabled(tabSettings,false);
					pictureForward.Image = BlfForm.s_imglistState.Images[3];
				}
				else
				{
					SetEnabled(tabSettings,true);
				}
			}
		}

		/// <summary>
		/// Example: "Desk \ Immediate" is shown as "Immediate"; text without the separator is kept
		/// whole.
		/// </summary>
		public string CurrentForwardText
		{
			get
			{
				return this.radioCurrentFwdMode.Text;
			}
			set
			{
				string strValueCopy = string.Empty;

				strValueCopy = value;

				int iSep = value.IndexOf( sSepForward);
				if( iSep != -1)
				{
					strValueCopy = value.Substring(iSep + sSepForward.Length);
				}

				this.radioCurrentFwdMode.Text = strValueCopy;
			}
		}

		/// <summary>
		/// Example: "Nomadic -&gt; 5678 \ Immediate" becomes "Nomadic -&gt; 5678"; Init can later
		/// take "5678" from it as the fallback nomadic home number.
		/// </summary>
		public string CurrentNomadicText
		{
			get
			{
				return this.labelNomadicMode.Text;
			}
			set
			{
				string strValueCopy = string.Empty;

				strValueCopy = value;

				int iSep = value.IndexOf( sSepForward);
				if( iSep != -1)
				{
					strValueCopy = value.Substring(0, iSep);
				}

				this.labelNomadicMode.Text = strValueCopy;
			}
		}

		public string PcxGuid
		{
			get
			{
				return m_PcxGuid;
			}
			set
			{
				m_PcxGuid = value;
			}
		}

		public string EdnPhoneLabel
		{
			get
			{
				return this.labelEdn.Text;
			}
			set
			{
				this.labelEdn.Text = value;
			}
		}
		public string Office2PhoneLabel
		{
			get
			{
				return this.labelOffice2.Text;
			}
			set
			{
				this.labelOffice2.Text = value;
			}
		}
		public string HomePhoneLabel
		{
			get
			{
				return this.labelHome.Text;
			}
			set
			{
				this.labelHome.Text = value;
			}
		}
		public string MobilePhoneLabel
		{
			get
			{
				return this.labelCellular.Text;
			}
			set
			{
				this.labelCellular.Text = value;
			}
		}
		public string OtherPhoneLabel
		{
			get
			{
				return this.labelOther.Text;
			}
			set
			{
				this.labelOther.Text = value;
			}
		}
		/// <summary>
		/// The setter replaces the codes and rebuilds comboDeviceLanguage, which drops any
		/// selection, so set it before Init selects the stored language by its text.
		/// </summary>
		public string[] AvailaibleLanguagesShort
		{
			get
			{
				return m_szAvailaibleLanguagesShort;
			}
			set
			{
				m_szAvailaibleLanguagesShort = value;

				this.comboDeviceLanguage.Items.Clear();
				foreach( string strLangShort in m_szAvailaibleLanguagesShort)
				{
					comboDeviceLanguage.Items.Add( ConvertOXOLanguageToString(strLangShort));
				}
  				
			}
		}

		
		public AocDial.ExtensionItem LocalExt
		{
			get{ return m_LocalExt;}
			set{ m_LocalExt = value;}
		}


#endregion

		/// <summary>
		/// Reads ProgButFwdMsg0 to ProgButFwdMsg9 under BlfForm.strBaseRegistryKey and stops at the
		/// first empty value, so an empty entry hides every later one. If nothing is found, the
		/// localized default messages are used. The caller clears the combo first.
		/// </summary>
		private void LoadFwdTextMessages()
		{
			cRegistry regFwdText = new cRegistry();
			for( int iRegFwdText = 0; iRegFwdText < 10; iRegFwdText++)
			{
				string strValue = regFwdText.GetValue( BlfForm.strBaseRegistryKey, "ProgButFwdMsg" + iRegFwdText, "");
				if( strValue.Length <= 0)
				{
					break;
				}
				comboTextFwd.Items.Add( strValue);
			}
			if( comboTextFwd.Items.Count == 0)
			{
				comboTextFwd.Items.AddRange( m_szTextForwardText);
			}
		}

		/// <summary>
		/// Keeps a most-recent-first list of at most 10 messages: a new text goes to the front, one
		/// overflow entry is dropped from the end, and the whole list is rewritten. Example: 10
		/// saved messages plus a new one gives 11, the last is removed, and ProgButFwdMsg0 to
		/// ProgButFwdMsg9 are written with the new text first.
		/// </summary>
		private void SaveFwdInfoInRegistry()
		{
			// Called from the write thread: it runs again on the form's thread, which owns the combo.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(SaveFwdInfoInRegistry));
				return;
			}
			if( this.comboTextFwd.Text.Length != 0)
			{
				if( this.comboTextFwd.Items.Contains( this.comboTextFwd.Text) == false)
				{
					this.comboTextFwd.Items.Insert(0, this.comboTextFwd.Text);
				}
				if( this.comboTextFwd.Items.Count > 10)
				{
					this.comboTextFwd.Items.RemoveAt( comboTextFwd.Items.Count - 1);
				}
				// Only an unsaved text grows the list; a text already in the list is rewritten in
				// its current position.
				for( int iRegFwdText = 0; iRegFwdText < this.comboTextFwd.Items.Count; ++iRegFwdText)
				{
					new cRegistry().SetValue(BlfForm.strBaseRegistryKey, 
						"ProgButFwdMsg" + iRegFwdText, 
						comboTextFwd.Items[iRegFwdText].ToString());
				}
			}
		}

		/// <summary>
		/// Runs on the thread started by PasswordForm_AdminLogged. It applies and sends the
		/// profile, then the state only if every step so far returned 0, logs the admin out in
		/// Operator mode, reports a non-zero code, and closes the form whatever the outcome.
		/// </summary>
		private void WritePropThreadProc()
		{
			SetCursor(this, Cursors.WaitCursor);
			SetEnabled(tabControl1, false);

			int iReturnCode = 0;

			if (m_EditMode == eEditionMode.Operator)
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, 
					AocCommon.Severity.INFO, AocCommon.Category.Generic, 
					this.ToString() + " Admin Logged in, writing UserProperties/UserState to CentralServices");
			}
			else
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.INFO, AocCommon.Category.Generic,
					this.ToString() + " User logged in, writing his own UserProperties/UserState to CentralServices");
			}

            SetCursor(this, Cursors.WaitCursor);
            if (this.m_bProfileChanges)
            {
                // The edits first go into the local m_UserProfile; SetUserProfile sends it only
                // when that step returned 0.
                iReturnCode = UpdateUserProfileChanges();
                if (iReturnCode == 0)
                {
                    // No error in sub routine 
                    iReturnCode = BlfForm.m_CentralServices.SetUserProfile(m_UserProfile);
                }
            }
			if (this.m_bStateChanges && iReturnCode == 0)
			{
                // UpdateUserStateChanges starts by copying names and password status from
                // m_UserProfile, so it must follow the profile edits above to pass them on to the
                // state.
                iReturnCode = UpdateUserStateChanges();
				if (iReturnCode == 0)
				{
					iReturnCode = BlfForm.m_CentralServices.SetUserState(m_UserState);
				}
			}

			if (m_EditMode == eEditionMode.Operator)
			{
				// Runs whether the writes succeeded or not, so an admin login never outlives this
				// save.
				BlfForm.m_CentralServices.LogoutAdmin();
			}
			SetCursor(this, Cursors.Default);
			if(iReturnCode != 0)
			{
				// The text comes from cErrorMessage for the first non-zero code, which may be from
				// a local write or from the server call.
				Message Msg = new Message(
					cErrorMessage.GetErrorMessageFromCode(iReturnCode),
					cLocalizeBlf.Localizer.GetString("2511=Change user properties"));
				this.Invoke(new DelegateShowDialog(Msg.ShowDialog));
			}
			SetEnabled(tabControl1, true);
			SetCursor(this, Cursors.Default);
			// Closes after errors too, so a failed save is not kept open for retry; the message
			// and the close run on the form's thread, which owns the form (closed, it takes no
			// more calls).
			this.Invoke(new MethodInvoker(this.Close));
		}

		private void LocalizeFormStrings()
		{
			// Each "id=text" entry is replaced in place by what the localizer returns for it, so
			// later code only sees the localized captions.
			for( int iLocCallBarring = m_szCallBarring.GetLowerBound(0); iLocCallBarring <= m_szCallBarring.GetUpperBound(0); ++iLocCallBarring)
			{
				m_szCallBarring.SetValue(cLocalizeBlf.Localizer.GetString(m_szCallBarring.GetValue(iLocCallBarring).ToString()), iLocCallBarring);
			}

			for( int iLocTextFwd = m_szTextForwardText.GetLowerBound(0); iLocTextFwd <= m_szTextForwardText.GetUpperBound(0); ++iLocTextFwd)
			{
				m_szTextForwardText.SetValue(cLocalizeBlf.Localizer.GetString(m_szTextForwardText.GetValue(iLocTextFwd).ToString()), iLocTextFwd);
			}
			s_strForwardImmediateOnVoiceMail = cLocalizeBlf.Localizer.GetString("2509=Immediate on voice mail");
			s_strForwardImmediate = cLocalizeBlf.Localizer.GetString("2508=Immediate");
			s_strForwardText = cLocalizeBlf.Localizer.GetString("2507=Text");
			s_strForwardCancel = cLocalizeBlf.Localizer.GetString("1010=Cancel");
			s_strForwardNone = cLocalizeBlf.Localizer.GetString("2506=No forward");

			return;
		}

		/// <summary>
		/// Each step runs only while iReturnCode is 0, so the first failing write stops the rest,
		/// and only values that differ from m_UserProfile are written. The result is 0 or the first
		/// error code. An exception is logged, and the code reached so far is returned.
		/// </summary>
		private int UpdateUserProfileChanges()
		{
			// These variable are used to pass read methods of AocCommon
			string strRead;
			int iRead;
			int iValue;
			int iReturnCode = 0;
			try
			{
				// FIRSTNAME
				m_UserProfile.ReadPropertyString("User_firstName", out strRead, out iRead);
				if( this.textFirstName.Text != strRead)
				{
					iReturnCode = m_UserProfile.WritePropertyString("User_firstName", this.textFirstName.Text);
				}

				// LASTNAME
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString("User_name", out strRead, out iRead); 
					if( this.textLastName.Text != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString("User_name", this.textLastName.Text);
					}
				}

				// EMAIL
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_EMAIL_ADDRESS, out strRead, out iRead);
					if( this.textEmail.Text != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString(AocCS.CSUserData.USER_EMAIL_ADDRESS, this.textEmail.Text);
					}
				}

				// LOCK
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyInt("User_pwdStatus", out iValue, out iRead);

					// The lock toggle goes from Locked to Ok or from Ok to Locked; a MustBeChanged
					// status is left alone.
					if (this.checkChangeLock.Checked == true)
					{
						switch((eAccountState)iValue)
						{
							case eAccountState.Locked:
							{
								iReturnCode = m_UserProfile.WritePropertyInt("User_pwdStatus", (int)eAccountState.Ok);
								break;
							}
							case eAccountState.Ok:
							{
								iReturnCode = m_UserProfile.WritePropertyInt("User_pwdStatus", (int)eAccountState.Locked);
								break;
							}
							default:
							{
								break;
							}
						}
					}
				}

				// RESET
				if( iReturnCode == 0 && checkResetPassword.Checked == true )
				{
					// Runs after the lock step, so when both boxes are ticked on a locked account,
					// the status ends as MustBeChanged.
					iReturnCode = m_UserProfile.WritePropertyInt("User_pwdStatus", (int)eAccountState.MustBeChanged);
				}

				// OFFICE
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, out strRead, out iRead);
					// Numbers are shown in dialable form but compared and stored in the form
					// GetNetworkNumber gives, using the local origin.
					string strCompare = GetNetworkNumber( this.textOffice.Text, false);
					if( strCompare != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, strCompare);
					}
				}
				// HOME
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, out strRead, out iRead);
					string strCompare = GetNetworkNumber( this.textHome.Text, false);
					if( strCompare != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, strCompare);
					}
				}
				// CELLULAR
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, out strRead, out iRead);
					string strCompare = GetNetworkNumber(this.textCellular.Text, false);
					if( strCompare != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, strCompare);
					}
				}
				// OTHER
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, out strRead, out iRead);
					string strCompare = GetNetworkNumber(this.textOtherNumber.Text, false);
					if( strCompare != strRead)
					{
						iReturnCode = m_UserProfile.WritePropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, strCompare);
					}
				}

				// NOMADIC RIGHT
				if( iReturnCode == 0)
				{
					m_UserProfile.ReadPropertyInt(AocCS.CSUserData.USER_NOMADIC_RIGHT, out iValue, out iRead);
					// A stored value of 0 means no right and 1 or more means the right is granted;
					// a write happens only when the check box crosses between these.
					if( this.checkNomadicRight.Checked == true && iValue == 0)
					{
						iReturnCode = m_UserProfile.WritePropertyInt(AocCS.CSUserData.USER_NOMADIC_RIGHT, 1);
					}
					else if( this.checkNomadicRight.Checked == false && iValue >= 1)
					{
						iReturnCode = m_UserProfile.WritePropertyInt(AocCS.CSUserData.USER_NOMADIC_RIGHT, 0);
					}
				}
			}
			catch( Exception e)
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
					this.ToString() + " Unable to update UserProfile: " + e.Message);
			}
			return iReturnCode;
		} // eof UpdateUserProfile


		/// Firstname, Lastname and password status of UserState are "duplicated" in UserProfile
		/// Theses data are linked together (onload and on edit)
		private int DuplicatedProperties()
		{
			// Copies each value from the profile to the state only where the two differ, in the
			// order first name, last name, password status, and stops at the first failed write.
			int iReturnCode = 0;

			// This variable is used to pass read methods of AocCommon
			string strRead1, strRead2;
			int iRead;

			// Update UserState.FirstName with UserProfile.FirstName
			m_UserProfile.ReadPropertyString("User_firstName", out strRead1, out iRead);
			m_UserState.ReadPropertyString(AocCS.CSUserData.USER_FIRST_NAME, out strRead2, out iRead);
			if(strRead1 != strRead2)
			{
				// Write Properties
				iReturnCode = m_UserState.WritePropertyString(AocCS.CSUserData.USER_FIRST_NAME, strRead1);
			}

			// Update UserState.LastName with UserProfile.LastName
			if(iReturnCode == 0)
			{
				m_UserProfile.ReadPropertyString("User_name", out strRead1, out iRead);
				m_UserState.ReadPropertyString(AocCS.CSUserData.USER_NAME, out strRead2, out iRead);
				if(strRead1 != strRead2)
				{
					// Write Properties
					iReturnCode = m_UserState.WritePropertyString(AocCS.CSUserData.USER_NAME, strRead1);
				}
			}

			// Update UserState.PwdStatus with UserProfile.PwdStatus
			if(iReturnCode == 0)
			{
				int iRead1, iRead2;
				m_UserProfile.ReadPropertyInt("User_pwdStatus", out iRead1, out iRead);
				m_UserState.ReadPropertyInt(AocCS.CSUserData.USER_PWD_STATUS, out iRead2, out iRead);
				if(iRead1 != iRead2)
				{
					// Write Properties
					iReturnCode = m_UserState.WritePropertyInt(AocCS.CSUserData.USER_PWD_STATUS, iRead1);
				}
			}

			return iReturnCode;

		}// eof DuplicatedProperties

		/// <summary>
		/// Applies the dialog's state edits to m_UserState in this order: names and password
		/// status, online update, language, forward, nomadic mode, barring. Each step runs only
		/// while the code is 0. Exceptions are logged, and the code reached so far is returned.
		/// </summary>
		private int UpdateUserStateChanges()
		{
			// These variable are used to pass read methods of AocCommon
			string strRead;
			int iRead;
			int iValue;
			int iReturnCode = 0;
			try
			{
				iReturnCode = DuplicatedProperties();			
				
				// Write Online Update flag if asked (checked in dialog box)
				if(iReturnCode == 0 && checkUpdate.Checked == true)
				{
					// Written as 1 whenever the box is ticked; an unticked box writes nothing.
					iReturnCode = m_UserState.WritePropertyInt(AocCS.CSUserData.ONLINE_UPDATE_TOBEUPDATED, 1);
				}
			
				//  DEVICE LANGUAGE
				if( iReturnCode == 0)
				{
					m_UserState.ReadPropertyString("SetLanguage", out strRead, out iRead);
					if( this.comboDeviceLanguage.SelectedIndex != -1)
					{
						string strLanguage = this.comboDeviceLanguage.Items[comboDeviceLanguage.SelectedIndex].ToString();
						string strLanguageShort = string.Empty;
						int iLoop = 0;
						// Example: with the default codes fr, de, gb, es, the localized English
						// name maps back to "gb"; if both "us" and "gb" were listed, whichever
						// comes first would be written.
						foreach (string strRec in m_szAvailaibleLanguagesShort)
						{
							if( strLanguage == this.ConvertOXOLanguageToString(strRec))
							{
								strLanguageShort = strRec;
								break;
							}
							++iLoop;
						}
						// An empty code means the shown name matched no listed code, and then
						// nothing is written.
						if( strLanguageShort != strRead && strLanguageShort != string.Empty)
						{
							iReturnCode = m_UserState.WritePropertyString("SetLanguage", strLanguageShort);
						}
					}
				}
				if( iReturnCode == 0 && radioNewFwdMode.Checked == true)
				{
					// Each option writes a fixed forwardType and forwardTargetType pair; Immediate
					// and Text also write a target, and Cancel also clears doNotDisturbActivated.
					if( comboForwardState.SelectedIndex != -1)
					{
						switch( comboForwardState.SelectedIndex)
						{
							case s_iForwardImmediateOnVoiceMail:
							{
								iReturnCode = m_UserState.WritePropertyInt("forwardType", 0);
								if( iReturnCode == 0)
								{
									iReturnCode = m_UserState.WritePropertyInt("forwardTargetType", 3);
								}
								break;
							}
							case s_iForwardImmediate:
							{
								iReturnCode = m_UserState.WritePropertyInt("forwardType", 0);
								if( iReturnCode == 0)
								{
									iReturnCode = m_UserState.WritePropertyInt("forwardTargetType", 1);
								}
								if( iReturnCode == 0)
								{
									// calculate edn from text (could be DTMF_Xxx)
									string sNumber =  GetComboTextEdn(this.comboTextFwd.Text);
									// The combo text is either a phone label, turned into that
									// box's number, or a typed number, passed on as it is; either
									// way it is converted with the local origin.
									iReturnCode = m_UserState.WritePropertyString("forwardTargetNumber", GetDialableNumber(sNumber, false));
								}
								break;
							}
							case s_iForwardText:
							{
								iReturnCode = m_UserState.WritePropertyInt("forwardType", 0);
								if( iReturnCode == 0)
								{
									iReturnCode = m_UserState.WritePropertyInt("forwardTargetType", 2);
								}
								if( iReturnCode == 0)
								{
									// A text forward stores the message itself as
									// forwardTargetNumber and records it in the registry list for
									// next time.
									iReturnCode = m_UserState.WritePropertyString("forwardTargetNumber", this.comboTextFwd.Text);
									this.SaveFwdInfoInRegistry();
								}
								break;
							}
							case s_iForwardCancel:
							{

								iReturnCode = m_UserState.WritePropertyInt("forwardType", 1);
								if( iReturnCode == 0)
								{
									iReturnCode = m_UserState.WritePropertyInt("forwardTargetType", 0);
								}
								if( iReturnCode == 0)
								{
									iReturnCode = m_UserState.WritePropertyInt("doNotDisturbActivated", 0);
								}

								break;
							}
							default:
							{
								break;
							}
						}
					}
				}// eof forward

				
				// Nomadic mode is written on every save that gets this far, not only when it
				// changed; with neither radio checked, nothing is written.
				if( iReturnCode == 0)
				{
					if( radioNomadicDisable.Checked == true)
					{
						iReturnCode = m_UserState.WritePropertyInt("NomadicMode", 1);
					}
					else if(radioNomadicEnable.Checked == true)
					{
						// calculate edn from text (could be DTMF_Xxx)
						string sNumber =  GetComboTextEdn(this.comboTextNomadic.Text);
						// The home number is written before mode 2, so a failed number write
						// leaves the mode untouched.
						iReturnCode = m_UserState.WritePropertyString("NomadicHomeNumber", GetDialableNumber(sNumber, false));
						if( iReturnCode == 0)
						{
							iReturnCode = m_UserState.WritePropertyInt("NomadicMode", 2);
						}
					}
				}// eof nomadic


				// CALL BARRING
				if( iReturnCode == 0 && comboCallBarring.SelectedIndex != -1)
				{
					// Starts at 0 and takes the level for the selected index; it is written only
					// when it differs from the stored "Barring".
					int iBarring = 0;
					m_UserState.ReadPropertyInt("Barring", out iValue, out iRead);
					switch( comboCallBarring.SelectedIndex)
					{
						case 3:
							iBarring = BARRING_VERY_LOW;
							break;
						case 2:
							iBarring = BARRING_LOW;
							break;
						case 1:
							iBarring = BARRING_HIGH;
							break;
						case 0:
							iBarring = BARRING_VERY_HIGH;
							break;
						default:
							break;
					}
					if( iBarring != iValue)
					{
						iReturnCode = m_UserState.WritePropertyInt("Barring", iBarring);
					}
				}

			}
			catch(Exception e)
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
					this.ToString() + " Unable to update UserState: " + e.Message);
			}
			return iReturnCode;
		}		

		/// <summary>
		/// Checks the fields in the same order as UpdateUserProfileChanges and returns true at the
		/// first difference. On an exception it shows a message without blocking and returns false,
		/// so btnOk_Click treats the profile as unchanged.
		/// </summary>
		private bool UserProfileHasChanged()
		{
			// These variable are used to pass read methods of AocCommon
			string strRead;
			int iRead;
			int iValue;
			try
			{
				// FIRSTNAME
				m_UserProfile.ReadPropertyString("User_firstName", out strRead, out iRead);
				if( this.textFirstName.Text != strRead)
				{
					return true;
				}

				// LASTNAME
				m_UserProfile.ReadPropertyString("User_name", out strRead, out iRead);
				if( this.textLastName.Text != strRead)
				{
					return true;
				}

				// EMAIL
				m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_EMAIL_ADDRESS, out strRead, out iRead);
				if( this.textEmail.Text != strRead)
				{
					return true;
				}

				// LOCK STATE
				m_UserProfile.ReadPropertyInt("User_pwdStatus", out iValue, out iRead);
				// A ticked lock box always counts as a change, whatever the current status is.
				if (checkChangeLock.Checked == true)
				{
					// checked ==> 
					// was available ==> consider that the admin want lock
					// is unavailable ==> consider that the admin want unlock
					return true;
				}

				// RESET PWD
				if (checkResetPassword.Checked == true)
				{
					// checked ==> password must be reseted
					return true;
				}

				// OFFICE
				m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, out strRead, out iRead);
				// Same conversion as the write path, so the comparison here and the write there
				// use the same form of the number.
				if(GetNetworkNumber(this.textOffice.Text, false) != strRead)
				{
					return true;
				}

				// HOME
				m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, out strRead, out iRead);
				if(GetNetworkNumber(this.textHome.Text, false) != strRead)
				{
					return true;
				}
				
				// CELLULAR
				m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, out strRead, out iRead);
				if(GetNetworkNumber(this.textCellular.Text, false) != strRead)
				{
					return true;
				}
				// OTHER
				m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, out strRead, out iRead);
				if(GetNetworkNumber(this.textOtherNumber.Text, false) != strRead)
				{
					return true;
				}

				// NOMADIC RIGHT
				m_UserProfile.ReadPropertyInt(AocCS.CSUserData.USER_NOMADIC_RIGHT, out iValue, out iRead);
				if( this.checkNomadicRight.Checked == true && iValue == 0)
				{
					return true;
				}
				if( this.checkNomadicRight.Checked == false && iValue >= 1)
				{
					return true;
				}
			}
			catch
			{
				BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
					this.ToString() + " Error when checking if UserProfile has changed");
				Message Msg = new Message(
					cLocalizeBlf.Localizer.GetString("2510=Unable to read user data"),
					cLocalizeBlf.Localizer.GetString("2511=Change user properties"));
				Msg.Show();
			}
			return false;
		} // eof UserProfileHasChanged

		/// <summary>
		/// Reports a change for a ticked online update, a different language, a new forward choice,
		/// a flipped nomadic mode, a different nomadic home number or a different barring level. It
		/// returns at the first one found, and returns false after a read exception, which it
		/// reports in a message.
		/// </summary>
		private bool UserStateHasChanged()
		{
			// These variable are used to pass read methods of AocCommon
			string strRead;
			int iRead;
			int iValue;
			try
			{
				// CHECK ONLINE UPDATE
				if( checkUpdate.Checked == true)
				{
					return true;
				}
				
				// LANGUAGE
				m_UserState.ReadPropertyString("SetLanguage", out strRead, out iRead);

				if( this.comboDeviceLanguage.SelectedIndex != -1)
				{
					string strLanguage = this.comboDeviceLanguage.Items[comboDeviceLanguage.SelectedIndex].ToString();
					string strLanguageShort = string.Empty;
					int iLoop = 0;
					foreach (string strRec in m_szAvailaibleLanguagesShort)
					{
						if( strLanguage == this.ConvertOXOLanguageToString(strRec))
						{
							strLanguageShort = strRec;
							break;
						}
						++iLoop;
					}

					if( strLanguageShort != strRead && strLanguageShort != string.Empty)
					{
						return true;
					}
				}

				// CHECK FORWARD
				if( radioNewFwdMode.Checked == true)
				{
					// Any new-forward choice counts as a change, even one that repeats the current
					// forward.
					return true;
				}

				// NOMADIC MODE (1 = disabled, 2 = enabled)
				m_UserState.ReadPropertyInt("NomadicMode", out iValue, out iRead);
				// A stored mode other than 1 or 2 never counts as changed here.
				if( iValue == 1)
				{
					if( this.radioNomadicEnable.Checked == true)
					{
						return true;
					}
				}
				else if( iValue == 2)
				{
					if( this.radioNomadicDisable.Checked == true)
					{
						return true;
					}
				}
				
				// NOMADIC HOME NUMBER
				m_UserState.ReadPropertyString("NomadicHomeNumber", out strRead, out iRead);
				// Compares the stored value with the number behind the combo text as it is,
				// without the dialable conversion used when writing.
				if( strRead != this.GetComboTextEdn( this.comboTextNomadic.Text))
				{
					return true;
				}

				// CALL BARRING
				if( comboCallBarring.SelectedIndex != -1)
				{
					// Starts at -1, which matches no stored level, so an unmatched index would
					// always count as a change.
					int iBarring 	= -1;
					m_UserState.ReadPropertyInt("Barring", out iValue, out iRead);
					switch( comboCallBarring.SelectedIndex)
					{
						case 3:
							iBarring = BARRING_VERY_LOW;
							break;
						case 2:
							iBarring = BARRING_LOW;
							break;
						case 1:
							iBarring = BARRING_HIGH;
							break;
						case 0:
							iBarring = BARRING_VERY_HIGH;
							break;
						default:
							break;
					}
					if( iBarring != iValue)
					{
						return true;
					}
				}
				
			}
			catch
			{
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, 
                    AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
					this.ToString() + " Error when checking if UserState has changed");
				Message Msg = new Message(
					cLocalizeBlf.Localizer.GetString("2510=Unable to read user data"),
					cLocalizeBlf.Localizer.GetString("2511=Change user properties"));
				Msg.Show();
			}
			return false;
		}// eof UserStateHasChanged

		/// <summary>
		/// Clears both icons, shows the nomadic icon when DFS_NOMADIC is set, rebuilds the nomadic
		/// target list, reduces the forward flags to one value, and picks the forward icon from
		/// BlfForm.s_imglistState by fixed indices.
		/// </summary>
		private void SetForwardState()
		{
			this.pictureForward.Image = null;
			this.pictureNomadic.Image = null;
			// Nomadic
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_NOMADIC) == AocDial.Supervision.DeviceForwardStates.DFS_NOMADIC))
			{
				this.pictureNomadic.Image	= BlfForm.s_imglistState.Images[UserControl.s_phoneStateNomadic];
			}
			SetComboTextList( comboTextNomadic);

			// - HOST FORWARD
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_HOST) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_HOST))
			{
				// Each later test reads the value left by the earlier ones, so once the field is
				// cut to one flag, a later test matches only if that flag contains its bits; busy
				// wins over no answer when both are set.
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_HOST;
			}
			// - BUSY PRIOR TO NOANSWER ( BUSY + NOANSWER )
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_BUSY) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_BUSY) &&
				((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER))
			{
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_BUSY;
			}
			// - BACK TO OTHER CALLER
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_RETURN) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_RETURN))
			{
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_RETURN;
			}
			// - ONLY FORWARD (ITS IN THIS STATE THAT WE LOGOUT GROUP)
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_ALL) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_ALL))
			{
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_ALL;
			}
			// -  DONT DISTURB (PHONE IS UNREACHED)
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_DND) == AocDial.Supervision.DeviceForwardStates.DFS_DND))
			{
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_DND;
			}
			// - NO ANSWER
			if( ((m_CurrentForwardState & AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER) == AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER))
			{
				m_CurrentForwardState = AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER;
			}

			// A value that is still a combination after the reduction matches no case, so the
			// forward icon stays cleared.
			switch( m_CurrentForwardState)
			{
				case AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_RETURN:
					pictureForward.Image	= BlfForm.s_imglistState.Images[5]; 
					break;

				case AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_NO_ANSWER:
					pictureForward.Image	= BlfForm.s_imglistState.Images[2]; 
					break; 

				case AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_ALL:
					pictureForward.Image	= BlfForm.s_imglistState.Images[6]; 
					break;

				case AocDial.Supervision.DeviceForwardStates.DFS_DND:
					pictureForward.Image	= BlfForm.s_imglistState.Images[7]; 
					break;

				case AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_HOST:
					pictureForward.Image	= BlfForm.s_imglistState.Images[8]; 
					break;

				case AocDial.Supervision.DeviceForwardStates.DFS_FORWARD_BUSY:
					pictureForward.Image	= BlfForm.s_imglistState.Images[9]; 
					break; 

				case AocDial.Supervision.DeviceForwardStates.DFS_INACTIVE:
					pictureForward.Image	= null;  
					break;

				default:
					break;
			}// eof switch
			// Re-runs the option handler so that the forward target combo matches the option now
			// selected.
			comboForwardState_SelectionChangeCommitted(this, EventArgs.Empty);
		}//eof SetForwardState

		/// <summary>
		/// The add order must match the s_iForward constants, since indices are compared against
		/// them; voice mail is preselected. Init may later remove the Text item for some set types.
		/// </summary>
		private void SetForwardCombo()
		{
			comboForwardState.Items.Clear();
			comboForwardState.Items.Add(s_strForwardImmediateOnVoiceMail);
			comboForwardState.Items.Add(s_strForwardImmediate);
			comboForwardState.Items.Add(s_strForwardCancel);
			comboForwardState.Items.Add(s_strForwardText);
			comboForwardState.SelectedIndex = s_iForwardImmediateOnVoiceMail;
		}

				/// <summary> Setting all the display fields to their editing mode. </summary>
		private void SetEditionMode()
		{
			// Editable fields get white and locked fields get the system control color; check
			// boxes and radio buttons are only enabled or disabled.
			System.Drawing.Color ColWhite	= System.Drawing.Color.White;
			System.Drawing.Color colGray	= System.Drawing.SystemColors.Control;
			switch( m_EditMode)
			{
				case eEditionMode.Operator:
					// On a site that is not local, even an operator cannot change the names.
					if( LocalSite == AocDial.Supervision.SiteLocation.LOCAL)
					{
						this.textFirstName.Enabled				= true;
						this.textLastName.Enabled				= true;
					}
					else
					{
						this.textFirstName.Enabled				= false;
						this.textLastName.Enabled				= false;
					}

                    this.textEmail.Enabled                      = true;
					this.textOffice.Enabled					= true;
					this.textHome.Enabled					= true;
					this.textCellular.Enabled				= true;
					this.textOtherNumber.Enabled			= true;
					this.checkUpdate.Enabled				= true;
					this.comboDeviceLanguage.Enabled		= true;
					this.comboCallBarring.Enabled			= true;
					this.checkNomadicRight.Enabled			= true;
					this.checkChangeLock.Enabled			= true;
					this.checkResetPassword.Enabled			= true;
					this.comboForwardState.Enabled			= true;
					this.radioCurrentFwdMode.Enabled		= true;
					this.radioNewFwdMode.Enabled			= true;

					if( LocalSite == AocDial.Supervision.SiteLocation.LOCAL)
					{
						this.textFirstName.BackColor		= ColWhite;
						this.textLastName.BackColor			= ColWhite;
					}
					else
					{
						this.textFirstName.BackColor		= colGray;
						this.textLastName.BackColor			= colGray;
					}
                    this.textEmail.BackColor                = ColWhite;
					this.textOffice.BackColor				= ColWhite;
					this.textHome.BackColor					= ColWhite;
					this.textCellular.BackColor				= ColWhite;
					this.textOtherNumber.BackColor			= ColWhite;
					this.comboDeviceLanguage.BackColor		= ColWhite;
					this.comboCallBarring.BackColor			= ColWhite;
					this.comboForwardState.BackColor		= ColWhite;
					break;

				case eEditionMode.Self:
					this.textFirstName.Enabled				= false;
					this.textLastName.Enabled				= false;
                    this.textEmail.Enabled                  = true;    
					this.textOffice.Enabled					= true;
					this.textHome.Enabled					= true;
					this.textCellular.Enabled				= true;
					this.textOtherNumber.Enabled			= true;
					this.checkUpdate.Enabled				= false;
					this.comboDeviceLanguage.Enabled		= true;
					this.comboCallBarring.Enabled			= false;
					this.checkNomadicRight.Enabled			= false;
					this.checkChangeLock.Enabled			= false;
					this.checkResetPassword.Enabled			= false;
					this.comboForwardState.Enabled			= true;
					this.radioCurrentFwdMode.Enabled		= true;
					this.radioNewFwdMode.Enabled			= true;

					this.textFirstName.BackColor			= colGray;
					this.textLastName.BackColor				= colGray;
					this.textEmail.BackColor                = ColWhite;
					this.textOffice.BackColor				= ColWhite;
					this.textHome.BackColor					= ColWhite;
					this.textCellular.BackColor				= ColWhite;
					this.textOtherNumber.BackColor			= ColWhite;
					this.comboDeviceLanguage.BackColor		= ColWhite;
					this.comboCallBarring.BackColor			= colGray;
					this.comboForwardState.BackColor		= ColWhite;
					break;

				case eEditionMode.View:
					this.textFirstName.Enabled				= false;
					this.textLastName.Enabled				= false;
					this.textEmail.Enabled					= false;
					this.textOffice.Enabled					= false;
					this.textHome.Enabled					= false;
					this.textCellular.Enabled				= false;
					this.textOtherNumber.Enabled			= false;
					this.checkUpdate.Enabled				= false;
					this.comboDeviceLanguage.Enabled		= false;
					this.comboCallBarring.Enabled			= false;
					this.checkNomadicRight.Enabled			= false;
					this.checkChangeLock.Enabled			= false;
					this.checkResetPassword.Enabled			= false;
					this.comboForwardState.Enabled			= false;
					this.radioCurrentFwdMode.Enabled		= false;
					this.radioNewFwdMode.Enabled			= false;

					this.textFirstName.BackColor			= colGray;
					this.textLastName.BackColor				= colGray;
					this.textEmail.BackColor				= colGray;
					this.textOffice.BackColor				= colGray;
					this.textHome.BackColor					= colGray;
					this.textCellular.BackColor				= colGray;
					this.textOtherNumber.BackColor			= colGray;
					this.comboDeviceLanguage.BackColor		= colGray;
					this.comboCallBarring.BackColor			= colGray;
					this.comboForwardState.BackColor		= colGray;
					break;

				default:
					break;
			}// eof switch

			// The nomadic controls depend on both the mode and checkNomadicRight, so they are
			// re-evaluated after every mode change.
			UpdateNomadDisplayField();

		}// eof SetEditionMode

		/// <summary>
		/// Declared without override, so calling Show through a Form reference runs only the base
		/// method and skips Init. The tabs stay disabled until the worker thread has loaded the
		/// data.
		/// </summary>
		public void Show()
		{
			base.Show();
			tabControl1.Enabled = false;

			SetCursor(this, Cursors.WaitCursor);
			Thread thdInit = new Thread(new ThreadStart(InitThreadProc));
			thdInit.Start();
		}

		/// <summary>
		/// Worker thread body: loads everything, then re-enables the tabs and restores the cursor
		/// through the marshalling helpers.
		/// </summary>
		private void InitThreadProc()
		{
			Init();
			SetEnabled(tabControl1, true);
			SetCursor(this, Cursors.Default);
		}

		/// <summary>
		/// Does nothing when BlfForm.m_CentralServices is null. Otherwise it fetches the profile,
		/// fills the person, phone and tab PIMphony fields, fetches the state, and fills language,
		/// nomadic, barring and forward. Any read exception inside the try shows a message and
		/// leaves the remaining fields as they were.
		/// </summary>
		public void Init()
		{
			if(null != BlfForm.m_CentralServices)
			{
				// These variable are used to pass read methods of AocCommon
				int iPhoneState, iRead;

				SetCursor(this, Cursors.WaitCursor);

				BlfForm.m_CentralServices.GetUserProfile( this.Edn, this.m_PcxGuid, out m_UserProfile);
                string strTemp;
                string strAddPrefix;
                cRegistry regTemp;

				try
				{
					// LOCK STATE
					m_UserProfile.ReadPropertyInt("User_pwdStatus", out iPhoneState, out iRead);
					// An unknown status matches no case and leaves the lock text empty.
					switch ((eAccountState)iPhoneState)
					{
						case eAccountState.Ok:
							this.SetText(this.textLockState, cLocalizeBlf.Localizer.GetString("2460=Unlocked"));
							this.SetText(this.checkChangeLock, cLocalizeBlf.Localizer.GetString("2462=Lock"));
							break;

						case eAccountState.Locked:
							this.SetText(this.textLockState, cLocalizeBlf.Localizer.GetString("2461=Locked"));
							this.SetText(this.checkChangeLock, cLocalizeBlf.Localizer.GetString("2463=Lock"));
							break;

						case eAccountState.MustBeChanged:
							this.SetText(this.textLockState, cLocalizeBlf.Localizer.GetString("2481=Ok, must be changed"));
							// Pre-ticking reset for a must-change account makes the next Ok count
							// as a profile change and rewrite MustBeChanged.
							this.SetChecked(this.checkResetPassword,true);
							this.SetText(this.checkChangeLock, cLocalizeBlf.Localizer.GetString("2462=Lock"));
							break;
						
						default:
							break;
					}

					regTemp = new cRegistry();
                    // The returned string decides how the numbers below are shown; the default "0"
                    // is used when the value is absent.
                    strAddPrefix = regTemp.GetValue("Software\\Lormevan\\4902\\AOCDial\\Settings", "AddOutsidePrefixOverNDigits", "0");

					// NOMADIC RIGHT
					m_UserProfile.ReadPropertyInt(AocCS.CSUserData.USER_NOMADIC_RIGHT, out iPhoneState, out iRead);
					this.SetChecked(this.checkNomadicRight, iPhoneState >= 1);
					
					// OFFICE
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, out strTemp, out iRead);
					// String comparison: "0", or anything sorting before it such as an empty
					// string, shows the dialable form built with the network origin; a value such
					// as "4" shows the stored number as it is.
					if( strAddPrefix.CompareTo( "0") <= 0)
					{
						this.SetText(this.textOffice,  GetDialableNumber(strTemp, true));
					}
					else
					{
						this.SetText(this.textOffice, strTemp);
					}

					// HOME
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, out strTemp, out iRead);
					if( strAddPrefix.CompareTo( "0") <= 0)
					{
						this.SetText(this.textHome, GetDialableNumber(strTemp, true));
					}
					else
					{
						this.SetText(this.textHome, strTemp);
					}

					// CELLULAR 
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, out strTemp, out iRead);
					if( strAddPrefix.CompareTo( "0") <= 0)
					{
						this.SetText(this.textCellular, GetDialableNumber(strTemp, true));
					}
					else
					{
						this.SetText(this.textCellular, strTemp);
					}

					// OTHER 
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, out strTemp, out iRead);
					if( strAddPrefix.CompareTo( "0") <= 0)
					{
						this.SetText(this.textOtherNumber, GetDialableNumber(strTemp, true));
					}
					else
					{
						this.SetText(this.textOtherNumber, strTemp);
					}


					// PIMPHONY PROFILE 
					m_UserProfile.ReadPropertyInt(AocCS.CSUserData.PIMPHONY_PROFIL, out iPhoneState, out iRead);
					switch( iPhoneState)
					{
						case (int)AocCS.CSUserData.ePimphonyProfil.Ped:
							this.SetText(this.textProfile, cLocalizeBlf.Localizer.GetString("2494=Basic"));
							break;
						case (int)AocCS.CSUserData.ePimphonyProfil.Pro:
							this.SetText(this.textProfile, cLocalizeBlf.Localizer.GetString("2495=Pro"));
							break;
						case (int)AocCS.CSUserData.ePimphonyProfil.Tea:
							this.SetText(this.textProfile, cLocalizeBlf.Localizer.GetString("2496=Team"));
							break;
						case (int)AocCS.CSUserData.ePimphonyProfil.Ope:
							this.SetText(this.textProfile, cLocalizeBlf.Localizer.GetString("2497=Operator"));
							break;
						default:
							break;
					}
					// PIMPHONY TYPE 
					m_UserProfile.ReadPropertyInt(AocCS.CSUserData.PIMPHONY_TYPE, out iPhoneState, out iRead);
					switch((ePIMphonyType)iPhoneState)
					{
						case ePIMphonyType.Monitor:
							this.SetText(this.textPhoneType, cLocalizeBlf.Localizer.GetString("2498=Physical Set"));
							break;
						case ePIMphonyType.IP:
							this.SetText(this.textPhoneType, cLocalizeBlf.Localizer.GetString("2499=Multimedia PC Based Set"));
							// A PC-based set has no device language to edit here.
							SetEnabled(comboDeviceLanguage, false);
							SetBackColor(comboDeviceLanguage, SystemColors.InactiveBorder);
							break;
						default:
							break;
					}

					// Get UserState from CS
					int iReturnCode = BlfForm.m_CentralServices.GetUserState(this.Edn, this.m_PcxGuid, out m_UserState);
					
					BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.INFO,
						AocCommon.Category.Generic, this.ToString() + " " + AocCS.AlcError.GetMessageFromError(iReturnCode));
					m_UserState.ReadPropertyString("SetLanguage", out strTemp, out iRead);
					// Selects the combo entry by its localized name; an unknown code gives the
					// localizer's unknown-language text.
					this.SetText(this.comboDeviceLanguage, ConvertOXOLanguageToString(strTemp));

					//NOMADIC MODE (1 = disabled, 2 = enabled)
					m_UserState.ReadPropertyInt("NomadicMode", out iPhoneState, out iRead);
					if( iPhoneState == 1)
					{
						this.SetChecked(this.radioNomadicDisable, true);
					}
					else if( iPhoneState == 2)
					{
						this.SetChecked(this.radioNomadicEnable, true);
					}
					else
					{
						BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
							this.ToString() + " unknown Nomadic_Mode : " + iPhoneState.ToString());
					}

					// NOMADIC HOME NUMBER
					m_UserState.ReadPropertyString("NomadicHomeNumber", out strTemp, out iRead);
                    // With no stored home number, the part of labelNomadicMode after " -> " is
                    // used instead, or nothing if the separator is missing.
                    if (strTemp.Length == 0)
                    {
                        int iSep;

                        strTemp = this.labelNomadicMode.Text;
                        iSep = strTemp.IndexOf(sSepNomad);
                        if (-1 != iSep)
                        {
                            strTemp = strTemp.Substring(iSep+sSepNomad.Length);
                        }
                        else
                        {
                            strTemp = "";
                        }
                    }
                    if (0 != strTemp.Length)
                    {
                        // GetNameFromEdn shows a phone label when the number equals one of the
                        // number boxes, otherwise the number itself.
                        this.SetText(this.comboTextNomadic, GetNameFromEdn(strTemp));
                    }
					// UPDATE SIP and Thiscall
					m_UserProfile.ReadPropertyString(AocCS.CSUserData.USER_SET_TYPE, out strTemp, out iRead);
					// For these set types, forwarding can only be viewed, not changed.
					if ( "TERM_SIP" == strTemp || "TERM_OT_4135" == strTemp)
					{
						this.SetEnabled(this.radioCurrentFwdMode, false);
						this.SetEnabled(this.radioNewFwdMode, false);
						this.SetEnabled(this.comboForwardState, false);
					}
					if ( "TERM_ICT_VHE" == strTemp ||
						"TERM_SIP" == strTemp || "TERM_OT_4135" == strTemp ||
						"TERM_ICT_MR" == strTemp ||
						"TERM_ICT_LE" == strTemp ||
						"TERM_ICT_VLE" == strTemp||
						"TERM_SIP_OPEN" == strTemp)
					{
						// Unticking the right here also fires checkNomadicRight_CheckedChanged,
						// and on save a stored right of 1 or more then counts as changed and is
						// written as 0.
						this.SetEnabled(this.checkNomadicRight, false);
						this.SetEnabled(this.label6, false);
						this.SetEnabled(this.checkChangeLock, false);
						this.SetChecked(this.checkNomadicRight, false);
						// After this removal, s_iForwardText's index no longer exists in the
						// combo.
						this.RemoveItem(this.comboForwardState, s_strForwardText);
					}

					// Re-evaluated because the nomadic right may have just been cleared.
					UpdateNomadDisplayField();

					// BARRINIG 
					m_UserState.ReadPropertyInt("Barring", out iPhoneState, out iRead);
					// Reverse of the save mapping; an unknown level leaves no selection, and the
					// save then skips barring because SelectedIndex is -1.
					switch( iPhoneState)
					{
						case BARRING_VERY_LOW:
							this.SetSelectedItem(this.comboCallBarring, comboCallBarring.Items[3]);
							break;
						case BARRING_LOW:
							this.SetSelectedItem(this.comboCallBarring, comboCallBarring.Items[2]);
							break;
						case BARRING_HIGH:
							this.SetSelectedItem(this.comboCallBarring, comboCallBarring.Items[1]);
							break;
						case BARRING_VERY_HIGH:
							this.SetSelectedItem(this.comboCallBarring, comboCallBarring.Items[0]);
							break;
						default:
							break;
					}

					// PHONE STATE
					m_UserState.ReadPropertyInt("PMIphony_state", out iPhoneState, out iRead);
					// Defaults first, then each set flag overwrites or appends, giving for example
					// an "Installed Configured Updated" style text.
					this.SetText(this.textStateConfigured, cLocalizeBlf.Localizer.GetString("2500=Unknown"));
					this.SetText(this.textStateConnected, cLocalizeBlf.Localizer.GetString("2504=Not Connected"));

					if( (iPhoneState & (int)ePIMphonyState.Running) == (int)ePIMphonyState.Running)
					{
						this.SetText(this.textStateConnected, cLocalizeBlf.Localizer.GetString("2505=Connected"));
					}

					if( (iPhoneState & (int)ePIMphonyState.Installed) == (int)ePIMphonyState.Installed)
					{
						this.SetText(this.textStateConfigured, cLocalizeBlf.Localizer.GetString("2501=Installed"));
					}

					if( (iPhoneState & (int)ePIMphonyState.InService) == (int)ePIMphonyState.InService)
					{
						this.AddText(this.textStateConfigured, " "+cLocalizeBlf.Localizer.GetString("2502=Configured"));
					}

					if( (iPhoneState & (int)ePIMphonyState.Updated) == (int)ePIMphonyState.Updated)
					{
						this.AddText(this.textStateConfigured, " "+cLocalizeBlf.Localizer.GetString("2503=Updated"));
					}

					// PHONY VERSION
					m_UserState.ReadPropertyString("PIMphony_currentVersion", out strTemp, out iRead);
					this.SetText(this.textVersion, strTemp);
					// An empty version hides tabPIMphony at the next paint, which Invalidate
					// requests.
					if(strTemp.Equals(string.Empty) == true)
					{
						bPimphonyInstalled = false;
						this.Invoke(new MethodInvoker(Invalidate));
					}


					// Preselecting the current mode means no forward is written unless the user
					// picks a new one.
					this.SetChecked(this.radioCurrentFwdMode, true);
				}// eof try
				catch ( Exception e)
				{
					Message Msg = new Message(
						cLocalizeBlf.Localizer.GetString("2510=Unable to read user data"),
						cLocalizeBlf.Localizer.GetString("2511=Change user properties"));
					this.Invoke(new MethodInvoker(Msg.Show));
					BlfForm.m_GLog.Add( AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, 
						this.ToString() + " Unable to read UserState/UserProfile from Central Services: " + e.Message);
				}
				SetCursor(this, Cursors.Default);
			}
		}// eof Init

		/// <summary>
		/// Adds, in the order office 2, mobile, other, home, the label of each number box that is
		/// not empty and does not start with "DTMF", then makes the combo visible even when the
		/// list ended up empty.
		/// </summary>
		private void SetComboTextList(System.Windows.Forms.ComboBox comboTextIn)
		{
			comboTextIn.Items.Clear();
			if( this.textOffice.Text != string.Empty && 
				this.textOffice.Text.StartsWith("DTMF") == false)
			{
				comboTextIn.Items.Add(this.labelOffice2.Text);
			}
			if( this.textCellular.Text != string.Empty &&
				this.textCellular.Text.StartsWith("DTMF") == false)
			{
				comboTextIn.Items.Add(this.labelCellular.Text);
			}
			if( this.textOtherNumber.Text != string.Empty && 
				textOtherNumber.Text.StartsWith("DTMF") == false)
			{
				comboTextIn.Items.Add(this.labelOther.Text);
			}
			if( this.textHome.Text != string.Empty && 
				this.textHome.Text.StartsWith("DTMF") == false)
			{
				comboTextIn.Items.Add(this.labelHome.Text);
			}
			
			comboTextIn.Visible = true;
		}

		/// <summary>
		/// Maps a phone label back to its number box; any other text is returned as it is, so a
		/// typed number passes through. When two labels share a text, the earlier test wins.
		/// </summary>
		private string GetComboTextEdn(string strComboText)
		{
			string	strOut = string.Empty;

			if( strComboText == this.labelOffice2.Text)
			{
				strOut = this.textOffice.Text;
			}
			else if( strComboText == this.labelHome.Text)
			{
				strOut = this.textHome.Text;
			}
			else if( strComboText == this.labelCellular.Text)
			{
				strOut = this.textCellular.Text;
			}
			else if( strComboText == this.labelOther.Text)
			{
				strOut = this.textOtherNumber.Text;
			}
			else
			{
				strOut = strComboText;
			}
			
			return strOut;
		}

		/// <summary>
		/// Reverse of GetComboTextEdn: returns the label of the first number box whose text equals
		/// the number, or the number itself.
		/// </summary>
		private string GetNameFromEdn(string strEdn)
		{
			string	strOut = string.Empty;

			if( strEdn == this.textOffice.Text)
			{
				strOut = this.labelOffice2.Text;
			}
			else if( strEdn == this.textHome.Text)
			{
				strOut = this.labelHome.Text;
			}
			else if( strEdn == this.textCellular.Text)
			{
				strOut = this.labelCellular.Text;
			}
			else if( strEdn == this.textOtherNumber.Text)
			{
				strOut = this.labelOther.Text;
			}
			else
			{
				strOut = strEdn;
			}
			
			return strOut;
		}

		///<summary>Enables and disables Nomad Controls (Pictures translated labels and combo box)</summary>
		private void UpdateNomadDisplayField()
		{
			// Init calls it from its worker thread: it runs again on the form's thread.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(UpdateNomadDisplayField));
				return;
			}
			// The nomadic controls are enabled only when the right is ticked and the mode is
			// Operator or Self; in View mode, or without the right, all five are disabled.
			bool bEnabled = false;
			if( checkNomadicRight.Checked == true)
			{
				if( m_EditMode == eEditionMode.Operator)
				{
					bEnabled = true;
				}
				else if( m_EditMode == eEditionMode.Self)
				{
					bEnabled = true;
				}
				else
				{
					bEnabled = false;
				}
			}
			else
			{
				bEnabled = false;
			}
			pictureNomadic.Enabled			= bEnabled;
			labelNomadicMode.Enabled		= bEnabled;
			radioNomadicEnable.Enabled		= bEnabled;
			radioNomadicDisable.Enabled		= bEnabled;
			comboTextNomadic.Enabled		= bEnabled;
		}//eof UpdateNomadDisplayField

		///<summary>Read the EDN from CS and convert to PCX number </summary>
		///<param name="number">Raw number</param>
		///<param name="bFromNetwork">generated number from network ?</param>
		///<returns>PCX number</returns>
		private static string GetNetworkNumber( string number, bool bFromNetwork)
		{
			// Numbers starting with "DTMF" are returned unchanged. Others are parsed as local or
			// network by bFromNetwork, and the network form is returned when AocDial.Address
			// produces one, else the input. Callers here always pass false, for numbers typed in
			// the dialog.
			string	strOut		= number;
			AocDial.Address Address	= new AocDial.Address();

			if( strOut.StartsWith("DTMF") == false)
			{
				Address.Empty();
				if( bFromNetwork == true)
				{
					Address.SetNumber( AocDial.Address.aocAddressCallOrigin.eOrigin_PBXDisplay , strOut);
				}
				else
				{
					Address.SetNumber( AocDial.Address.aocAddressCallOrigin.eOrigin_DTMF , strOut);
				}

				if( Address.NetworkNumber.Length != 0)
				{
					strOut = Address.NetworkNumber;
				}
			}
			return strOut;
		}

		///<summary>Read the Edn from CS and convert to PCX number </summary>
		///<param name="number">Raw number</param>
		///<param name="bFromNetwork">generated number from network ?</param>
		///<returns>PCX number</returns>
		private static string GetDialableNumber( string number, bool bFromNetwork)
		{
			// Same steps as GetNetworkNumber but returns the dialable form; Init passes true for
			// stored numbers, and the write path passes false for numbers taken from the dialog.
			string	strOut = number;
			AocDial.Address Address	= new AocDial.Address();

			if( strOut.StartsWith("DTMF") == false)
			{
				Address.Empty();
				if( bFromNetwork == true)
				{
					Address.SetNumber( AocDial.Address.aocAddressCallOrigin.eOrigin_PBXDisplay , strOut);
				}
				else
				{
					Address.SetNumber( AocDial.Address.aocAddressCallOrigin.eOrigin_DTMF , strOut);
				}

				if( Address.DialableNumber.Length != 0)
				{
					strOut = Address.DialableNumber;
				}
			}
			return strOut;
		}


		///<summary> Convert the ldap country language to local string</summary>
		///<param name="OXOLang">Ldap language style</param>
		///<returns>Textual name of the language</returns>
		private string ConvertOXOLanguageToString(string OXOLang)
		{
			// Several codes share a name: "gb" and "us" both give English, "la" and "mx" both give
			// LatinEs, and "si" and "yu" both give Slovenian; any unlisted code gives the
			// unknown-language text.
			string strOut = string.Empty;
			switch( OXOLang)
			{
				case "am":
					strOut = cLocalizeBlf.Localizer.GetString("2736=American");
					break;
				case "aw":
					strOut = cLocalizeBlf.Localizer.GetString("2735=ArabicFr");
					break;
				case "be":
					strOut = cLocalizeBlf.Localizer.GetString("2720=Dutch");
					break;
				case "br":
					strOut = cLocalizeBlf.Localizer.GetString("2718=Brazilian");
					break;
				case "cn":
					strOut = cLocalizeBlf.Localizer.GetString("2731=Cantones");
					break;
				case "ct":
					strOut = cLocalizeBlf.Localizer.GetString("2722=Catalan");
					break;
				case "cz":
					strOut = cLocalizeBlf.Localizer.GetString("2710=Czech");
					break;
				case "de":
					strOut = cLocalizeBlf.Localizer.GetString("2701=German");
					break;
				case "dk":
					strOut = cLocalizeBlf.Localizer.GetString("2723=Danish");
					break;
				case "ee":
					strOut = cLocalizeBlf.Localizer.GetString("2705=Estonian");
					break;
				case "el":
					strOut = cLocalizeBlf.Localizer.GetString("2730=Greek");
					break;
				case "es":
					strOut = cLocalizeBlf.Localizer.GetString("2732=Spanish");
					break;
				case "fi":
					strOut = cLocalizeBlf.Localizer.GetString("2724=Finnish");
					break;
				case "fr":
					strOut = cLocalizeBlf.Localizer.GetString("2702=French");
					break;
				case "gb":
					strOut = cLocalizeBlf.Localizer.GetString("2700=English");
					break;
				case "hr":
					strOut = cLocalizeBlf.Localizer.GetString("2713=Croatian");
					break;
				case "hu":
					strOut = cLocalizeBlf.Localizer.GetString("2712=Hungary");
					break;
				case "is":
					strOut = cLocalizeBlf.Localizer.GetString("2727=Icelandic");
					break;
				case "it":
					strOut = cLocalizeBlf.Localizer.GetString("2703=Italian");
					break;
				case "la":
					strOut = cLocalizeBlf.Localizer.GetString("2733=LatinEs");
					break;
				case "lt":
					strOut = cLocalizeBlf.Localizer.GetString("2707=Lithuanian");
					break;
				case "lv":
					strOut = cLocalizeBlf.Localizer.GetString("2706=Latvian");
					break;
				case "mx":
					strOut = cLocalizeBlf.Localizer.GetString("2733=LatinEs");
					break;
				case "nl":
					strOut = cLocalizeBlf.Localizer.GetString("2721=Nederl.");
					break;
				case "no":
					strOut = cLocalizeBlf.Localizer.GetString("2725=Norwegian");
					break;
				case "pl":
					strOut = cLocalizeBlf.Localizer.GetString("2704=Polish");
					break;
				case "pt":
					strOut = cLocalizeBlf.Localizer.GetString("2716=Portuguese");
					break;
				case "ro":
					strOut = cLocalizeBlf.Localizer.GetString("2714=Romanian");
					break;
				case "ru":
					strOut = cLocalizeBlf.Localizer.GetString("2711=Russian");
					break;
				case "se":
					strOut = cLocalizeBlf.Localizer.GetString("2726=Swedish");
					break;
				case "si":
					strOut = cLocalizeBlf.Localizer.GetString("2708=Slovenian");
					break;
				case "sk":
					strOut = cLocalizeBlf.Localizer.GetString("2709=Slowak");
					break;
				case "th":
					strOut = cLocalizeBlf.Localizer.GetString("XXXX=Thai");
					break;
				case "tr":
					strOut = cLocalizeBlf.Localizer.GetString("2719=Turkish");
					break;
				case "tw":
					strOut = cLocalizeBlf.Localizer.GetString("2729=Taiwanes");
					break;
				case "us":
					strOut = cLocalizeBlf.Localizer.GetString("2700=English");
					break;
				case "yu":
					strOut = cLocalizeBlf.Localizer.GetString("2708=Slovenian");
					break;
				case "zh":
					strOut = cLocalizeBlf.Localizer.GetString("2728=Chinese");
					break;
				default:
					strOut = cLocalizeBlf.Localizer.GetString("XXXX=UnknownLanguage");
					break;
			}
			return strOut;
		}//eof ConvertOXOLanguageToString

		///<summary> Allows to set the visiblility of a control from a diferent thread than the control creation </summary>
		///<param name="ctrl">Visiblity of this control will be modified</param>
		///<param name="bVisible">New visibility state of the control</param>
		private void SetVisible(Control ctrl, bool bVisible)
		{
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlVisible(_SetVisible), new object[] 
								  { ctrl, bVisible }
					);
			else
				_SetVisible(ctrl, bVisible);
		}
		private void _SetVisible(Control ctrl, bool bVisible)
		{
			ctrl.Visible = bVisible;
		}

		///<summary> Allows to set the enabled state of a control from a diferent thread than the control creation </summary>
		///<param name="ctrl">Enable state of this control will be modified</param>
		///<param name="bEnabled">New enabled state of the control</param>
		private void SetEnabled(Control ctrl, bool bEnabled)
		{
			// If called from a worker thread, Invoke runs the setter on the control's thread and
			// the worker waits for it; on the UI thread the setter runs directly.
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlEnabled(_SetEnabled), new object[] 
								  { ctrl, bEnabled }
					);
			else
				_SetEnabled(ctrl, bEnabled);
		}
		private void _SetEnabled(Control ctrl, bool bEnabled)
		{
			ctrl.Enabled = bEnabled;
		}

		///<summary> Allows to set the cursor of a control from a diferent thread than the control creation </summary>
		///<param name="ctrl">Displayed cursor will be modified</param>
		///<param name="cursor">New cursor of the control</param>
		private void SetCursor(Control ctrl, Cursor cursor)
		{
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlCursor(_SetCursor), new object[] 
								  { ctrl, cursor }
					);
			else
				_SetCursor(ctrl, cursor);
		}
		private void _SetCursor(Control ctrl, Cursor cursor)
		{
			ctrl.Cursor = cursor;
		}

		private void SetText(Control ctrl, string text)
		{
			// Used by Init and the name setters so text can be set from either thread.
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlText(_SetText), new object[] 
								  { ctrl, text }
					);
			else
				_SetText(ctrl, text);
		}
		private void _SetText(Control ctrl, string text)
		{
			ctrl.Text = text;
		}

		private void AddText(Control ctrl, string text)
		{
			// Appends rather than replaces; Init uses it to build up the configured-state text
			// word by word.
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlAddText(_AddText), new object[] 
								  { ctrl, text }
					);
			else
				_AddText(ctrl, text);
		}
		private void _AddText(Control ctrl, string text)
		{
			ctrl.Text = ctrl.Text + text;
		}

		private void SetChecked(CheckBox cBox, bool bChecked)
		{
			// Check box overload; the RadioButton overload below needs its own delegate type
			// because the argument types differ.
			if (cBox.InvokeRequired)
				cBox.Invoke(new DelegateCheckBoxChecked(_SetChecked), new object[] 
								  { cBox, bChecked }
					);
			else
				_SetChecked(cBox, bChecked);
		}
		private void _SetChecked(CheckBox cBox, bool bChecked)
		{
			cBox.Checked = bChecked;
		}

		/// <summary>
		/// Also fires when Init or the set-type check sets the box, so the nomadic controls always
		/// follow it.
		/// </summary>
		private void checkNomadicRight_CheckedChanged(object sender, System.EventArgs e)
		{
			this.UpdateNomadDisplayField();
		}

		private void radioNomadicDisable_CheckedChanged(object sender, System.EventArgs e)
		{
			// The home number combo is hidden while nomadic mode is disabled, and shown again when
			// the other radio button is checked.
			if( this.radioNomadicDisable.Checked == true)
			{
				SetVisible(comboTextNomadic, false);
			}
			else
			{
				SetVisible(comboTextNomadic, true);
			}
		}

		private void SetChecked(RadioButton rBtn, bool bChecked)
		{
			// Used by Init to check the nomadic and current-forward radio buttons from its worker
			// thread.
			if (rBtn.InvokeRequired)
				rBtn.Invoke(new DelegateRadioButtonChecked(_SetChecked), new object[] 
								  { rBtn, bChecked }
					);
			else
				_SetChecked(rBtn, bChecked);
		}
		private void _SetChecked(RadioButton rBtn, bool bChecked)
		{
			rBtn.Checked = bChecked;
		}

		private void SetBackColor(Control ctrl, Color color)
		{
			if (ctrl.InvokeRequired)
				ctrl.Invoke(new DelegateControlBackColor(_SetBackColor), new object[] 
								  { ctrl, color }
					);
			else
				_SetBackColor(ctrl, color);
		}
		private void _SetBackColor(Control ctrl, Color color)
		{
			ctrl.BackColor = color;
		}

		private void SetSelectedItem(ComboBox cBox, object item)
		{
			// Used by Init to select the stored barring level from its worker thread.
			if (cBox.InvokeRequired)
				cBox.Invoke(new DelegateComboBoxItem(_SetSelectedItem), new object[] 
								  { cBox, item }
					);
			else
				_SetSelectedItem(cBox, item);
		}
		private void _SetSelectedItem(ComboBox cBox, object item)
		{
			cBox.SelectedItem = item;
		}

		private void RemoveItem(ComboBox cBox, object item)
		{
			if (cBox.InvokeRequired)
				cBox.Invoke(new DelegateComboBoxItem(_RemoveItem), new object[] 
								  { cBox, item }
					);
			else
				_RemoveItem(cBox, item);
		}
		private void _RemoveItem(ComboBox cBox, object item)
		{
			cBox.Items.Remove(item);
		}
	}
}
