/*
 * Shows supervision cards for the devices of connected PBX sites, driven by a host through
 * IBlfForm. Connect starts an STA thread that connects the supervision manager, builds one
 * UserControl card per device into m_UserArray and the filter lists, then raises Connected with
 * the result from another thread. Once that result was true, DisplayBlf starts a show thread that
 * restores the start tab, filter and preferred cards, shows the form and runs its message loop.
 * Later site and device events are marshalled onto the form's thread with Invoke. Geometry, start
 * tab, filter and labels are read from the registry in the constructor and saved in Dispose.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;

using AocDial;
using AocCommon;
using AocCS;
using Supervision = AocDial.Supervision;

namespace vellaTra
{

    [ComSourceInterfaces( typeof(IBlfEvents) ),ClassInterface( ClassInterfaceType.None )] 
    public partial class BlfForm : System.Windows.Forms.Form, IBlfForm
	{

        #region Imports
        /// <summary>
        /// These user32 imports take menu and window handles as int, so SetupSystemMenu passes
        /// Handle.ToInt32(). The window-long and SetWindowPos imports take IntPtr and are used by
        /// the Attached setter.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetSystemMenu(int hwnd, int bRevert);
        [DllImport("user32.dll")]
        private static extern int RemoveMenu(int MenuHandle, int pos, int Flags);
        [DllImport("user32.dll")]
        private static extern bool InsertMenu(int hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem );
        [DllImport("user32.dll")]
        private static extern int GetMenuString(int hMenu, uint uIDItem, System.Text.StringBuilder lpString, int nMaxCount, uint uFlag);
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("User32", ExactSpelling = true)]
        private static extern int SetWindowPos( IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags );
        #endregion

        #region Private Constants
        /// <summary>
        /// System menu command IDs. SetupSystemMenu removes the SC_MOVE item when attaching. When
        /// detaching it inserts that item again by command before the SC_SIZE item.
        /// </summary>
        private const int SC_SIZE                                               = 0xF000;
        private const int SC_MOVE                                               = 0xF010;
        private const int MF_BYCOMMAND                                          = 0x00000000;
        private const int MF_GRAYED                                             = 0x00000001;
        private const int GWL_ID                                                = (-12);
        private const int GWL_STYLE					                            = -16;
        /// <summary>
        /// Index for Get/SetWindowLong that reads and writes the extended window style, where the
        /// Attached setter toggles WS_EX_APPWINDOW.
        /// </summary>
        private const int GWL_EXSTYLE                                           = (-20);

        /// <summary>
        /// Extended-style bit that the Attached setter clears when attaching and sets again when
        /// detaching, together with the ITaskbarList calls that drop or restore the taskbar button.
        /// </summary>
        private const Int32 WS_EX_APPWINDOW					                    = 0x00040000;

        /// <summary>
        /// The Attached setter combines NOSIZE, NOMOVE, NOZORDER, NOOWNERZORDER and NOACTIVATE with
        /// FRAMECHANGED. The window then keeps its place, size, stacking and focus, but Windows
        /// re-reads the changed extended style.
        /// </summary>
        private const uint SWP_NOSIZE                                           = 0x0001;
        private const uint SWP_NOMOVE                                           = 0x0002;
        private const uint SWP_NOZORDER                                         = 0x0004;
        private const uint SWP_NOREDRAW                                         = 0x0008;
        private const uint SWP_NOACTIVATE                                       = 0x0010;
        private const uint SWP_FRAMECHANGED                                     = 0x0020;
        private const uint SWP_SHOWWINDOW                                       = 0x0040;
        private const uint SWP_HIDEWINDOW                                       = 0x0080;
        private const uint SWP_NOCOPYBITS                                       = 0x0100;
        private const uint SWP_NOOWNERZORDER                                    = 0x0200;
        private const uint SWP_NOSENDCHANGING                                   = 0x0400;

        #endregion

        #region public events
        /// <summary>
        /// Raised from BlfForm_Closing with a ref flag that starts true. Any handler may set it
        /// false to veto the close, unless the Windows session is ending.
        /// </summary>
        public event CanCloseDelegate BlfClosing
        {
			add
			{
				m_BlfClosingHandler += value;
			}
			remove
			{
				m_BlfClosingHandler -= value;
			}
		}

		/// <summary>
		/// Raised by EventThreadProc on a separate STA thread with the result of the supervision
		/// connect, not on the form's thread. Handlers must marshal to the form themselves if they
		/// touch it.
		/// </summary>
		public event ConnectedDelegate Connected
        {
			add
			{
				m_ConnectedHandler += value;
			}
			remove
			{
				m_ConnectedHandler -= value;
			}
		}

        /// <summary>
        /// Raised whenever any card raises TransferEvent, with the alerting number and the
        /// destination number forwarded unchanged.
        /// </summary>
        public event CallTransferredDelegate CallTransferred
        {
            add
            {
                m_CallTransferredHandler += value;
            }
            remove
            {
                m_CallTransferredHandler -= value;
            }
        }

        /// <summary>
        /// Raised whenever any card raises ConsultationCall, forwarding the destination number and
        /// the first and last name.
        /// </summary>
        public event MakeConsultCallDelegate MakeConsultCall
        {
            add
            {
                m_MakeConsultCallHandler += value;
            }
            remove
            {
                m_MakeConsultCallHandler -= value;
            }
        }

        /// <summary>
        /// Raised from BlfForm_Activated each time the form is activated. An exception thrown by a
        /// handler is logged and goes no further.
        /// </summary>
        public event ActivatedDelegate FormActivated
        {
			add
			{
				m_FormActivatedHandler += value;
			}
			remove
			{
				m_FormActivatedHandler -= value;
			}
		}
        #endregion 
        
        #region private variables
        private IContainer components;
        private TabControl tabControl;
        private TabPage tabPagePersons;
        private TabPage tabPageSites;
        private TabPage tabPageDepartments;
        private TabPage tabPageGroups;
        private Panel MainPanel;

        /// <summary>
        /// Set only through the Session property. m_Supervision reads Session.Supervision on every
        /// access, so nothing that touches supervision can run before a session is assigned.
        /// </summary>
        private Session			m_Session = null;
        /// <summary>
        /// Holds every card. UserArray keeps separate Cards and Preferred arrays, and all the Find
        /// methods, SelectGroup and SearchUser walk it with its enumerator.
        /// </summary>
        public UserArray        m_UserArray = new UserArray();
        private CanCloseDelegate        m_BlfClosingHandler;
        /// <summary>
        /// Static, so it is shared by every BlfForm instance. ModifyUsers calls GetUserProperties
        /// on it when the modified device is this user's own extension.
        /// </summary>
        internal static AocCS.CaocCentralServices	m_CentralServices = null;
        private ConnectedDelegate       m_ConnectedHandler;
		/// <summary>
		/// Started by Connect to run ConnectionThreadProc, which in turn starts m_EventThread to
		/// raise Connected.
		/// </summary>
		private Thread                  m_ConnectionThread = null;
        private Thread                  m_EventThread = null;
        /// <summary>
        /// Holds an eProfile value as int. Operator connects to every site and keeps the Sites tab
        /// and its status marks. Any other profile connects with Connect(true) and loses the Sites
        /// tab.
        /// </summary>
        private int                     m_Profile;  
        private bool                    m_bAttached = false;
        private ArrayList               arraySbcMonitored = new ArrayList();
        private bool                    m_bAssistantMode = false;
        /// <summary>
        /// Becomes true only after ShowThreadProc has shown the form. DisplayBlf then toggles
        /// visibility instead of starting another show thread.
        /// </summary>
        private bool                    m_bBlfVisible = false;      
        /// <summary>
        /// Result of the supervision connect, stored at the end of ConnectionThreadProc. While it
        /// is false, DisplayBlf does nothing at all.
        /// </summary>
        private bool                    m_bConnectionRes = false;
		/// <summary>
		/// Set when a card reports a panel change through ChangedView. Dispose rewrites the
		/// preferred list to the XML config only when it is set.
		/// </summary>
		private bool					m_bPreferredViewChanged = false;
        private CallTransferredDelegate m_CallTransferredHandler;
        private MakeConsultCallDelegate m_MakeConsultCallHandler;
        private ActivatedDelegate       m_FormActivatedHandler;
        /// <summary>
        /// Set to this by Connect. ShowThreadProc makes it the application context's main form, and
        /// DisplayBlf and EventThreadProc use it, so both need Connect to have run first.
        /// </summary>
        private BlfForm                 m_myForm = null;
        private Thread                  m_ShowThread = null;
        /// <summary>
        /// The context that RunApplication passes to Application.Run. Its MainForm is set in
        /// ShowThreadProc.
        /// </summary>
        private System.Windows.Forms.ApplicationContext m_AppContext = new System.Windows.Forms.ApplicationContext();
        private System.Windows.Forms.ImageList imglistState;
        private System.Windows.Forms.ImageList imglistPunaise;
        private System.Windows.Forms.ImageList imglistButtons;
        private System.Windows.Forms.ImageList imglistPhones;
        /// <summary>
        /// SetupSystemMenu keeps the Move item's text here before removing it, so the same text can
        /// be inserted again when the form is detached.
        /// </summary>
        private	bool					m_bMoveMenuRemoved = false;
        private	string					m_szMoveMenuText = "";
        /// <summary>
        /// Filled by SelectGroup and by SearchUser's single-match path, and read by index through
        /// getCurrentGroupItem.
        /// </summary>
        ArrayList m_CurrentGroup = new ArrayList();
        /// <summary>
        /// Static copies of the designer image lists, assigned in the constructor so that other
        /// classes can reach them without a form reference.
        /// </summary>
        internal static ImageList	s_imglistState = null;
        internal static ImageList	s_imglistPunaise = null;
        internal static ImageList	s_imglistButtons = null;
        internal static ImageList	s_imglistPhones = null;
        /// <summary>
        /// Static log, created anew by each constructor and set to null at the end of Dispose.
        /// RegistrySaveSettings and Disconnect check it for null because Dispose calls them.
        /// </summary>
        internal static Log                         m_GLog = null;
        /// <summary>
        /// Selected item of the current filter. It is read from the registry, reapplied by
        /// ShowThreadProc, updated by m_CurrentFilter_FilterChanged after load and saved by
        /// RegistrySaveSettings.
        /// </summary>
        private string              m_CurrentFilterVal = string.Empty;
        /// <summary>
        /// Tab index selected when the form is first shown. It defaults to 1, and both
        /// RegistryReadSettings and ShowThreadProc bring it back into range.
        /// </summary>
        private int                 m_StartTabVal = 1;
        /// <summary>
        /// Registry key under which every setting of this form and the help file name are read and
        /// written.
        /// </summary>
        internal static string      strBaseRegistryKey = (@"Software\Lormevan\4902\AOCPhone\Settings");
        /// <summary>
        /// Phone-number labels read from the registry with localized defaults and copied into every
        /// card that AddUsers creates. A change only reaches cards created after it.
        /// </summary>
        string m_szEdnLabel = string.Empty;
        string m_szBusiness2Label = string.Empty;
        string m_szHomeLabel = string.Empty;
        string m_szMobileLabel = string.Empty;
        string m_szOtherLabel = string.Empty;

        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Timer StartUptimer;
        private BlfPanel m_BlfPanel;
        private FilterControl m_PersonsFilter;
        private GroupFilterControl m_GroupsFilter;
        private SiteFilterControl m_SitesFilter;
        private System.Windows.Forms.Splitter splitter1;

        /// <summary>
        /// Last position and size seen while the form was not minimized. The public Left, Top,
        /// Width and Height getters return these values instead of the live ones.
        /// </summary>
        private int m_Left;
        private int m_Top;
        /// <summary>
        /// Same start size that the constructor applies. RegistryReadSettings uses it as the
        /// default for BLFWidth and BLFHeight through the Width and Height getters.
        /// </summary>
        private int m_Width = 867;
        private int m_Height = 627;
        /// <summary>
        /// Width of the tab control. It is read from the registry, updated when the splitter moves
        /// and saved as BLFFilterWidthPersons.
        /// </summary>
        private int m_FilterWidth;
        /// <summary>
        /// A position or size requested before the window loaded is parked here, and BlfForm_Load
        /// applies it and clears the flag.
        /// </summary>
        private bool bSetPositionRequiered;
        private Point ptPosition;
        private bool bSetSizeRequiered;
        private Size ptSize;
        /// <summary>
        /// Makes the Attached setter run its window changes once after load even when the value has
        /// not changed. The setter clears it after that first applied run.
        /// </summary>
        private bool bValidateAttachement = true;
        /// <summary>
        /// Set in BlfForm_Load. Before that, Attached only stores its flag, SetPosition and SetSize
        /// only park their values, and filter changes are ignored.
        /// </summary>
        private bool bIsLoaded = false;
        #endregion

        #region  public variables
        /// <summary>
        /// Delegates used to run card updates on the form's thread. Devices_Deleted and
        /// Devices_Modified invoke the delete and modify ones, while Devices_Added builds its own
        /// delegate to AddUsersWithRefresh.
        /// </summary>
        public DelegateAddUserControlThreaded   m_AddUserControlThreaded;
        public DelegateModifyUserControlThreaded   m_ModifyUserControlThreaded;
        public DelegateDeleteUserControlThreaded   m_DeleteUserControlThreaded;
        internal  SiteProperties                m_SiteProps = null;
        #endregion

        #region enums
        /// <summary>
        /// Compared against m_Profile through an int cast, so the order fixes the values: Basic 0,
        /// Pro 1, Team 2, Operator 3.
        /// </summary>
        [ComVisible(false)]
        public enum eProfile:int { Basic, Pro, Team, Operator };
        #endregion

        #region Delegates
        /// <summary>
        /// Signatures used with Control.Invoke to move run, refresh, location, size and visibility
        /// calls onto the thread that owns the control.
        /// </summary>
        [ComVisible(false)]
        public delegate void DelegateRunApplication(System.Windows.Forms.ApplicationContext m_AppContext);
        [ComVisible(false)]
        public delegate void DelegateRefresh();
        [ComVisible(false)]
        public delegate void DelegateControlLocation(Control ctrl,Point pt);
        [ComVisible(false)]
        public delegate void DelegateControlSize(Control ctrl,Size size);
        [ComVisible(false)]
        public delegate void DelegateControlVisible(Control ctrl,bool bVisible);

        #endregion

        /// <summary>
        /// The steps run in a fixed order. Designer controls are created first, the filters are
        /// configured, the Departments tab is dropped, and then the registry settings are read so
        /// they can check the start tab against the remaining tabs.
        /// </summary>
        public BlfForm()
		{
            // Must run first, because everything below uses controls that it creates.
            InitializeComponent();
            // Created before RegistryReadSettings and the Attached setter, both of which write to
            // the log.
            m_GLog = new Log();
            // Sets the start size through the BlfForm properties, which write the base size. The
            // SizeChanged handler then records it in m_Width and m_Height unless the form is
            // minimized.
            this.Width = 867;
            this.Height = 627;

            // localize
            cLocalizeBlf.Localizer.LocalizeForm( this );
            // Runs after LocalizeForm, so it customizes the localized title rather than the
            // designer text.
            this.Text = General.CustomizeString(this.Text);
            //Add filters
            m_PersonsFilter.FilterValue = "LastName";
            m_PersonsFilter.ListType = FilterControl.elistType.Alpha;
            m_PersonsFilter.FilterChanged += new EventHandler(m_CurrentFilter_FilterChanged);

            m_SitesFilter.FilterValue = "PcxSite";
            m_SitesFilter.ListType = FilterControl.elistType.Names;
            m_SitesFilter.FilterChanged += new EventHandler(m_CurrentFilter_FilterChanged);

            m_GroupsFilter.FilterValue = "Group";
            m_GroupsFilter.ListType = FilterControl.elistType.Names;
            // Only the Groups filter gets team management and editable teams. Its teams are loaded
            // in ShowThreadProc and saved in Dispose.
            m_GroupsFilter.TeamManagement = "Group";
            m_GroupsFilter.EditableTeams = true;
            m_GroupsFilter.FilterChanged += new EventHandler(m_CurrentFilter_FilterChanged);
                        // end filters

            // Init Image lists
            s_imglistState = imglistState;
            // Publishes the designer image lists through the static fields for use outside this
            // form.
            s_imglistPunaise = imglistPunaise;
            s_imglistButtons = imglistButtons;
            s_imglistPhones = imglistPhones;
            // End Init Image lists

            // remove panels not used
            tabControl.TabPages.Remove( tabPageDepartments );
            // After this removal three tabs remain: Persons at 0, Groups at 1 and Sites at 2.
            // ConnectionThreadProc removes Sites as well for non-operator profiles.
            tabControl.SelectedIndex = 0;

            // Registry Settings
            RegistryReadSettings();

            // CurrentBlfFilter casts the first control of the selected tab. Tab 0 is selected
            // above, so the panel starts with the Persons filter.
            if ( CurrentBlfFilter != null )
            {
                m_BlfPanel.SetFilterControl( CurrentBlfFilter );
            }
            // Help path built from the registry value, or the default file name, inside the
            // executable's folder.
            helpProvider1.HelpNamespace = GetHelpFile();
            this.MouseWheel += new MouseEventHandler(BlfForm_MouseWheel);
            // Neither a session nor an extension exists until the host assigns Session.
            m_Session = null;
            m_MyExt = null ;
            // Runs the setter while bIsLoaded is false, so it only stores the flag. BlfForm_Load
            // assigns Attached to itself again to apply the window changes.
            this.Attached = false;
			this.AssistantMode = false;
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.INIT, "Validation: created main form: " + this.Name);

            // Bound here once, so the device handlers can Invoke the same delegate objects every
            // time.
            m_AddUserControlThreaded = new DelegateAddUserControlThreaded( this.AddUsers );
            m_ModifyUserControlThreaded = new DelegateModifyUserControlThreaded( this.ModifyUsers );
            m_DeleteUserControlThreaded = new DelegateDeleteUserControlThreaded( this.DeleteUsers );
            // Both handlers set m_bForceClose, so a logoff or shutdown closes the form even when a
            // BlfClosing handler vetoes.
            Microsoft.Win32.SystemEvents.SessionEnded += new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
		}

		/// <summary>
		/// Saves settings, saves teams and disconnects before anything is released. m_GLog is
		/// cleared only near the end because RegistrySaveSettings, Disconnect and
		/// XmlSavePreferredUsers can still write to it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Must come before base.Dispose, because it reads the live location, size, tab
            // selection and filter width.
            RegistrySaveSettings();

            // XML Save user filters
            if ( m_GroupsFilter != null )
            {
                m_GroupsFilter.XmlSaveTeams();
            }

            // disconnect
			Disconnect();
            // Disconnect above already calls Supervision.Disconnect under the same null checks.
            if ( (this.Session != null) && (this.Session.Supervision != null) )
            {
                this.Session.Supervision.Disconnect();
            }
			// Save preferred
			if ( m_bPreferredViewChanged )
			{
				this.XmlSavePreferredUsers();
			}
            // SystemEvents events are static, so the handlers must be removed or the form stays
            // referenced. Removing with a new delegate works because delegates compare equal by
            // target and method.
            Microsoft.Win32.SystemEvents.SessionEnded -= new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
            Microsoft.Win32.SystemEvents.SessionEnding -= new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
            m_GLog = null;
			if( disposing && (components != null) )
			{
				components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
		/// <summary>
		/// Designer layout. The constructor overrides the filter values, list types and start size
		/// set here, and localizes the texts afterwards.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BlfForm));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPagePersons = new System.Windows.Forms.TabPage();
            this.m_PersonsFilter = new vellaTra.FilterControl();
            this.tabPageGroups = new System.Windows.Forms.TabPage();
            this.m_GroupsFilter = new vellaTra.GroupFilterControl();
            this.tabPageDepartments = new System.Windows.Forms.TabPage();
            this.tabPageSites = new System.Windows.Forms.TabPage();
            this.m_SitesFilter = new vellaTra.SiteFilterControl();
            this.imglistButtons = new System.Windows.Forms.ImageList(this.components);
            this.MainPanel = new System.Windows.Forms.Panel();
            this.imglistState = new System.Windows.Forms.ImageList(this.components);
            this.imglistPunaise = new System.Windows.Forms.ImageList(this.components);
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.imglistPhones = new System.Windows.Forms.ImageList(this.components);
            this.StartUptimer = new System.Windows.Forms.Timer(this.components);
            this.m_BlfPanel = new vellaTra.BlfPanel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tabControl.SuspendLayout();
            this.tabPagePersons.SuspendLayout();
            this.tabPageGroups.SuspendLayout();
            this.tabPageSites.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControl.AllowDrop = true;
            this.tabControl.Controls.Add(this.tabPagePersons);
            this.tabControl.Controls.Add(this.tabPageGroups);
            this.tabControl.Controls.Add(this.tabPageDepartments);
            this.tabControl.Controls.Add(this.tabPageSites);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.tabControl.ImageList = this.imglistButtons;
            this.tabControl.ItemSize = new System.Drawing.Size(50, 18);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(133, 600);
            this.tabControl.TabIndex = 23;
            this.tabControl.DragEnter += new System.Windows.Forms.DragEventHandler(this.tabControl_DragEnter);
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPagePersons
            // 
            this.tabPagePersons.Controls.Add(this.m_PersonsFilter);
            this.tabPagePersons.Location = new System.Drawing.Point(22, 4);
            this.tabPagePersons.Name = "tabPagePersons";
            this.tabPagePersons.Size = new System.Drawing.Size(107, 592);
            this.tabPagePersons.TabIndex = 3;
            this.tabPagePersons.Text = "2101=Persons";
            // 
            // m_PersonsFilter
            // 
            this.m_PersonsFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_PersonsFilter.Editable = false;
            this.m_PersonsFilter.FilterValue = "LastName";
            this.m_PersonsFilter.ListType = vellaTra.FilterControl.elistType.Alpha;
            this.m_PersonsFilter.LocalSite = "";
            this.m_PersonsFilter.Location = new System.Drawing.Point(0, 0);
            this.m_PersonsFilter.Name = "m_PersonsFilter";
            this.m_PersonsFilter.OwnerDrawnMode = true;
            this.m_PersonsFilter.ReferenceSite = "";
            this.m_PersonsFilter.SelectedItem = "";
            this.m_PersonsFilter.Size = new System.Drawing.Size(107, 592);
            this.m_PersonsFilter.TabIndex = 0;
            // 
            // tabPageGroups
            // 
            this.tabPageGroups.Controls.Add(this.m_GroupsFilter);
            this.tabPageGroups.Location = new System.Drawing.Point(22, 4);
            this.tabPageGroups.Name = "tabPageGroups";
            this.tabPageGroups.Size = new System.Drawing.Size(107, 592);
            this.tabPageGroups.TabIndex = 6;
            this.tabPageGroups.Text = "2104=Groups";
            // 
            // m_GroupsFilter
            // 
            this.m_GroupsFilter.AllowDrop = true;
            this.m_GroupsFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_GroupsFilter.Editable = true;
            this.m_GroupsFilter.EditableTeams = false;
            this.m_GroupsFilter.FilterValue = "LastName";
            this.m_GroupsFilter.ListType = vellaTra.FilterControl.elistType.Alpha;
            this.m_GroupsFilter.LocalSite = "";
            this.m_GroupsFilter.Location = new System.Drawing.Point(0, 0);
            this.m_GroupsFilter.Name = "m_GroupsFilter";
            this.m_GroupsFilter.OwnerDrawnMode = true;
            this.m_GroupsFilter.ReferenceSite = "";
            this.m_GroupsFilter.SelectedItem = "";
            this.m_GroupsFilter.Size = new System.Drawing.Size(107, 592);
            this.m_GroupsFilter.TabIndex = 0;
            this.m_GroupsFilter.TeamManagement = null;
            // 
            // tabPageDepartments
            // 
            this.tabPageDepartments.Location = new System.Drawing.Point(22, 4);
            this.tabPageDepartments.Name = "tabPageDepartments";
            this.tabPageDepartments.Size = new System.Drawing.Size(107, 592);
            this.tabPageDepartments.TabIndex = 5;
            this.tabPageDepartments.Text = "2102=Departments";
            // 
            // tabPageSites
            // 
            this.tabPageSites.Controls.Add(this.m_SitesFilter);
            this.tabPageSites.Location = new System.Drawing.Point(22, 4);
            this.tabPageSites.Name = "tabPageSites";
            this.tabPageSites.Size = new System.Drawing.Size(107, 592);
            this.tabPageSites.TabIndex = 4;
            this.tabPageSites.Text = "2103=Sites";
            // 
            // m_SitesFilter
            // 
            this.m_SitesFilter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_SitesFilter.Editable = false;
            this.m_SitesFilter.FilterValue = "LastName";
            this.m_SitesFilter.ListType = vellaTra.FilterControl.elistType.Alpha;
            this.m_SitesFilter.LocalSite = "";
            this.m_SitesFilter.Location = new System.Drawing.Point(0, 0);
            this.m_SitesFilter.Name = "m_SitesFilter";
            this.m_SitesFilter.OwnerDrawnMode = true;
            this.m_SitesFilter.ReferenceSite = "";
            this.m_SitesFilter.SelectedItem = "";
            this.m_SitesFilter.Size = new System.Drawing.Size(107, 592);
            this.m_SitesFilter.TabIndex = 0;
            // 
            // imglistButtons
            // 
            this.imglistButtons.ImageSize = new System.Drawing.Size(11, 11);
            this.imglistButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglistButtons.ImageStream")));
            this.imglistButtons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // MainPanel
            // 
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.TabIndex = 0;
            // 
            // imglistState
            // 
            this.imglistState.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imglistState.ImageSize = new System.Drawing.Size(16, 16);
            this.imglistState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglistState.ImageStream")));
            this.imglistState.TransparentColor = System.Drawing.Color.White;
            // 
            // imglistPunaise
            // 
            this.imglistPunaise.ImageSize = new System.Drawing.Size(16, 16);
            this.imglistPunaise.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglistPunaise.ImageStream")));
            this.imglistPunaise.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imglistPhones
            // 
            this.imglistPhones.ImageSize = new System.Drawing.Size(16, 16);
            this.imglistPhones.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglistPhones.ImageStream")));
            this.imglistPhones.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // StartUptimer
            // 
            this.StartUptimer.Interval = 500;
            this.StartUptimer.Tick += new System.EventHandler(this.StartUptimer_Tick);
            // 
            // m_BlfPanel
            // 
            this.m_BlfPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BlfPanel.EditableTeams = false;
            this.m_BlfPanel.Location = new System.Drawing.Point(133, 0);
            this.m_BlfPanel.Name = "m_BlfPanel";
            this.m_BlfPanel.Size = new System.Drawing.Size(726, 600);
            this.m_BlfPanel.TabIndex = 24;
            this.m_BlfPanel.TeamManagement = "";
            this.m_BlfPanel.Title = "";
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(133, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 600);
            this.splitter1.TabIndex = 25;
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
            // 
            // BlfForm
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(859, 600);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.m_BlfPanel);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.helpProvider1.SetHelpKeyword(this, "Assistant/supervision_window.html");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BlfForm";
            this.helpProvider1.SetShowHelp(this, true);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "2100=PIMphony Supervision";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BlfForm_Closing);
            this.SizeChanged += new System.EventHandler(this.BlfForm_SizeChanged);
            this.Load += new System.EventHandler(this.BlfForm_Load);
            this.LocationChanged += new System.EventHandler(this.BlfForm_LocationChanged);
            this.Closed += new System.EventHandler(this.BlfForm_Closed);
            this.Activated += new System.EventHandler(this.BlfForm_Activated);
            this.tabControl.ResumeLayout(false);
            this.tabPagePersons.ResumeLayout(false);
            this.tabPageGroups.ResumeLayout(false);
            this.tabPageSites.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region public properties
        /// <summary>
        /// Returns the last non-minimized left edge recorded by BlfForm_LocationChanged, not the
        /// live value. The setter moves the window, and the LocationChanged handler then records
        /// the new edge.
        /// </summary>
        public int Left
        {
            get
            {
                return( m_Left );
            }
            set
            {
                base.Left = value;
            }
        }

        /// <summary>
        /// Same rule as Left, for the top edge.
        /// </summary>
        public int Top
        {
            get
            {
                return( m_Top );
            }
            set
            {
                base.Top = value;
            }
        }

        /// <summary>
        /// Returns the last non-minimized width recorded by BlfForm_SizeChanged. After minimizing,
        /// it still reports the width the window had before.
        /// </summary>
        public int Width
        {
            get
            {
                return( m_Width );
            }
            set
            {
                base.Width = value;
            }
        }

        /// <summary>
        /// Same rule as Width, for the height.
        /// </summary>
        public int Height
        {
            get
            {
                return( m_Height );
            }
            set
            {
                base.Height = value;
            }
        }

        public bool Visible
        {
            get
            {
                return( base.Visible );
            }
            set
            {
                base.Visible = value;
            }
        }

        /// <summary>
        /// Must be set before Connect, because ConnectionThreadProc, _PbxList_Added,
        /// UpdateSiteName, ShowThreadProc and the site-status handler all branch on it.
        /// </summary>
        public int Profile
        {
            get
            {
                return( m_Profile );
            }
            set
            {
                m_Profile = value;
            }
        }

        /// <summary>
        /// The setter also chooses this user's own extension. It takes the entry named by
        /// PreferredEntryID when there is one, otherwise the item at index 1. The value must not be
        /// null.
        /// </summary>
        public Session Session
        {
            get
            {
                return( m_Session );
            }
            set
            {
                m_Session = value;
                ExtensionItems items = m_Session.ExtensionItems;
                // With no extension items, only an error is logged and m_MyExt keeps its previous
                // value, which is null on a fresh form. ModifyUsers and new cards then see no
                // extension.
                if ( items.Count > 0 )
                {
                    object preferred = items.PreferredEntryID;
                    if ( preferred != null )
                    {
                        m_MyExt  = items[ preferred ];
                    }
                    else
                    {
                        m_MyExt  = items[ 1 ];
                    }
                }
                else
                {
                    m_GLog.Add( Assembly.VELLATRA, Severity.ERROR, Category.MAIN, this.ToString() + " No extension available");
                }
            }
        }

        public AocCS.CaocCentralServices CentralServices
        {
            get
            {
                return( m_CentralServices );
            }
            set
            {
                m_CentralServices = value;
            }
        }

		/// <summary>
		/// Does nothing when the value is unchanged, unless the first applied run after load is
		/// still pending. Before load it only stores the flag.
		/// </summary>
		public bool Attached
		{
			get
			{
				return m_bAttached;
			}
			set 
			{
				if ( (m_bAttached != value) || bValidateAttachement )
				{
					m_bAttached = value;
                    if (bIsLoaded)
                    {
                        bValidateAttachement = false;
                        if ( m_bAttached )
                        {
                            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Attached");
                            // The attached form is a tool window without maximize or minimize
                            // buttons. Its width is pinned by equal minimum and maximum widths,
                            // and the form is removed from the taskbar.
                            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
                            this.SuspendLayout();
                            this.MaximizeBox = false;
                            this.MinimizeBox = false;
                            // Example: with a width of 867, the limits become 867 by 1 and 867 by
                            // the primary screen's height, so only the height can change. WndProc
                            // also blocks dragging the top edge while attached.
                            this.MinimumSize = new Size(this.Width, 1);
                            this.MaximumSize = new Size(this.Width, Screen.PrimaryScreen.Bounds.Height);
                            this.Text = General.CustomizeString(cLocalizeBlf.Localizer.GetString("2100=PIMphony Supervision"));
                            // The taskbar button is removed through ITaskbarList, which needs
                            // HrInit before DeleteTab. The extended style is changed as well, so
                            // that it stays removed after the frame is refreshed.
                            TaskbarList.ITaskbarList tasklist = new TaskbarList.TaskbarListClass();
                            tasklist.HrInit();
                            tasklist.DeleteTab(Handle.ToInt32());
                            tasklist = null;
                            this.ResumeLayout();
                            // Removes the Move item from the system menu, so the attached window
                            // cannot be moved from that menu.
                            SetupSystemMenu(false);
                            // Clears WS_EX_APPWINDOW. The SetWindowPos call below, with
                            // FRAMECHANGED, makes Windows apply the new style without moving,
                            // resizing or activating the window.
                            SetWindowLong(this.Handle, GWL_EXSTYLE, GetWindowLong(this.Handle, GWL_EXSTYLE) & ~WS_EX_APPWINDOW);
                            SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOOWNERZORDER | SWP_NOZORDER | SWP_FRAMECHANGED | SWP_NOACTIVATE );
                        }
                        else
                        {
                            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " UnAttached");
                            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
                            this.SuspendLayout();
                            this.MaximizeBox = true;
                            this.MinimizeBox = true;
                            // A limit of zero in Windows Forms means no limit, so this frees both
                            // the width and the height again.
                            this.MinimumSize = new Size(0, 0);
                            this.MaximumSize = new Size(0, 0);
                            this.Text = General.CustomizeString(cLocalizeBlf.Localizer.GetString("2100=PIMphony Supervision"));
                            this.ResumeLayout();
                            TaskbarList.ITaskbarList tasklist = new TaskbarList.TaskbarListClass();
                            tasklist.HrInit();
                            // Restores the taskbar button. The extended style is set back to
                            // match.
                            tasklist.AddTab(Handle.ToInt32());
                            tasklist = null;
                            this.ResumeLayout();
                            // Inserts the Move item again only if an earlier attach removed it,
                            // reusing the text kept in m_szMoveMenuText.
                            SetupSystemMenu(true);
                            SetWindowLong(this.Handle, GWL_EXSTYLE, GetWindowLong(this.Handle, GWL_EXSTYLE) | WS_EX_APPWINDOW);
                            SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOOWNERZORDER | SWP_NOZORDER | SWP_FRAMECHANGED | SWP_NOACTIVATE );
                        }
                        // The titles are updated on both paths, after the window style has
                        // changed.
                        if ( m_BlfPanel != null )
                        {
                            m_BlfPanel.UpdateTitles();
                        }
                    }
                }
			}
		}

		public bool AssistantMode
		{
			get
			{
				return m_bAssistantMode;
			}
			set 
			{
				m_bAssistantMode = value;
			}
		}

        /// <summary>
        /// Reads through Session on every access, so it throws while no session is set. Disconnect
        /// catches that and logs it.
        /// </summary>
        private Supervision.SupervisionManager m_Supervision
        {
            get
            {
                return( this.Session.Supervision );
            }
        }
        
        /// <summary>
        /// Set only by the Session setter. It is handed to each new card as LocalExt and compared
        /// with device numbers in ModifyUsers.
        /// </summary>
        private ExtensionItem           m_MyExt;

        public ExtensionItem            MyExt
        {
            get
            {
                return( m_MyExt );
            }
        }

        /// <summary>
        /// Relies on each remaining tab page holding its filter as its first control. Returns null
        /// only when there is no tab control or no selected tab.
        /// </summary>
        internal IBlfFilter CurrentBlfFilter
        {
            get
            {
                IBlfFilter blfFilter = null;
                if ( (tabControl != null) && (tabControl.SelectedTab != null) )
                {
                    blfFilter = (IBlfFilter)this.tabControl.SelectedTab.Controls[0];
                }
                return( blfFilter );
            }
        }
        #endregion

        #region tab changed event Handler
        /// <summary>
        /// Clears any search highlight first, then points the panel at the new tab's filter and
        /// applies it. The cards are re-sorted, the card list is rebuilt only while the form is
        /// visible, and the titles are refreshed.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " SelectedIndexChanged Index:" + this.tabControl.SelectedTab.Text);
                ReinitSearch();
                m_BlfPanel.SetFilterControl( CurrentBlfFilter );
                m_BlfPanel.ApplyFilter();
                m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
                if ( this.Visible )
                {
                    m_BlfPanel.UserChangedList();
                }
                m_BlfPanel.UpdateTitles();
            }
            catch
            {
                
            }
        }
        #endregion
        #region Events Handler Part
	    /// <summary> 
		/// This event is called when a new PBX is found
		/// </summary>
        [ComVisible(false)]
        private delegate void PbxList_AddedDelegate(object sender,Supervision.SiteEventArgs e);
        /// <summary>
        /// Supervision raises this on its own thread. Invoke runs the work on the form's thread and
        /// blocks the caller until it is done.
        /// </summary>
        private void PbxList_Added( object sender, Supervision.SiteEventArgs e )
		{
            if ( this.InvokeRequired)
            {
                PbxList_AddedDelegate dlg = new PbxList_AddedDelegate(this._PbxList_Added);
                this.Invoke( dlg, new Object[] { sender, e });
            }
            else
            {
                _PbxList_Added( sender, e );
            }
		}

        /// <summary>
        /// Every site whose GUID resolves is connected. Cards, device subscriptions and status
        /// tracking are added only for the Operator profile or for a site whose location is LOCAL,
        /// so a remote site under another profile is connected but never shown.
        /// </summary>
        private void _PbxList_Added( object sender, Supervision.SiteEventArgs e )
		{
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Added pbx " + e.GUID);
            // A GUID that cannot be resolved is skipped.
            Supervision.Site csite = m_Supervision.PbxList.GetSiteFromGuid( e.GUID );
            if ( csite != null )
            {
                m_Supervision.PbxList.Connect( csite.GUID );
            }
            if ( (csite != null) && ((m_Profile == (int)eProfile.Operator) || (csite.Location == AocDial.Supervision.SiteLocation.LOCAL)) )
            {
                if ( csite != null )
                {
                    csite.ConnectionStatusChangeEventHandler += new Supervision.Site.ConnectionStatusChangeEventHandlerEventHandler(Site_ConnectionStatusChangeEventHandler);
                    // Calls the status handler once with the current status, so the Sites list
                    // shows the right state before any change event arrives.
                    Site_ConnectionStatusChangeEventHandler( csite, new Supervision.ConnectionStatusEventArgs( csite.ConnectionStatus )  );
                    // The existing devices are added first, without refreshing. The handlers are
                    // subscribed afterwards, and the list is rebuilt once at the end.
                    IEnumerator myEnumerator = csite.Devices.GetEnumerator();
                    while ( myEnumerator.MoveNext() )
                    {
                        Supervision.Device device = (Supervision.Device)myEnumerator.Current;
                        m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Device: " + device.Firstname + device.Name );
                        AddUsers( device, csite.GUID );
                    }
                    csite.Devices.Added += new Supervision.DeviceCollection.AddedEventHandler(Devices_Added);
                    csite.Devices.Deleted += new Supervision.DeviceCollection.DeletedEventHandler(Devices_Deleted);
                    csite.Devices.Modified += new Supervision.DeviceCollection.ModifiedEventHandler(Devices_Modified);
                    m_BlfPanel.UserChangedList();
                }
            }
		}

        /// <summary>
        /// Only logs. A site's own changes reach the form through its status handler and
        /// UpdateSiteName.
        /// </summary>
        private void PbxList_Modified( object sender, Supervision.SiteEventArgs e )
        {
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Modified pbx " + e.GUID);
        }

        /// <summary>
        /// Removes every card of the site, re-sorts the cards and rebuilds the list, then stops
        /// listening to the site's device events.
        /// </summary>
        private void PbxList_Deleted( object sender, Supervision.SiteEventArgs e )
		{
            // Like PbxList_Added: the cards are removed on the UI thread.
            if ( this.InvokeRequired)
            {
                this.Invoke( new Supervision.SiteCollection.DeletedEventHandler(PbxList_Deleted), new Object[] { sender, e });
                return;
            }
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Removed pbx " + e.GUID);
            // Looked up before the cards go, so its device events can be unsubscribed at the end.
            // If the GUID no longer resolves, that step is skipped.
            Supervision.Site csite = m_Supervision.PbxList.GetSiteFromGuid( e.GUID );
			ArrayList tmpArray = new ArrayList();
			// The cards are collected first and removed in a second pass, so m_UserArray is not
			// changed while it is being enumerated. Setting FilterVisible false hides each card at
			// once.
			foreach (UserControl uc in m_UserArray)
			{
				if (uc.SiteGuid == e.GUID)
				{
					tmpArray.Add(uc);
					uc.FilterVisible = false;
				}
			}
            // The tab control is hidden while the cards are removed one by one.
            tabControl.Visible = false;
            foreach (UserControl uc in tmpArray)
			{
                try
                {
                    RemoveUser(uc);

                }
                catch
				{}
			}

            tabControl.Visible = true;

            m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
            m_BlfPanel.UserChangedList();
            if ( csite != null )
            {
                csite.Devices.Added -= new Supervision.DeviceCollection.AddedEventHandler(Devices_Added);
                csite.Devices.Deleted -= new Supervision.DeviceCollection.DeletedEventHandler(Devices_Deleted);
                csite.Devices.Modified -= new Supervision.DeviceCollection.ModifiedEventHandler(Devices_Modified);
            }
		}

		/// <summary>
		/// Invoke blocks the supervision thread until the card exists. The single-device path uses
		/// AddUsersWithRefresh, so titles, sorting and the list are refreshed for every added
		/// device.
		/// </summary>
		private void Devices_Added(object sender, Supervision.DeviceEventArgs e )
		{
            m_GLog.Add( Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Added device " + e.Device.Number);
            DelegateAddUserControlThreaded Dlg = new DelegateAddUserControlThreaded( this.AddUsersWithRefresh );
            this.Invoke( Dlg, new Object[] { e.Device, e.Device.Site.GUID });
		}

		/// <summary>
		/// The card is found by the device's number and its site GUID, then removed on the form's
		/// thread.
		/// </summary>
		private void Devices_Deleted(object sender, Supervision.DeviceEventArgs e)
		{
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Removed device " + e.Device.Number);
            this.Invoke( this.m_DeleteUserControlThreaded, new Object[] { e.Device, e.Device.Site.GUID });
		}

		/// <summary>
		/// The device's card refreshes its properties on the form's thread. If the device is this
		/// user's own extension, the user's properties are reloaded too.
		/// </summary>
		private void Devices_Modified(object sender, Supervision.DeviceEventArgs e)
		{
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Event Modified device " + e.Device.Number);
            this.Invoke( m_ModifyUserControlThreaded, new Object[] { e.Device, e.Device.Site.GUID });
		}

		/// <summary>
		/// A panel change marks the preferred list for saving in Dispose. Every view change
		/// rebuilds the card list.
		/// </summary>
		private void User_ChangedView(object sender,ChangedViewEventArgs cve )
		{
			if ( cve.PanelChange)
			{
				m_bPreferredViewChanged = true;
			}
            m_BlfPanel.UserChangedList();
		}

        private void BlfForm_Closed(object sender, System.EventArgs e)
        {
            
        }
	    #endregion

        #region BlfForm Events Handler Part
        /// <summary>
        /// The form is hidden before the decision, so a vetoed close still leaves it invisible. If
        /// a handler throws, the close is allowed.
        /// </summary>
        private void BlfForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool bCloseAllowed = true;
            try
            {
                if (m_BlfClosingHandler != null)
                {
                    m_BlfClosingHandler(ref bCloseAllowed);
                }
                SetVisible(this, false);
            }
            catch
            {
                bCloseAllowed = true;
            }

            // m_bForceClose overrides any veto once the Windows session is ending or has ended.
            if (bCloseAllowed || m_bForceClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Set by both session handlers and never cleared. From then on BlfForm_Closing cannot
        /// cancel a close.
        /// </summary>
        bool m_bForceClose = false;
        void SystemEvents_SessionEnded(object sender, Microsoft.Win32.SessionEndedEventArgs e)
        {
            m_bForceClose = true;
        }

        /// <summary>
        /// Cancel is set to false so that this form never holds up the logoff.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            m_bForceClose = true;
            e.Cancel = false;
        }


        /// <summary>
        /// GetTabRect works in the tab control's client coordinates, so the screen mouse position
        /// is converted first. The first tab whose header contains the pointer becomes selected, so
        /// hovering a drag over a tab opens it.
        /// </summary>
        private void tabControl_DragEnter( object sender, DragEventArgs e )
        {
            Point pos = System.Windows.Forms.Control.MousePosition;
            pos = tabControl.PointToClient(pos);
            for ( int i = 0; i < this.tabControl.TabPages.Count; ++i )
            {
                if ( this.tabControl.GetTabRect( i ).Contains( pos) )
                {
                    this.tabControl.SelectedIndex = i;
                    return;
                }
            }
        }

        private void BlfForm_MouseWheel( object sender, MouseEventArgs e )
        {
        }

        /// <summary>
        /// Forwards the transfer numbers of any card to CallTransferred subscribers. Nothing
        /// happens when there are none.
        /// </summary>
        private void User_TransferEvent( object sender, string strAlertingNumber, string strDestNumber )
        {
            if ( m_CallTransferredHandler != null )
            {
                m_CallTransferredHandler( strAlertingNumber, strDestNumber );
            }
        }
        private void User_ConsultationCall( object sender, string DestNo, string firstname, string lastname )
        {
            if (m_MakeConsultCallHandler != null)
            {
                m_MakeConsultCallHandler(DestNo,firstname,lastname);
            }
        }


		/// <summary>
		/// Positions taken while minimized are skipped, so the public Left and Top keep the last
		/// normal window's edges.
		/// </summary>
		private void BlfForm_LocationChanged(object sender, System.EventArgs e)
		{
            if (this.WindowState != FormWindowState.Minimized)
            {
                m_Left = base.Left;
                m_Top = base.Top;
            }
		}

		/// <summary>
		/// While attached, a left click on the top border is dropped before default handling, so
		/// the top edge cannot be dragged. With the fixed width, only the bottom edge can resize
		/// the window.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if ( m.Msg == 0x00A1 /*WM_NCLBUTTONDOWN*/ )
			{
				if ( m.WParam.ToInt32() == 12 /*HTTOP*/ )
				{
					if ( this.Attached )
					{
						return;
					}
				}
			}
			base.WndProc (ref m);
		}

		/// <summary>
		/// Sizes taken while minimized are skipped, for the same reason as BlfForm_LocationChanged.
		/// </summary>
		private void BlfForm_SizeChanged(object sender, System.EventArgs e)
		{
            if (this.WindowState != FormWindowState.Minimized)
            {
                m_Width = base.Width;
                m_Height = base.Height;
            }
		}
        #endregion

        #region Internal Functions

        /// <summary>
        /// Falls back to Name when there is no panel.
        /// </summary>
        internal UserControl.eTitleDisplayMode GetCurrentTitleMode()
        {
            if ( this.m_BlfPanel != null )
            {
                return( this.m_BlfPanel.GetTitleMode() );
            }
            return( UserControl.eTitleDisplayMode.Name );
        }

        /// <summary>
        /// Acts only for the Operator profile. On a rename it changes the PcxSite of every card and
        /// replaces the entry in the Sites list, then updates the reference and local site names.
        /// </summary>
        internal void UpdateSiteName( SitePropertiesChangedEventArgs e)
        {
            if ( m_Profile == (int)eProfile.Operator )
            {
                // modify all usercontrol
                if ( e.OldName != e.NewName )
                {
                    UserControl tmp_uc;
                    IEnumerator myEnumerator = m_UserArray.GetEnumerator();
                    while ( myEnumerator.MoveNext() )
                    {
                        tmp_uc = (UserControl)myEnumerator.Current;
                        if (tmp_uc.PcxSite == e.OldName)
                        {
                            tmp_uc.PcxSite = e.NewName;
                        }
                    }
                    m_SitesFilter.RemoveFromList(e.OldName);
                    m_SitesFilter.AddToList(e.NewName, true);
                }

                // modify reference site information
                if ( m_SitesFilter.ReferenceSite == string.Empty && e.ReferenceSite == true )
                {
                    m_SitesFilter.ReferenceSite = e.NewName;
                }
                else if ( m_SitesFilter.ReferenceSite == e.OldName )
                {
                    if ( e.ReferenceSite == true )
                    {
                        m_SitesFilter.ReferenceSite = e.NewName;
                    }
                    else
                    {
                        m_SitesFilter.ReferenceSite = string.Empty;
                    }
                }

                // modify local site information
                if ( m_SitesFilter.LocalSite == string.Empty && e.LocalSite == true )
                {
                    m_SitesFilter.LocalSite = e.NewName;
                }
                else if ( m_SitesFilter.LocalSite == e.OldName )
                {
                    if ( e.LocalSite == true )
                    {
                        m_SitesFilter.LocalSite = e.NewName;
                    }
                    else
                    {
                        m_SitesFilter.LocalSite = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Creates and wires one card but neither sorts nor refreshes, so callers adding in bulk
        /// must sort m_UserArray and call UserChangedList afterwards. Nothing checks for an
        /// existing card, so a device added twice gets two cards, and the find methods return the
        /// first.
        /// </summary>
        public void AddUsers( Supervision.Device CurrentDevice, string SiteGuid)
        {
            UserData userData = new UserData();

            userData.Device = CurrentDevice;
            UserControl userControl = new UserControl();
            userControl.UserData = userData;

            userControl.SiteGuid = SiteGuid;
            // May be null when the session had no extension items.
            userControl.LocalExt = this.MyExt;
            userControl.EdnLabel = m_szEdnLabel;
            userControl.Office2Label = m_szBusiness2Label;
            userControl.HomeLabel = m_szHomeLabel;
            userControl.MobileLabel = m_szMobileLabel;
            userControl.OtherLabel = m_szOtherLabel;
            userControl.ChangedView += new ChangedViewEventHandler(User_ChangedView);
            userControl.TransferEvent += new TransferEventHandler(User_TransferEvent);
            userControl.ConsultationCall += new ConsultationCallEventHandler(User_ConsultationCall);
            m_UserArray.Add( userControl );
            // Every card also goes into each filter's list, so the filters can build their entries
            // from card data.
            if ( m_PersonsFilter != null )
            {
                m_PersonsFilter.AddToList( userControl );
            }
            if ( m_GroupsFilter != null )
            {
                m_GroupsFilter.AddToList( userControl );
            }
            if ( m_SitesFilter != null )
            {
                m_SitesFilter.AddToList( userControl );
            }
        }

        /// <summary>
        /// Single-card version used by Devices_Added. It updates titles, re-sorts the cards and
        /// rebuilds the list after adding.
        /// </summary>
        public void AddUsersWithRefresh( Supervision.Device CurrentDevice, string SiteGuid )
        {
            AddUsers( CurrentDevice, SiteGuid );
            m_BlfPanel.UpdateTitles();
            m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
            m_BlfPanel.UserChangedList();
        }

        /// <summary>
        /// The card is found with the device's own Site.GUID, so the SiteGuid argument is not
        /// consulted. When no card matches, nothing changes.
        /// </summary>
        public void DeleteUsers( Supervision.Device CurrentDevice, string SiteGuid )
        {
            UserControl CurrentUser = this.FindUserFromEdn( CurrentDevice.Number, CurrentDevice.Site.GUID );
            if (CurrentUser != null)
            {
                if ( m_BlfPanel.Controls.Contains( CurrentUser ) )
                {
                    m_BlfPanel.Controls.Remove( CurrentUser );
                }
                RemoveUser(CurrentUser);
                m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
                m_BlfPanel.UserChangedList();
            }
        }

        public void ModifyUsers( Supervision.Device CurrentDevice, string SiteGuid )
        {
            // MyExt must be set. When the device is this user's own extension, the central
            // services reload the user's properties first.
            if ( MyExt.Address == CurrentDevice.Number )
            {
                // user is me just update my info
                m_CentralServices.GetUserProperties();
            }
            UserControl CurrentUser = this.FindUserFromEdn( CurrentDevice.Number, CurrentDevice.Site.GUID );
            if ( CurrentUser != null )
            {
                CurrentUser.PropertyUserChanged();
                m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
                m_BlfPanel.UserChangedList();
            }
        }

        /// <summary>
        /// The card's three events are unsubscribed, so a removed card no longer forwards
        /// transfers, consult calls or view changes. It is then taken out of both m_UserArray and
        /// the panel.
        /// </summary>
        private void RemoveUser( UserControl CurrentUser)
        {
            if ( CurrentUser != null)
            {
                CurrentUser.ChangedView -= new ChangedViewEventHandler(User_ChangedView);
                CurrentUser.TransferEvent -= new TransferEventHandler(User_TransferEvent);
                CurrentUser.ConsultationCall -= new ConsultationCallEventHandler(User_ConsultationCall);

                try
                {
                    m_UserArray.Remove( CurrentUser );
                }
                catch
                {}
                m_BlfPanel.RemoveControl( CurrentUser );
            }
        }

		/// <summary>
		/// Reads with defaults, so on a first run, with no values stored, the form takes the
		/// Windows default location, its current size, a filter width of 100 and start tab 1.
		/// </summary>
		private void RegistryReadSettings()
		{
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Reading settings from registry");
            cRegistry myCRegistry = new cRegistry();
            int x = myCRegistry.GetValue(strBaseRegistryKey, "BLFStartPosX", -1);
            int y = myCRegistry.GetValue(strBaseRegistryKey, "BLFStartPosY", -1);
            // If either coordinate is missing, both are ignored. For example, X stored as 100 with
            // no Y uses the Windows default location.
            if ((x == -1) | (y == -1))
            {
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
            }
            else
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new Point(x, y);
            }
			
            
            // The current size is the fallback, so missing values keep the constructor's 867 by
            // 627.
            this.Width = myCRegistry.GetValue( strBaseRegistryKey, "BLFWidth", this.Width );
            this.Height = myCRegistry.GetValue( strBaseRegistryKey, "BLFHeight", this.Height );

            m_FilterWidth = myCRegistry.GetValue( strBaseRegistryKey, "BLFFilterWidthPersons", 100);
            tabControl.Width = m_FilterWidth;
            m_StartTabVal = myCRegistry.GetValue(strBaseRegistryKey, "BLFStartTab", 1 );
            // Checked against the three tabs left in the constructor. ShowThreadProc checks again,
            // because non-operator profiles later lose the Sites tab.
            if ( (m_StartTabVal >= tabControl.TabPages.Count) || (m_StartTabVal < 0) )
            {
                m_StartTabVal = 1;
            }
            m_CurrentFilterVal = myCRegistry.GetValue(strBaseRegistryKey, "BLFStartFilter", string.Empty );

            // Each label falls back to its localized default when no registry value is stored.
            m_szEdnLabel = myCRegistry.GetValue(strBaseRegistryKey, "BLFOfficePhoneLabel", cLocalizeBlf.Localizer.GetString("2467=Office") );
            m_szBusiness2Label = myCRegistry.GetValue(strBaseRegistryKey, "BLFOffice2PhoneLabel", cLocalizeBlf.Localizer.GetString("2471=Office2") );
            m_szHomeLabel = myCRegistry.GetValue(strBaseRegistryKey, "BLFHomePhoneLabel", cLocalizeBlf.Localizer.GetString("2472=Home") );
            m_szMobileLabel = myCRegistry.GetValue(strBaseRegistryKey, "BLFMobilePhoneLabel", cLocalizeBlf.Localizer.GetString("2473=Mobile") );
            m_szOtherLabel = myCRegistry.GetValue(strBaseRegistryKey, "BLFOtherPhoneLabel", cLocalizeBlf.Localizer.GetString("2474=Other") );
		}

		/// <summary>
		/// Location and size are written only while not minimized, so a form closed while minimized
		/// keeps the previously stored values. The filter width, tab and filter are always written.
		/// </summary>
		private void RegistrySaveSettings()
		{
            if (m_GLog != null)
            {
                m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Saving settings to registry");
            }
            cRegistry myCRegistry = new cRegistry();
            if (this.WindowState != FormWindowState.Minimized)
            {
                myCRegistry.SetValue(strBaseRegistryKey, "BLFStartPosX", this.Location.X);
                myCRegistry.SetValue(strBaseRegistryKey, "BLFStartPosY", this.Location.Y);
                myCRegistry.SetValue(strBaseRegistryKey, "BLFWidth", this.Width);
                myCRegistry.SetValue(strBaseRegistryKey, "BLFHeight", this.Height);
            }
            myCRegistry.SetValue(strBaseRegistryKey, "BLFFilterWidthPersons", m_FilterWidth);
			myCRegistry.SetValue( strBaseRegistryKey, "BLFStartTab", tabControl.SelectedIndex );
			myCRegistry.SetValue( strBaseRegistryKey, "BLFStartFilter", m_CurrentFilterVal );
		}

        /// <summary>
        /// Splits the name, then returns the first card with the number whose names match. "Smith,
        /// John" splits on the comma into last "Smith" and first "John". Without a comma, one word
        /// is the last name and two words are first and last. Anything else leaves both empty.
        /// </summary>
        public UserControl FindUserFromNameEdn(string strName, string strEdn)
		{
			string name_firstname = string.Empty;
			string name_lastname = string.Empty;
            if (strName.IndexOf(',') != -1)
            {
                string[] splitStr = strName.Split(new Char[] { ',' });
                if (splitStr.GetLength(0) == 2)
                {
                    name_firstname = splitStr[1];
                    name_lastname = splitStr[0];
                }
            }
            else
            {
                string[] splitStr = strName.Split(new Char[] { ' ' });
                if (splitStr.GetLength(0) == 1)
                {
                    name_lastname = splitStr[0];
                }
                else if (splitStr.GetLength(0) == 2)
                {
                    name_firstname = splitStr[0];
                    name_lastname = splitStr[1];
                }
            }

            // Trimming removes the space left after the comma. Example: "Smith, John" gives first
            // name " John", trimmed to "John".
            name_firstname = name_firstname.Trim();
            name_lastname = name_lastname.Trim();

            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                if (((UserControl)myEnumerator.Current).Edn == strEdn)
                {
                    // Tests run in order: the whole input as first name, the whole input as last
                    // name, both parts, the last name alone when there is no first, and the first
                    // name alone when there is no last. The first card that passes is returned
                    // after GetPartialUserProfile.
                    if ( (name_firstname != string.Empty) || (name_lastname != string.Empty) )
                    {
                        if ( ((UserControl)myEnumerator.Current).FirstName == strName)
                        {
                            ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                            return((UserControl)myEnumerator.Current);
                        }
                        if ( ((UserControl)myEnumerator.Current).LastName == strName)
                        {
                            ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                            return((UserControl)myEnumerator.Current);
                        }
                        if ( ( ((UserControl)myEnumerator.Current).FirstName == name_firstname) &&
                            ( ((UserControl)myEnumerator.Current).LastName == name_lastname) )
                        {
                            ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                            return((UserControl)myEnumerator.Current);
                        }
                        if ( ( ((UserControl)myEnumerator.Current).LastName == name_lastname) && (name_firstname == string.Empty ) )
                        {
                            ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                            return((UserControl)myEnumerator.Current);
                        }
                        if ( ( ((UserControl)myEnumerator.Current).FirstName == name_firstname) && ( name_lastname == string.Empty ) )
                        {
                            ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                            return((UserControl)myEnumerator.Current);
                        }
                    }
                    else
                    {
                        ((UserControl)myEnumerator.Current).GetPartialUserProfile();
                        return((UserControl)myEnumerator.Current);
                    }    
                }
            }
            return( null );
        }

        /// <summary>
        /// Exact match on both the number and the site GUID. Returns the first match, or null.
        /// </summary>
        public UserControl FindUserFromEdn(string szEdn, string szSiteGuid)
        {
            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
			while (myEnumerator.MoveNext())
			{
                if ( (((UserControl)myEnumerator.Current).Edn == szEdn) && ( ((UserControl)myEnumerator.Current).SiteGuid == szSiteGuid) )
				{
					return((UserControl)myEnumerator.Current);
				}
			}
            return(null);
        }

        /// <summary>
        /// Compares against "FirstName LastName" joined by one space, on any site, and returns the
        /// first match. SearchUser builds its names the other way round.
        /// </summary>
        public UserControl FindUserFromName(string szFullName)
        {
            string szEvalFullName = string.Empty;
            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
			while (myEnumerator.MoveNext())
			{
                szEvalFullName = ( (UserControl)myEnumerator.Current).FirstName + " " +  ( (UserControl)myEnumerator.Current).LastName;
                if ( szEvalFullName == szFullName )
				{
					return((UserControl)myEnumerator.Current);
				}
			}
            return(null);
        }

        /// <summary>
        /// Same comparison as above, but a card only counts when it also belongs to the given site.
        /// </summary>
        public UserControl FindUserFromName(string szFullName, string szSiteGuid)
        {
            string szEvalFullName = string.Empty;
            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
			while (myEnumerator.MoveNext())
			{
                szEvalFullName = ( (UserControl)myEnumerator.Current).FirstName + " " +  ( (UserControl)myEnumerator.Current).LastName;
                if ( szEvalFullName == szFullName )
                {
                    if ( ((UserControl)myEnumerator.Current).SiteGuid == szSiteGuid )
                    {
                        return((UserControl)myEnumerator.Current);
                    }
				}
			}
            return(null);
        }

        public void MoveUserToPreferred(UserControl userControl)
		{
			MoveUserToPreferred( userControl, true);
		}

		/// <summary>
		/// The card is detached from its current parent and hidden, and its location is reset
		/// before it moves to the Preferred array. Pass false in bulk loads and rebuild the list
		/// once afterwards, as XmlLoadPreferredUsers does.
		/// </summary>
		public void MoveUserToPreferred(UserControl userControl, bool bUpdateList)
		{
			userControl.Location = new Point(0,0);
			userControl.FilterVisible = true;
			userControl.Visible = false;
			if ( userControl.Parent != null )
			{
				Control ctrl = userControl.Parent;
				ctrl.Controls.Remove( userControl );
			}
			m_UserArray.Move( userControl, UserArray.eArray.Preferred );
			if ( bUpdateList )
			{
                m_BlfPanel.UserChangedList();
			}
		}

		/// <summary>
		/// After the move the cards are re-sorted, because the Cards array is kept sorted by the
		/// panel's comparer.
		/// </summary>
		public void MoveUserToCards(UserControl userControl)
		{
			userControl.Visible = false;
			if ( userControl.Parent != null )
			{
				Control ctrl = userControl.Parent;
				ctrl.Controls.Remove( userControl );
			}
			m_UserArray.Move( userControl, UserArray.eArray.Cards );
            m_UserArray.Sort(m_BlfPanel.CurrentComparer, UserArray.eArray.Cards);
            m_BlfPanel.UserChangedList();
		}

		/// <summary>
		/// Rebuilds the whole PreferredUsers node from the current Preferred array, so cards moved
		/// out of it disappear from the file too. Each entry is written as "Edn@SiteGuid".
		/// </summary>
		private void XmlSavePreferredUsers()
		{
			string szFileName = General.GetConfigFileName();
			cBlfXmlDocument myCBlfXmlDocument = new cBlfXmlDocument();
			myCBlfXmlDocument.Load( szFileName );

			try
			{
				XmlNode PreferredXmlNode = myCBlfXmlDocument.CreateElement( "PreferredUsers" );
			
				IEnumerator myEnumerator = m_UserArray.GetArray( UserArray.eArray.Preferred ).GetEnumerator();
				while ( myEnumerator.MoveNext() )
				{
					XmlNode personNode = myCBlfXmlDocument.CreateElement("Person");
					personNode.InnerText = ((UserControl)myEnumerator.Current).Edn + '@' + ((UserControl)myEnumerator.Current).SiteGuid;
					PreferredXmlNode.AppendChild( personNode );
				}
				myCBlfXmlDocument.UpdateNode( PreferredXmlNode );
				myCBlfXmlDocument.Save( szFileName );
			}
			catch ( Exception ex )
			{
				m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + ex.Message );
			}


		}

		/// <summary>
		/// A missing site part throws on splitStr[1] and is logged per entry. A bad entry does not
		/// stop the rest from loading.
		/// </summary>
		private void XmlLoadPreferredUsers()
		{
			string szFileName = General.GetConfigFileName();
			cBlfXmlDocument myCBlfXmlDocument = new cBlfXmlDocument();
			myCBlfXmlDocument.Load( szFileName );

			try
			{
				// Needs the cards to exist already, so it runs from ShowThreadProc after the
				// connection has added them. Entries without a matching card are only logged.
				XmlNode PreferredXmlNode = myCBlfXmlDocument.GetNode("PreferredUsers");
				if ( PreferredXmlNode != null )
				{
					XmlNodeList nodeList = PreferredXmlNode.ChildNodes;
					foreach ( XmlNode xn in nodeList )
					{
						if (xn.Name.Equals("Person"))
						{
							string[] splitStr = xn.InnerText.Split('@');

							string szEdn, szSiteGuid;
							try
							{
								szEdn = splitStr[0];
								szSiteGuid = splitStr[1];
								UserControl uc = this.FindUserFromEdn( szEdn, szSiteGuid );
								if ( uc != null )
								{
									uc.Preferred = true;
									// Moves without rebuilding the list. ShowThreadProc sorts the
									// cards and refreshes after this load returns.
									this.MoveUserToPreferred( uc, false );
									m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Sending " + uc.FirstName + " " + uc.LastName + " to preferred view");
								}
								else
								{
									m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.MAIN, this.ToString() + " Unable to find user with Edn " + xn.InnerText ); 
								}
							}
                            catch (Exception ex)
                            {
                                m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " Unable to find Edn ans SiteGuid in: " + xn.InnerText + " " + ex.Message);
                            }

						}
                        // Logs the text of every child node, including those that are not Person
                        // entries.
                        m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " XmlLoadPreferredUsers: " + xn.InnerText);

					}
				}
			}
			catch ( Exception ex )
			{
				m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + ex.Message );
			}
		}

        /// <summary>
        /// Passing 0 as bRevert returns the window's current system menu. Removing the Move item
        /// saves its text first, and restoring it inserts that text before the Size item.
        /// </summary>
        private void SetupSystemMenu(bool bValid)
        {
            int hMenuSys = GetSystemMenu(Handle.ToInt32(), 0);
            if ( bValid )
            {
                if ( m_bMoveMenuRemoved )
                {
                    InsertMenu( hMenuSys, SC_SIZE, MF_BYCOMMAND, SC_MOVE, m_szMoveMenuText);
                }
            }
            else
            {
                // get menustring of SC_MOVE
                System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
                m_bMoveMenuRemoved = true;
                // GetMenuString returns the number of characters copied, so the builder is cut to
                // that length.
                Int32 intResult = GetMenuString(hMenuSys, SC_MOVE, sb, sb.Capacity, MF_BYCOMMAND);
                m_szMoveMenuText = sb.ToString().Substring(0, intResult);
                RemoveMenu(hMenuSys, SC_MOVE, MF_BYCOMMAND);
            }
        }
        #endregion
        #region MultiThread support
        /// <summary>
        /// Runs on its own STA thread started by Connect. It connects, builds cards for every
        /// site's devices, subscribes to site and device events, fills the Sites list for
        /// operators, and finally starts the thread that reports the result.
        /// </summary>
        private void ConnectionThreadProc()
        {
			bool res;
            // Operators connect with the plain call. The other profiles call Connect(true) and
            // lose the Sites tab, leaving Persons and Groups.
            if ( m_Profile == (int)eProfile.Operator )
            {
    			res = m_Supervision.Connect();
            }
            else
            {
    			res = m_Supervision.Connect( true );
                this.tabControl.TabPages.Remove( this.tabPageSites );
            }

            if ( res )
			{
                try
                {
					m_Supervision.PbxList.Added += new Supervision.SiteCollection.AddedEventHandler(PbxList_Added);
					m_Supervision.PbxList.Deleted += new Supervision.SiteCollection.DeletedEventHandler(PbxList_Deleted);
					m_Supervision.PbxList.Modified += new Supervision.SiteCollection.ModifiedEventHandler(PbxList_Modified);
                }
                catch (Exception ex)
                {
                    m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + ex.Message);
                }

				// Unlike _PbxList_Added, sites present at connect time get cards whatever their
				// location or the profile.
				IEnumerator myEnumerator = m_Supervision.PbxList.GetEnumerator();
				while ( myEnumerator.MoveNext() )
				{
					Supervision.Site csite = (Supervision.Site)myEnumerator.Current;
 					m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Adding site " + csite.Name);
                    foreach ( Supervision.Device device in csite.Devices)
                    {
                         m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Adding device " + device.Firstname + device.Name );
                         AddUsers( device, csite.GUID );
                    }
					csite.Devices.Added += new Supervision.DeviceCollection.AddedEventHandler(Devices_Added);
					csite.Devices.Deleted += new Supervision.DeviceCollection.DeletedEventHandler(Devices_Deleted);
					csite.Devices.Modified += new Supervision.DeviceCollection.ModifiedEventHandler(Devices_Modified);
                    {
                        // A site without a name is listed under its IP address, the same fallback
                        // the status handler uses, so the two always refer to the same entry.
                        string szName = csite.Name;
                        if ( szName == string.Empty )
                        {
                            szName = csite.IPAddress;
                        }
                        csite.ConnectionStatusChangeEventHandler += new Supervision.Site.ConnectionStatusChangeEventHandlerEventHandler( Site_ConnectionStatusChangeEventHandler );
                        if ( m_Profile == (int)eProfile.Operator )
                        {
                            // For operators, a site not CONNECTED_READY is listed as out of
                            // service. The reference and local site names are recorded for the
                            // Sites filter.
                            if ( csite.ConnectionStatus != AocDial.Supervision.ConnectionStatus.CONNECTED_READY )
                            {
                                m_SitesFilter.AddSiteOutOfService( szName );
                            }
                            else
                            {
                                m_SitesFilter.AddToList( szName );
                            }
                            if ( csite.Reference == true )
                            {
                                m_SitesFilter.ReferenceSite = szName;
                            }
                            if ( csite.Location == AocDial.Supervision.SiteLocation.LOCAL )
                            {
                                m_SitesFilter.LocalSite = szName;
                            }
                        }
                    }

                }
            }
			
			// Stored before the event thread starts, so both DisplayBlf and the Connected handlers
			// see the result. The event thread is started on failure too, so the host learns
			// false.
			m_bConnectionRes = res ;		
			m_EventThread = new Thread( new ThreadStart( EventThreadProc ) );
			m_EventThread.ApartmentState = ApartmentState.STA;
			m_EventThread.Start();
        }

		/// <summary>
		/// Reports the result on a thread of its own, so the host's handler does not run on the
		/// connection thread. Exceptions from the handler are logged.
		/// </summary>
		private void EventThreadProc()
		{

            try
			{
				if ( m_myForm.m_ConnectedHandler != null )
				{
					m_myForm.m_ConnectedHandler( m_bConnectionRes );
				}
			}
            catch (Exception e)
			{
				m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + e.Message);
			}
		}

        /// <summary>
        /// Lets the show sequence run only once. A later call returns at once without doing
        /// anything.
        /// </summary>
        private bool ShowThreadProcStarted = false;
        /// <summary>
        /// Runs the whole first display: teams load, the start tab and filter are restored, the
        /// preferred cards are loaded, the cards are sorted, and the form is shown before the
        /// message loop starts.
        /// </summary>
        private void ShowThreadProc()
        {
            if ( !ShowThreadProcStarted )
            {
                try
                {
                    ShowThreadProcStarted = true;
                    m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + "  ShowThreadProc()");
                    m_AppContext.MainForm = m_myForm;
                    m_GroupsFilter.XmlLoadTeams();              
                    // A start tab beyond the remaining tabs leaves the selection as it was and
                    // resets the value to 0. Example: a stored 2 with only Persons and Groups left
                    // keeps tab 0.
                    if ( m_StartTabVal  < this.tabControl.TabPages.Count )
                    {
                        this.tabControl.SelectedIndex = m_StartTabVal;
                    }
                    else
                    {
                        m_StartTabVal = 0;
                    }
                    IBlfFilter blfFilter = (IBlfFilter)this.tabControl.SelectedTab.Controls[0];
                    m_BlfPanel.SetFilterControl( blfFilter );
                    // A filter value saved earlier wins. Otherwise an operator whose start tab is
                    // index 1 gets that filter's LocalSite selected.
                    if ( m_CurrentFilterVal != string.Empty )
                    {
                        blfFilter.SelectedItem = m_CurrentFilterVal;
                    }
                    else if ( (m_Profile == (int)eProfile.Operator) && (m_StartTabVal == 1) )
                    {                
                        blfFilter.SelectedItem = this.CurrentBlfFilter.LocalSite;
                    }
                    XmlLoadPreferredUsers();
                    m_UserArray.Sort( m_BlfPanel.CurrentComparer, UserArray.eArray.Cards );
                    Refresh( this );
                    // m_bBlfVisible is set only after the form is visible. From then on,
                    // DisplayBlf toggles visibility.
                    this.SetVisible( this, true);
                    m_bBlfVisible = true;
                    // perform a delayed startup update to fix some resfreh issues
                    StartUptimer.Start();
                    // end startup update
                    this.RunApplication( m_AppContext );
                }
                catch (Exception e)
                {
                        m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " ShowThreadProc() " + e.Message + " " + e.StackTrace );
                }            
            }
		}

        /// <summary>
        /// Application.Run must run on the thread that owns the main form. If the form's handle
        /// belongs to another thread, the call is sent there, otherwise the loop starts here and
        /// blocks until the context ends.
        /// </summary>
        void RunApplication( System.Windows.Forms.ApplicationContext m_AppContext )
        {
            if ( m_AppContext != null )
            {
                if ( m_AppContext.MainForm != null )
                {
                    if (m_AppContext.MainForm.InvokeRequired )
                    {
                        Form frm = m_AppContext.MainForm;
                        DelegateRunApplication dlg = new DelegateRunApplication(RunApplication);
                        frm.Invoke(dlg, new object[] { m_AppContext } );
                    }
                    else
                    {
                        System.Windows.Forms.Application.Run(m_AppContext);
                    }
                }
            }
        }

        /// <summary>
        /// One-shot: 500 ms after the first display it reapplies the filter and titles, then stops
        /// itself.
        /// </summary>
        private void StartUptimer_Tick(object sender, EventArgs e)
        {
            m_BlfPanel.ApplyFilter();
            m_BlfPanel.UpdateTitles();
            StartUptimer.Stop();
        }

        /// <summary>
        /// The show thread is STA, as Windows Forms requires for a thread that runs a message loop.
        /// </summary>
        private void ShowMyBlf()
        {
            try
            {
                m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " ShowMyBlf()");
                this.m_ShowThread = new Thread(new ThreadStart(this.ShowThreadProc));
                this.m_ShowThread.ApartmentState = ApartmentState.STA;
                this.m_ShowThread.Start();
            }
            catch (Exception e)
            {
                m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " ShowMyBlf() " + e.Message + " " + e.StackTrace );
            }
        }
        #endregion
        #region AOC-MLine Interface

        /// <summary>
        /// Combined with the executable's folder, so a bare file name resolves beside the program.
        /// A rooted path from the registry is kept as it is by Path.Combine.
        /// </summary>
        internal static string GetHelpFile()
        {
            cRegistry myCRegistry = new cRegistry();
            string strHelpFileKey = (@"Help");
            string strHelpFile = myCRegistry.GetValue(strBaseRegistryKey, strHelpFileKey, "AOCHelp.chm");
            string executionPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            return(System.IO.Path.Combine(executionPath, strHelpFile));
        }

        /// <summary>
        /// Does nothing until the connection has succeeded. The first request to show starts the
        /// show thread, and later requests only change visibility. A request to hide before the
        /// first show is only logged.
        /// </summary>
        public void DisplayBlf( bool bVisible )
        {
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " DisplayBlf() bVisible=" + bVisible + "  m_bConnectionRes=" + m_bConnectionRes );
            if ( m_bConnectionRes == true )
            {
                if ( bVisible == true )
                {
                    if ( m_bBlfVisible == false )
                    {
						this.ShowMyBlf();
                    }
                    else
                    {
                        m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + "   DisplayBlf() m_myForm.Visible=" + bVisible);
                        this.SetVisible( m_myForm, true );
                    }
                }
                else
                {
                    if ( m_bBlfVisible == false )
                    {
                        m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + "   DisplayBlf() do nothing");
                    }
                    else
                    {
                        m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + "   DisplayBlf() m_myForm.Visible=" + bVisible);
                        this.SetVisible( m_myForm, false );
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at once. The real outcome arrives later through Connected. Session and
        /// Profile must be set before this call.
        /// </summary>
        public bool Connect()
        {
            m_myForm = this;
            m_ConnectionThread = new Thread( new ThreadStart( ConnectionThreadProc ) );
			m_ConnectionThread.ApartmentState = ApartmentState.STA;
			m_ConnectionThread.Start();
			return( true );
        }             
        
        /// <summary>
        /// The status handlers of the current sites and the site-list handlers are removed first.
        /// Any error there, such as a missing session, is logged, and the supervision manager is
        /// still disconnected when a session exists.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                foreach (Supervision.Site s in m_Supervision.PbxList)
                {
                    s.ConnectionStatusChangeEventHandler -= new Supervision.Site.ConnectionStatusChangeEventHandlerEventHandler(Site_ConnectionStatusChangeEventHandler);
                }
                m_Supervision.PbxList.Added -= new Supervision.SiteCollection.AddedEventHandler(PbxList_Added);
                m_Supervision.PbxList.Deleted -= new Supervision.SiteCollection.DeletedEventHandler(PbxList_Deleted);
                m_Supervision.PbxList.Modified -= new Supervision.SiteCollection.ModifiedEventHandler(PbxList_Modified);
            }
            catch (Exception e)
            {
                if (m_GLog != null)
                {
                    m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + e.Message);
                }
            }
            
            if ( (this.Session != null) && (this.Session.Supervision != null) )
            {
                this.Session.Supervision.Disconnect();
            }
        }

        /// <summary>
        /// Before the window has loaded the position is only kept, and BlfForm_Load applies it.
        /// Afterwards it is applied at once, on the thread that owns the window.
        /// </summary>
        public void SetPosition( int PosX, int PosY )
        {
            // Once loaded, the location is set on the thread that owns the window.
            if ( bIsLoaded )
            {
                SetLocation( this, new Point( PosX, PosY ) );
            }
            else
            {
                ptPosition = new Point( PosX, PosY );
                bSetPositionRequiered = true;
            }
        }

        /// <summary>
        /// Same rule as SetPosition. While attached, the size limits keep the width as it is.
        /// </summary>
        public void SetSize( int iWidth, int iHeight )
        {
            // Once loaded, the size is set on the thread that owns the window.
            if ( bIsLoaded )
            {
                SetControlSize( this, new Size( iWidth, iHeight ) );
            }
            else
            {
                ptSize = new Size( iWidth, iHeight );
                bSetSizeRequiered = true;
            }
        }

        /// <summary>
        /// Same lookup as FindUserFromNameEdn, with the name and the number.
        /// </summary>
        public UserControl getEmployee( string szName, string szNumber )
        {
            UserControl chosenUser = FindUserFromNameEdn( szName, szNumber );
            return( chosenUser );
        }
        /// <summary>
        /// Select a group to display it in the UI
        /// </summary>
        /// <param name="szGroup">group's name</param>
        /// <returns>Number of item in this group</returns>
        public int SelectGroup( string szGroup )
        {
            // The previous group is replaced. Matching is an exact, case-sensitive comparison on
            // the card's Group.
            m_CurrentGroup.Clear();
            int i = 0;
            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
            while ( myEnumerator.MoveNext() )
            {
                if (((UserControl) myEnumerator.Current).Group == szGroup)
                {
                    m_CurrentGroup.Add( (UserControl) myEnumerator.Current);
                    i++;
                }
            }
            return( i );
        }

        /// <summary>
        /// An index of Count or more gives null. A negative index throws from the ArrayList
        /// indexer.
        /// </summary>
        public UserControl getCurrentGroupItem( int num )
        {
            if ( num < m_CurrentGroup.Count )
            {
                return( (UserControl)m_CurrentGroup[num] );    
            }
            return( null );
        }
        /// <summary>
        /// Kept while a search has expanded a single match, so ReinitSearch can restore its
        /// FullView. FormTitle holds the title from before the search suffix was added.
        /// </summary>
        private UserControl m_LastSelectedUser = null;
        private bool        m_LastSelectedUserFullView = false;
        private string      FormTitle = string.Empty;
        /// <summary>
        /// Last search text. SearchUser ignores a call with the same text.
        /// </summary>
        string m_szUsername = string.Empty;
        /// <summary>
        /// Undoes what a search changed: restores the expanded card's FullView unless it is
        /// preferred, removes its highlight and restores the title.
        /// </summary>
        private void ReinitSearch()
        {
            if ( m_LastSelectedUser != null )
            {
                if ( m_LastSelectedUser.Preferred == false )
                {
                    m_LastSelectedUser.FullView = this.m_LastSelectedUserFullView;
                }
                m_LastSelectedUser.Highlight = false;
                m_LastSelectedUser.Refresh();
            }
            if ( this.FormTitle != string.Empty )
            {
                this.Text = this.FormTitle;
                this.FormTitle = string.Empty;
            }
        }

        [ComVisible(false)]
        private delegate bool SearchUserDelegate(string szUsername);

        /// <summary>
        /// Always returns false. Cards whose "LastName FirstName" starts with the text, ignoring
        /// case, are shown; preferred cards stay visible and the rest are hidden. An empty or null
        /// text shows every card.
        /// </summary>
        public bool SearchUser(string szUsername)
        {
            // A host call, made on the host's thread: like PbxList_Added, it runs on the UI thread.
            if ( this.InvokeRequired)
            {
                return (bool)this.Invoke( new SearchUserDelegate(SearchUser), new Object[] { szUsername });
            }
            bool bValueRet = false;
            if ( szUsername != m_szUsername )
            {
                m_szUsername = szUsername;
                this.SuspendLayout();

                this.ReinitSearch();
                if ( szUsername == null )
                {
                    szUsername = string.Empty;
                }
                else if ( szUsername != string.Empty )
                {
                    // remove "," if exists
                    szUsername = szUsername.Replace(',', ' ');
                    FormTitle = this.Text;
                    this.Text = this.Text + " - Searching " + szUsername;
                }
                m_CurrentGroup.Clear();
                int i = 0;
                IEnumerator myEnumerator = m_UserArray.GetEnumerator();
                UserControl MatchedUser = null;
                string szFullName = string.Empty;
                while (myEnumerator.MoveNext())
                {
                    szFullName = ((UserControl)myEnumerator.Current).LastName + " " + ((UserControl)myEnumerator.Current).FirstName;

                    if (szFullName.ToLower().StartsWith(szUsername.ToLower()))
                    {
                        i++;
                        MatchedUser = (UserControl)myEnumerator.Current;
                        ((UserControl)myEnumerator.Current).FilterVisible = true;
                    }
                    else if (((UserControl)myEnumerator.Current).Preferred)
                    {
                        ((UserControl)myEnumerator.Current).FilterVisible = true;
                    }
                    else
                    {
                        ((UserControl)myEnumerator.Current).FilterVisible = false;
                    }
                }

                // With exactly one match that has a group, the view switches to the Groups tab and
                // that group, and the card is expanded and highlighted. With none or several
                // matches, the filter goes back to its default item.
                if (i == 1)
                {
                    if (MatchedUser != null)
                    {
                        if (MatchedUser.Group != string.Empty)
                        {
                            if (this.CurrentBlfFilter != m_GroupsFilter)
                            {
                                this.tabControl.SelectedTab = this.tabPageGroups;
                            }
                            this.CurrentBlfFilter.SelectDefaultItem();
                            this.CurrentBlfFilter.SelectedItem = MatchedUser.Group;
                            this.SelectGroup(MatchedUser.Group);
                        }
                        m_LastSelectedUser = MatchedUser;
                        m_LastSelectedUserFullView = MatchedUser.FullView;
                        MatchedUser.FullView = true;
                        MatchedUser.Highlight = true;
                        MatchedUser.Refresh();
                    }
                }
                else
                {
                    if (this.CurrentBlfFilter.IsDefaultItem() == false)
                    {
                        CurrentBlfFilter.SelectDefaultItem();
                    }
                }
                m_BlfPanel.UserChangedList();
                this.ResumeLayout();            
            }
            return (bValueRet);
        }

        /// <summary>
        /// First card in the group marked as assistant, or null when the group has none.
        /// </summary>
        public UserControl getGroupAssistant(string szGroup)
        {
            UserControl uc = null;
            IEnumerator myEnumerator = m_UserArray.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                if ( ( ((UserControl)myEnumerator.Current).Group == szGroup ) && ( ((UserControl)myEnumerator.Current).IsAssistant == true) )
                {
                    uc = (UserControl)myEnumerator.Current;
                    break;                   
                }
            }
            return(uc);
        }

        [ComVisible(false)]
        public StringCollection GroupList()
        {
            return( m_GroupsFilter.GetList() );
        }

        [ComVisible(false)]
        public void ChangeTeam( UserControl User, string szTeam )
        {
            if ( this.CurrentBlfFilter == m_GroupsFilter )
            {
                m_GroupsFilter.ChangeTeam( User, szTeam, true );
            }
            else
            {
                m_GroupsFilter.ChangeTeam( User, szTeam, false );
            }
        }

        #endregion

		/// <summary>
		/// Operators only. A site that is not CONNECTED_READY is marked out of service in the Sites
		/// list under its name, or its IP address when it has none, and the mark is removed once
		/// the site is ready again.
		/// </summary>
		private void Site_ConnectionStatusChangeEventHandler( object sender, AocDial.Supervision.ConnectionStatusEventArgs CnxStatus )
		{
            // Like PbxList_Added: the Sites list is marked and redrawn on the UI thread.
            if ( this.InvokeRequired)
            {
                this.Invoke( new Supervision.Site.ConnectionStatusChangeEventHandlerEventHandler(Site_ConnectionStatusChangeEventHandler), new Object[] { sender, CnxStatus });
                return;
            }
            if ( m_Profile == (int)eProfile.Operator )
            {
                Supervision.Site site = sender as Supervision.Site;
                if ( site != null )
                {
                    string szName = site.Name;
                    if ( szName == string.Empty )
                    {
                        szName = site.IPAddress;
                    }
                    if ( site.ConnectionStatus != AocDial.Supervision.ConnectionStatus.CONNECTED_READY )
                    {
                        m_SitesFilter.AddSiteOutOfService( szName );
                    }
                    else
                    {
                        m_SitesFilter.RemoveSiteOutOfService( szName );
                    }
                }
            }
		}

        /// <summary>
        /// Runs on the control's thread through a blocking Invoke. Showing rebuilds the card list
        /// before the control becomes visible.
        /// </summary>
        private void SetVisible(Control ctrl, bool bVisible)
        {
            if (ctrl.InvokeRequired)
            {
                DelegateControlVisible dlg = new DelegateControlVisible(this._SetVisible); 
                ctrl.Invoke(dlg, new Object[] { ctrl, bVisible });
            }
            else
            {
                _SetVisible( ctrl, bVisible );
            }
        }
        private void _SetVisible(Control ctrl, bool bVisible)
        {
            if ( bVisible == true )
            {
                m_BlfPanel.UserChangedList();
            }
            ctrl.Visible = bVisible;
        }

        /// <summary>
        /// Same marshalling as SetVisible, used by SetPosition once the form has loaded.
        /// </summary>
        private void SetLocation(Control ctrl, Point pt)
        {
            if (ctrl.InvokeRequired)
            {
                DelegateControlLocation dlg = new DelegateControlLocation(this._SetLocation); 
                ctrl.Invoke(dlg, new Object[] { ctrl, pt });
            }
            else
            {
                _SetLocation( ctrl, pt );
            }
        }
        private void _SetLocation(Control ctrl, Point pt)
        {
            ctrl.Location = pt;
        }

        /// <summary>
        /// Same marshalling as SetVisible, used by SetSize once the form has loaded.
        /// </summary>
        private void SetControlSize(Control ctrl, Size size)
        {
            if (ctrl.InvokeRequired)
            {
                DelegateControlSize dlg = new DelegateControlSize(this._SetControlSize);
                ctrl.Invoke(dlg, new Object[] { ctrl, size });
            }
            else
            {
                _SetControlSize( ctrl, size );
            }
        }
        private void _SetControlSize(Control ctrl, Size size)
        {
            ctrl.Size = size;
        }

        /// <summary>
        /// Repaints the control at once, on the thread that owns its handle.
        /// </summary>
        private void Refresh(Control ctrl)
        {
            if (ctrl.InvokeRequired)
            {
                DelegateRefresh dlg = new DelegateRefresh(ctrl.Refresh);
                ctrl.Invoke(dlg);
            }
            else
            {
                ctrl.Refresh();
            }
        }

        /// <summary>
        /// bIsLoaded is set first, so the self-assignment of Attached applies the attached or
        /// detached window style for real. Parked geometry is applied afterwards, but an empty
        /// value is skipped, so a requested size of 0 by 0 or a position of 0,0 is dropped.
        /// </summary>
        private void BlfForm_Load(object sender, System.EventArgs e)
        {
            m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.MAIN, this.ToString() + " Loaded");
            bIsLoaded = true;
            this.Attached = this.Attached;
            // The size goes first. Under Mono, a move sends the window's size of the moment along
            // with it. When both UI threads read the events, that stale size could be taken last.
            if (bSetSizeRequiered && !ptSize.IsEmpty)
            {
                this.SetSize(ptSize.Width, ptSize.Height);
                bSetSizeRequiered = false;
            }
            if (bSetPositionRequiered && !ptPosition.IsEmpty)
            {
                this.SetPosition(ptPosition.X, ptPosition.Y);
                bSetPositionRequiered = false;
            }
        }

        /// <summary>
        /// Forwards activation to FormActivated subscribers and logs any exception they throw.
        /// </summary>
        private void BlfForm_Activated(object sender, System.EventArgs e)
        {
            try
            {
                if ( m_FormActivatedHandler != null )
                {
                    m_FormActivatedHandler();
                }
            }
            catch (System.Exception ex)
            {
                m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.TXT, this.ToString() + " " + ex.Message);
            }
        }

		private void m_CurrentFilter_FilterChanged( object sender, System.EventArgs e )
		{
            // Filling the sorted lists before the window loads may raise this too (Mono reselects
            // on every add); the start filter read from the registry must survive it.
            if ( !bIsLoaded )
            {
                return;
            }
            // Records the selected item of the current tab's filter, whichever filter raised the
            // event. It is saved as BLFStartFilter in Dispose.
            if ( this.CurrentBlfFilter != null )
            {
                m_CurrentFilterVal = this.CurrentBlfFilter.SelectedItem;
            }
            else
            {
                m_CurrentFilterVal = string.Empty;
            }
		}

        /// <summary>
        /// Explicit implementation for the host, reading and writing the real window state.
        /// </summary>
        System.Windows.Forms.FormWindowState IBlfForm.WindowState
        {
            get {
                return( base.WindowState );
            }
            set {
                base.WindowState = value;
            }
        }

		/// <summary>
		/// Records the tab control's width after a drag, so RegistrySaveSettings stores it.
		/// </summary>
		private void splitter1_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			m_FilterWidth = tabControl.Width;
		}

        /// <summary>
        /// Goes through BlfForm_Closing, so BlfClosing handlers can still veto the close.
        /// </summary>
        void IBlfForm.Close()
        {
            base.Close();
        }

        void IBlfForm.BringToFront()
        {
            base.BringToFront();
        }
	}
}
