/*
 * Shows one supervised phone user as a card: a 20-pixel header with status lamp, name,
 * call-direction arrow and a more/less/sync button, above a panel with the state text and icons
 * for voice mail, mail, extra phone numbers and properties. A UserData object holds the user's
 * telephony state; SetChangeEvent subscribes to its ChangeEvent, and every change runs Synchronize
 * on the UI thread to copy state, forward destination, call direction, origin and capabilities
 * into images, tooltips, state text and menu enabling, then raises StateTextChanged and
 * StateChanged. Clicks, the context menu and drags become calls, consultation-call events, blind
 * transfers to voice mail, pickups, mailto launches, property dialogs, or preferred-card and team
 * moves on the parent BlfForm. UserData, Edn, SiteGuid and LocalExt are expected to be set before
 * the Load event, which runs Init and then SetChangeEvent. The class also writes and removes its
 * own COM registration keys.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Net;
using Microsoft.Win32;

using AocDial;
using AocDial.Supervision;
using static vellaTra.cLocalizeBlf;

namespace vellaTra
{
    /// <summary>The UserControl
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfacesAttribute(typeof(vellaTra.IUserControlEvents))]
    public partial class UserControl : System.Windows.Forms.UserControl, vellaTra.IUserControl, IDisposable
    {
        /// <summary>The direction of the call</summary>
        [ComVisible(false)]
        public enum eCallDirection
        {
            /// <summary>
            /// Shows pictureIncoming and hides pictureOutgoing in SetCallDirection.
            /// </summary>
            Incoming,
            /// <summary>
            /// Shows pictureOutgoing and hides pictureIncoming.
            /// </summary>
            Outgoing,
            /// <summary>
            /// Hides both arrows; SetCallDirection also treats any other value this way.
            /// </summary>
            None
        }

        /// <summary>The title of the control</summary>
        [ComVisible(false)]
        public enum eTitleDisplayMode
        {
            /// <summary>
            /// UpdateTitleDisplay then builds "LastName FirstName" through SetTitleName, shortened
            /// to fit the label.
            /// </summary>
            Name,
            /// <summary>
            /// UpdateTitleDisplay then builds "Edn - LastName" through SetTitlePhone, cut and ended
            /// with a dot to fit the label.
            /// </summary>
            Phone
        }

        /// <summary>The Size of the controls</summary>
        [ComVisible(false)]
        public enum eCardSize
        {
            /// <summary>
            /// In full view the card is 68 pixels high and the five contact icons sit in one row at
            /// top 29.
            /// </summary>
            Compact,
            /// <summary>
            /// In full view the card is 135 pixels high and the five contact icons are stacked in a
            /// column at left 4.
            /// </summary>
            Full
        }


        #region Constants

        /// <summary>Default width of a user control</summary>
        internal const int s_DefaultWidth = 148;

        /// <summary>Default height of a user control</summary>
        internal const int s_heightSmallSize = 20;

        /// <summary>Default height of the buttons</summary>
        internal const int s_panelPreferredSize = 32;
        #endregion

        #region Member attributes

        /// <summary>
        /// Private delegate behind ChangedView; SwapView_Click raises it with
        /// ChangedViewEventArgs(false) and SetPreferredView_Click_1 with true. The explicit
        /// add/remove pairs let the class invoke and clear its handler lists directly.
        /// </summary>
        private ChangedViewEventHandler mChangedView;
        /// <summary>Event thrown when the view has been toggled</summary>
        public event ChangedViewEventHandler ChangedView
        {
            add { mChangedView += value; }
            remove { mChangedView -= value; }
        }

        /// <summary>
        /// Consulted by the IsAssistant setter only when the flag goes from false to true; a
        /// handler can veto the change through ChangeAllowed.
        /// </summary>
        private AssistantChangingEventHandler mAssistantChanging;
        /// <summary>Event thrown before the assistant flag is set</summary>
        public event AssistantChangingEventHandler AssistantChanging
        {
            add { mAssistantChanging += value; }
            remove { mAssistantChanging -= value; }
        }

        /// <summary>
        /// Raised by menuTransferVMB_Click after a blind transfer, with the local extension address
        /// and the voice-mail destination.
        /// </summary>
        private TransferEventHandler mTransferEvent;
        /// <summary>Event thrown for a transfer</summary>
        public event TransferEventHandler TransferEvent
        {
            add { mTransferEvent += value; }
            remove { mTransferEvent -= value; }
        }

        /// <summary>
        /// Raised by DeflectTransfer with the number to reach and the user's names; the card itself
        /// places no call on this path, so with no subscriber a click on the name or a phone icon
        /// does nothing.
        /// </summary>
        private ConsultationCallEventHandler mConsultationCall;
        /// <summary>Event thrown for a consultation call</summary>
        public event ConsultationCallEventHandler ConsultationCall
        {
            add { mConsultationCall += value; }
            remove { mConsultationCall -= value; }
        }

        /// <summary>
        /// Raised at the end of SetDestinationState with the text just written to m_szState;
        /// Unsubscribe can drop every handler at once.
        /// </summary>
        private StateTextChangedEventHandler stateTextChangedEvent;
        /// <summary>Event thrown when the state text has changed</summary>
        public event StateTextChangedEventHandler StateTextChangedEvent
        {
            add
            {
                // Logging uses Edn, which returns an empty string while no UserData is set, so
                // subscribing before the data is assigned still logs.
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " StateTextChangedEvent Add handler for " + Edn.ToString());
                stateTextChangedEvent += value;
            }
            remove
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " StateTextChangedEvent Remove handler for " + Edn.ToString());
                stateTextChangedEvent -= value;
            }
        }

        /// <summary>
        /// Raised at the end of SetDestinationState with the integer destination state.
        /// </summary>
        private StateChangedEventHandler mStateChangedEvent;
        /// <summary>Event thrown when the state has changed</summary>
        public event StateChangedEventHandler StateChangedEvent
        {
            add { mStateChangedEvent += value; }
            remove { mStateChangedEvent -= value; }
        }

        /// <summary>
        /// Written directly, without the layout in the setter, by SetPreferredLayout and
        /// SetPreferredView_Click_1; that lets a later FullView = true pass the change check and
        /// rerun the full layout.
        /// </summary>
        private bool m_bFullView = false;
        /// <summary>The full desciption of the user</summary>
        public bool FullView
        {
            get { return m_bFullView; }
            set
            {
                // A set to the current value is ignored, so repeated toggles do not redo layout or
                // profile reads.
                if (value != m_bFullView)
                { // change state only if different
                    try
                    {
                        m_bFullView = value;
                        if (m_bFullView)
                        {
                            // Fetches mail and extra numbers before the icons become visible;
                            // GetPartialUserProfile contacts the server only until one read has
                            // succeeded.
                            GetPartialUserProfile();
                            this.SuspendLayout();

                            //sync button state
                            if (m_bSynchro)
                            {
                                // A synchronized normal card shows the "less" image; a
                                // synchronized preferred card hides the button, and an
                                // unsynchronized card of either kind shows the sync image.
                                if (!Preferred)
                                {
                                    MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgLess];
                                }
                                else
                                {
                                    MoreLessPic.Image = null;
                                    MoreLessPic.Visible = false;
                                }
                            }
                            else
                            {
                                MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgSync];
                                MoreLessPic.Visible = true;
                            }
                            // The panel is set to 108 pixels; the control's own height then
                            // decides how much of it shows below the 20-pixel header.
                            panel1.Height = s_panelFullSize;
                            if (CardSize == eCardSize.Full)
                            {
                                // Height is 20 + 115 = 135; the icons form a column at left 4 with
                                // tops 37, 55, 73, 91 and 119.
                                Height = s_heightFullSize;
                                pictureBoxMail.Left = 4;
                                pictureBoxMail.Top = 37;
                                pictureBoxOffice2.Left = 4;
                                pictureBoxOffice2.Top = 55;
                                pictureBoxHome.Left = 4;
                                pictureBoxHome.Top = 73;
                                pictureBoxMobile.Left = 4;
                                pictureBoxMobile.Top = 91;
                                pictureBoxOther.Left = 4;
                                pictureBoxOther.Top = 119;
                            }
                            else
                            {
                                // Height is 68; the icons sit at top 29, lefts 25 to 109 in steps
                                // of 21, between pictureBox3 at left 4 and pictureBox4 at left
                                // 130, matching the designer positions.
                                Height = s_heightPreferredSize;
                                pictureBoxMail.Left = 25;
                                pictureBoxMail.Top = 29;
                                pictureBoxOffice2.Left = 46;
                                pictureBoxOffice2.Top = 29;
                                pictureBoxHome.Left = 67;
                                pictureBoxHome.Top = 29;
                                pictureBoxMobile.Left = 88;
                                pictureBoxMobile.Top = 29;
                                pictureBoxOther.Left = 109;
                                pictureBoxOther.Top = 29;
                            }
                            this.ResumeLayout();
                        }
                        else
                        {
                            this.SuspendLayout();
                            if (m_bSynchro)
                            {
                                if (!Preferred)
                                {
                                    MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgMore];
                                }
                                else
                                {
                                    MoreLessPic.Image = null;
                                    MoreLessPic.Visible = false;
                                }
                            }
                            else
                            {
                                MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgSync];
                                MoreLessPic.Visible = true;
                            }
                            // At 20 pixels only the header panel2, also 20 high, is visible;
                            // panel1 starts at y 20 and is clipped away.
                            this.Height = s_heightSmallSize;
                            this.ResumeLayout();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Layout failures are logged and swallowed; m_bFullView already holds the
                        // new value, so the flag and the drawn layout can then disagree.
                        BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error in form layout: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The setter only stores the mode; the title changes on the next UpdateTitleDisplay call.
        /// </summary>
        private eTitleDisplayMode m_TitleDisplayMode = eTitleDisplayMode.Name;
        /// <summary>The display mode of the control</summary>
        public eTitleDisplayMode TitleDisplayMode
        {
            get { return m_TitleDisplayMode; }
            set { m_TitleDisplayMode = value; }
        }

        /// <summary>
        /// Read only when FullView turns true, so changing it on a card already in full view shows
        /// after the next collapse and expand.
        /// </summary>
        private eCardSize m_CardSize = eCardSize.Compact;
        /// <summary>The size of the card</summary>
        public eCardSize CardSize
        {
            get { return m_CardSize; }
            set { m_CardSize = value; }
        }

        private bool m_bPreferred = false;
        /// <summary>If the user control is in the "preferred card" group</summary>
        public bool Preferred
        {
            get { return m_bPreferred; }
            set
            {
                // Acts only on a real change; the filter flag is forced back to visible and
                // SetPreferredLayout reshapes the card, though that method does nothing when the
                // card leaves the preferred group.
                if (m_bPreferred != value)
                {
                    m_bPreferred = value;
                    FilterVisible = true;
                    SetPreferredLayout();
                }
            }
        }

        /// <summary>
        /// Only stored here; setting Preferred resets it to true.
        /// </summary>
        private bool m_FilterVisible = true;
        /// <summary>The visibility of the control in the full menu</summary>
        public bool FilterVisible
        {
            get { return m_FilterVisible; }
            set { m_FilterVisible = value; }
        }

        /// <summary>
        /// Selects between the more/less image and the sync image in FullView, Synchronized and
        /// SetPreferredLayout.
        /// </summary>
        private bool m_bSynchro = true;
        /// <summary>The synchronized value of the card</summary>
        public bool Synchronized
        {
            get { return m_bSynchro; }
            set
            {
                // The image is reapplied on every set, even when the value is unchanged.
                m_bSynchro = value;
                if (m_bSynchro == true)
                {
                    // As FullView: the more or less image of the view, none on a preferred card.
                    MoreLessPic.Image = Preferred ? null : BlfForm.s_imglistButtons.Images[m_bFullView ? s_imgLess : s_imgMore];
                    MoreLessPic.Visible = !Preferred;
                }
                else
                {
                    MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgSync];
                    MoreLessPic.Visible = true;
                }
            }
        }

        /// <summary>The user's department</summary>
        public string Department
        {
            get { return m_Service; }
            set { m_Service = value; }
        }
        /// <summary>
        /// Public field backing Department; nothing else in the class reads it.
        /// </summary>
        public string m_Service = string.Empty;

        // Ajout pour PCX/site manip
        private string m_PCX = string.Empty;

        /// <summary>The name of the URL/IP address of the PBX</summary>
        public string PcxSite
        {
            get
            {
                // Each read refreshes the cached text from the device's site: its name when not
                // empty, else its IP address; without UserData or a Device the last cached value,
                // initially empty, is returned.
                if ((m_userData != null) && (m_userData.Device != null))
                {
                    // Recup de l'IP ou nom d'PCX
                    if ( m_userData.Device.Site.Name.Length == 0 )
                        m_PCX = m_userData.Device.Site.IPAddress;
                    else
                        m_PCX = m_userData.Device.Site.Name;
                }

                return m_PCX;
            }
            set
            {
                try
                {
                    // A value that parses as an IP address clears the site name so the getter
                    // falls back to Site.IPAddress, which this setter does not write; a null or
                    // non-address value is stored as the site name. UserData and its Device must
                    // exist, as the catches cover only parse failures.
                    IPAddress myip = IPAddress.Parse(value);
                    m_userData.Device.Site.Name = string.Empty;
                }
                catch (ArgumentNullException e)
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " PBX name : " + value + " " + e.Message);
                    m_userData.Device.Site.Name = value;
                }
                catch (FormatException e)
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " PBX name : " + value + " " + e.Message);
                    m_userData.Device.Site.Name = value;
                }
            }
        }

        private bool m_bIsAssistant = false;
        /// <summary>If the user is the assistant</summary>
        public bool IsAssistant
        {
            get { return m_bIsAssistant; }
            set
            {
                // The veto is asked only when turning the flag on from off and someone has
                // subscribed; turning it off is never vetoed. The handler receives the card's
                // Group.
                if ( (mAssistantChanging != null) && ( !m_bIsAssistant ) && ( value == true ) )
                {
                    // Something has a hold on setting the Assistant
                    AssistantChangingEventArgs e = new AssistantChangingEventArgs();
                    e.Group = this.Group;
                    mAssistantChanging(this, e);

                    // Change refused, give up
                    if (e.ChangeAllowed == false)
                        return;
                }

                // The field, font and menu text are rewritten even when the value does not change.
                m_bIsAssistant = value;
                // The label's own font, once it has one, is replaced and disposed; the inherited
                // font of its parent stays.
                System.Drawing.Font oldFont = m_Name.Font;
                if (m_bIsAssistant == true)
                {
                    m_Name.Font = new Font(m_Name.Font, FontStyle.Italic);
                    this.menuIsAssistant.Text = Localizer.GetString("2652=Set Assistant");
                }
                else
                {
                    m_Name.Font = new Font(m_Name.Font, FontStyle.Regular);
                    this.menuIsAssistant.Text = Localizer.GetString("2651=Set Assistant");
                }
                if (oldFont != m_Name.Parent.Font)
                    oldFont.Dispose();
            }
        }

        /// <summary>The local extension associated to this user control</summary>
        public AocDial.Supervision.Device Device
        {
            // Throws if UserData has not been set; there is no null check here.
            get { return m_userData.Device; }
        }

        /// <summary>The local extension associated to this user control</summary>
        public AocDial.ExtensionItem LocalExt
        {
            get { return m_LocalExt; }
            set { m_LocalExt = value; }
        }

        /// <summary>
        /// Local extension used to place calls, count current calls, pick up and transfer;
        /// m_Name_Click checks it for null, while the context menu and its handlers use it
        /// directly, so it must be set before the menu opens.
        /// </summary>
        private AocDial.ExtensionItem m_LocalExt;

        /// <summary>The PBX guid</summary>
        public string SiteGuid
        {
            get { return m_szSiteGuid; }
            set { m_szSiteGuid = value; }
        }
        /// <summary>
        /// Together with Edn this identifies the user: it drives Equals and GetHashCode and is
        /// passed to the profile lookups.
        /// </summary>
        private string m_szSiteGuid;

        /// <summary>The String associated with the edn phone</summary>
        public string EdnLabel
        {
            // Only stored; ShowProperties hands it to the dialog.
            get { return strLabelEdn; }
            set { strLabelEdn = value; }
        }

        /// <summary>The String associated with the second office phone</summary>
        public string Office2Label
        {
            get { return strLabelOffice2; }
            set
            {
                strLabelOffice2 = value;
                // The tooltip of pictureBoxOffice2 is shared with OfficePhone, which writes the
                // bare number there; whichever setter runs last decides the tooltip.
                SetToolTip(this.pictureBoxOffice2, strLabelOffice2);
            }
        }

        /// <summary>The String associated with the home phone</summary>
        public string HomeLabel
        {
            get { return strLabelHome; }
            set
            {
                strLabelHome = value;
                // Shares the pictureBoxHome tooltip with HomePhone; the last setter to run wins.
                SetToolTip(this.pictureBoxHome, strLabelHome);
            }
        }

        /// <summary>The String associated with the mobile phone</summary>
        public string MobileLabel
        {
            get { return strLabelMobile; }
            set
            {
                strLabelMobile = value;
                // Shares the pictureBoxMobile tooltip with MobilePhone; the last setter to run
                // wins.
                SetToolTip(this.pictureBoxMobile, strLabelMobile);
            }
        }

        /// <summary>The String associated with the other phone</summary>
        public string OtherLabel
        {
            get { return strLabelOther; }
            set
            {
                strLabelOther = value;
                // Shares the pictureBoxOther tooltip with OtherPhone; the last setter to run wins.
                SetToolTip(this.pictureBoxOther, strLabelOther);
            }
        }

        /// <summary>
        /// Labels of the extra numbers, shown as forward or nomadic destinations in SetPhoneState,
        /// SetDestinationState and AppendNomadDestination.
        /// </summary>
        private string strLabelOther;
        private string strLabelEdn;
        private string strLabelOffice2;
        private string strLabelHome;
        private string strLabelMobile;

        /// <summary>The user's firstname</summary>
        public string FirstName
        {
            get
            {
                // Returns an empty string while no UserData is set; the setter needs UserData to
                // exist.
                if (m_userData != null)
                    return m_userData.FirstName;
                else
                    return string.Empty;
            }
            set { m_userData.FirstName = value; }
        }

        /// <summary>The user's lastname</summary>
        public string LastName
        {
            get
            {
                if (m_userData != null)
                    return m_userData.LastName;
                else
                    return string.Empty;
            }
            set
            {
                // Without UserData the new value is silently dropped.
                if (m_userData != null)
                    m_userData.LastName = value;
            }
        }

        /// <summary>The user's EDN</summary>
        public string Edn
        {
            get
            {
                if (m_userData != null)
                    return m_userData.Edn;
                else
                    return string.Empty;
            }
            set
            {
                // Without UserData the new value is silently dropped.
                if (m_userData != null)
                    m_userData.Edn = value;
            }
        }

        /// <summary>
        /// Shared by all cards: the state text table is localized in place once per process.
        /// </summary>
        private static bool b_TextListLocalized = false;
        /// <summary>The user's office phone</summary>
        public string OfficePhone
        {
            get { return m_Office; }
            set
            {
                // The tooltip shows the raw number. Only the exact empty string greys and disables
                // the icon; any other value, null included, takes the enabled branch.
                SetToolTip(this.pictureBoxOffice2, value);
                m_Office = value;
                if (value == string.Empty)
                {
                    this.pictureBoxOffice2.Enabled = false;
                    this.pictureBoxOffice2.Image = BlfForm.s_imglistPhones.Images[s_phonelistOffice2Gray];
                }
                else
                {
                    this.pictureBoxOffice2.Enabled = true;
                    this.pictureBoxOffice2.Image = BlfForm.s_imglistPhones.Images[s_phonelistOffice2];
                }
            }
        }
        private string m_Office = string.Empty;

        /// <summary>The user's mail</summary>
        public string Mail
        {
            get { return m_Mail; }
            set
            {
                m_Mail = value;
                // The tooltip is the localized mail label alone when there is no address, or that
                // label followed by the address in parentheses.
                if (m_Mail == string.Empty)
                {
                    this.pictureBoxMail.Enabled = false;
                    this.pictureBoxMail.Image = BlfForm.s_imglistPhones.Images[s_phonelistMailGray];
                    SetToolTip(pictureBoxMail, Localizer.GetString("2456=Email"));
                }
                else
                {
                    this.pictureBoxMail.Enabled = true;
                    this.pictureBoxMail.Image = BlfForm.s_imglistPhones.Images[s_phonelistMail];
                    string email = Localizer.GetString("2456=Email") + " (" + m_Mail + ")";
                    SetToolTip(pictureBoxMail, email);
                }
            }
        }
        private string m_Mail = string.Empty;

        /// <summary>The user's home phone</summary>
        public string HomePhone
        {
            get { return m_Home; }
            set
            {
                // The empty string greys and disables the home icon; the icon images come from the
                // shared phone image list by the even/odd indexes below.
                SetToolTip(this.pictureBoxHome, value);
                m_Home = value;
                if (value == string.Empty)
                {
                    this.pictureBoxHome.Enabled = false;
                    this.pictureBoxHome.Image = BlfForm.s_imglistPhones.Images[s_phonelistHomeGray];
                }
                else
                {
                    this.pictureBoxHome.Enabled = true;
                    this.pictureBoxHome.Image = BlfForm.s_imglistPhones.Images[s_phonelistHome];
                }
            }
        }
        private string m_Home = string.Empty;

        /// <summary>The user's mobile phone</summary>
        public string MobilePhone
        {
            get { return m_Mobile; }
            set
            {
                // The empty string greys and disables the mobile icon; otherwise the coloured
                // image is shown and clicks are accepted.
                SetToolTip(this.pictureBoxMobile, value);
                m_Mobile = value;
                if (value == string.Empty)
                {
                    this.pictureBoxMobile.Enabled = false;
                    this.pictureBoxMobile.Image = BlfForm.s_imglistPhones.Images[s_phonelistMobileGray];
                }
                else
                {
                    this.pictureBoxMobile.Enabled = true;
                    this.pictureBoxMobile.Image = BlfForm.s_imglistPhones.Images[s_phonelistMobile];
                }
            }
        }
        private string m_Mobile = string.Empty;

        /// <summary>The user's other phone</summary>
        public string OtherPhone
        {
            get { return m_Other; }
            set
            {
                // The empty string greys and disables the other-phone icon; otherwise the coloured
                // image is shown and clicks are accepted.
                SetToolTip(this.pictureBoxOther, value);
                m_Other = value;
                if (value == string.Empty)
                {
                    this.pictureBoxOther.Enabled = false;
                    this.pictureBoxOther.Image = BlfForm.s_imglistPhones.Images[s_phonelistOtherGray];
                }
                else
                {
                    this.pictureBoxOther.Enabled = true;
                    this.pictureBoxOther.Image = BlfForm.s_imglistPhones.Images[s_phonelistOther];
                }
            }
        }
        private string m_Other = string.Empty;

        /// <summary>
        /// Team name of the card; empty means no team. It drives the remove-from-group item, the
        /// checked entry of the add-to-group submenu and the AssistantChanging arguments.
        /// </summary>
        private string m_szGroup = string.Empty;
        /// <summary>The user's group</summary>
        public string Group
        {
            get { return m_szGroup; }
            set { m_szGroup = value; }
        }

        // Text of current state : remplace la propriete deprecacted Description
        public string CurrentPhoneSetStateText
        {
            // Returns the state label text written by SetDestinationState, for example "Edn -
            // state text".
            get { return m_szState.Text; }
        }

        // Acces aux details sur l'utilisateur associe a ce control
        // ! posent certains problemes d'interface avec VB.NET !!
        public UserData UserData
        {
            // Only stores the reference; subscribe to its changes with SetChangeEvent (Load does
            // so) and call RemoveChangeEvent before replacing it.
            get { return m_userData; }
            set { m_userData = value; }
        }
        private UserData m_userData;
        #endregion

        #region Constructor / Destructor
        /// <summary>The user control</summary>
        public UserControl()
        {
            // The resource manager is static and created by the first card; InitializeComponent
            // reads images from it, so it must exist before that call.
            if (resources == null)
            {
                resources = new System.Resources.ResourceManager(typeof(UserControl));
            }
            InitializeComponent();

            // Localisation of controls
            cLocalizeBlf.Localizer.LocalizeControl(this);
            cLocalizeBlf.Localizer.LocalizeMenu(contextMenu1);
            // Runs once per process, after the controls and menu have been localized.
            LocalizeFormStrings();

            // Tooltips config
            this.toolTip1.ShowAlways = true;
            this.toolTip1.Active = true;
            SetToolTip(this.pictureBox3, Localizer.GetString("2603=Transfert to VMB"));
            SetToolTip(this.pictureBox4, Localizer.GetString("2250=Properties..."));
            SetToolTip(this.pictureBoxMail, Localizer.GetString("2456=Email"));

            // The designer size is 149 by 149; the card starts collapsed to its 20-pixel header.
            this.Height = s_heightSmallSize;
            SetDefaultColor();
            // Until UserData is assigned the name, number and state getters return empty strings.
            m_userData = null;
            m_szGroup = string.Empty;
            m_bIsAssistant = false;
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.Validation, this.ToString() + " Validation:  UserControl created: " + this.Name);
        }

        /// <summary>Releases resources</summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip, so disposing it releases the tooltip as
            // well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Forms Inits

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox m_Status;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_Name;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox MoreLessPic;
        private System.Windows.Forms.PictureBox pictureIncoming;
        private System.Windows.Forms.PictureBox pictureOutgoing;

        /// <summary>
        /// Full-size height is 20 for the header plus this 115, that is 135 pixels.
        /// </summary>
        private const int s_HeightDiff = 115;

        /// <summary>Default height of the user control</summary>
        internal const int s_heightFullSize = s_heightSmallSize + s_HeightDiff;

		/// <summary>Default height of a reduced user control</summary>
        internal const int s_heightPreferredSize = 68;

        /// <summary>Default height of the buttons</summary>
        internal const int s_panelFullSize = 108;

        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Label m_szState;
        private System.Windows.Forms.MenuItem menuCall;
        private System.Windows.Forms.MenuItem menuDeflect;
        private System.Windows.Forms.MenuItem menuPickup;
        private System.Windows.Forms.MenuItem menuMailTo;
        private System.Windows.Forms.MenuItem menuSettings;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuIsAssistant;
        private System.Windows.Forms.MenuItem menuTransferVMB;
        private System.Windows.Forms.MenuItem menuProperties;
        private System.Windows.Forms.MenuItem menuPreferredCards;
        private System.Windows.Forms.MenuItem menuAddToGroup;
        private System.Windows.Forms.MenuItem menuRemoveFromGroup;
        private System.Windows.Forms.PictureBox pictureBoxOffice2;
        private System.Windows.Forms.PictureBox pictureBoxHome;
        private System.Windows.Forms.PictureBox pictureBoxMobile;
        private System.Windows.Forms.PictureBox pictureBoxMail;
        private System.Windows.Forms.PictureBox pictureBoxOther;

        /// <summary>
        /// Header colour computed by SetDefaultColor from the system control colour; Init applies
        /// it to panel2.
        /// </summary>
        private System.Drawing.Color DefaultControlColor;
        /// <summary>
        /// One properties dialog per card, created on demand and recreated after it has been closed
        /// and disposed.
        /// </summary>
        private Properties m_PropDlg;
        /// <summary>
        /// Box around the last left press; Rectangle.Empty means no drag is armed.
        /// </summary>
        private System.Drawing.Rectangle m_dragBoxFromMouseDown;
        /// <summary>
        /// Working-area origin taken at drag start and subtracted from the mouse position in
        /// m_Status_QueryContinueDrag.
        /// </summary>
        private System.Drawing.Point m_screenOffset;

        /// <summary>
        /// Designer layout: panel2 at the top holds the lamp, name, the two direction arrows
        /// sharing point (20, 8) and the more/less button; panel1 below at y 20 holds the state
        /// label and six 16-pixel action icons. The name label carries the context menu and handles
        /// Click, MouseUp, MouseMove and MouseDown; the control itself handles Load, Paint,
        /// GiveFeedback and QueryContinueDrag.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxMobile = new System.Windows.Forms.PictureBox();
            this.pictureBoxHome = new System.Windows.Forms.PictureBox();
            this.pictureBoxOffice2 = new System.Windows.Forms.PictureBox();
            this.pictureBoxMail = new System.Windows.Forms.PictureBox();
            this.m_szState = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBoxOther = new System.Windows.Forms.PictureBox();
            this.m_Status = new System.Windows.Forms.PictureBox();
            this.m_Name = new System.Windows.Forms.Label();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuCall = new System.Windows.Forms.MenuItem();
            this.menuDeflect = new System.Windows.Forms.MenuItem();
            this.menuTransferVMB = new System.Windows.Forms.MenuItem();
            this.menuPickup = new System.Windows.Forms.MenuItem();
            this.menuMailTo = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuIsAssistant = new System.Windows.Forms.MenuItem();
            this.menuPreferredCards = new System.Windows.Forms.MenuItem();
            this.menuAddToGroup = new System.Windows.Forms.MenuItem();
            this.menuRemoveFromGroup = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuSettings = new System.Windows.Forms.MenuItem();
            this.menuProperties = new System.Windows.Forms.MenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureOutgoing = new System.Windows.Forms.PictureBox();
            this.pictureIncoming = new System.Windows.Forms.PictureBox();
            this.MoreLessPic = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(235, 236, 238);
            this.panel1.Controls.Add(this.pictureBoxMobile);
            this.panel1.Controls.Add(this.pictureBoxHome);
            this.panel1.Controls.Add(this.pictureBoxOffice2);
            this.panel1.Controls.Add(this.pictureBoxMail);
            this.panel1.Controls.Add(this.m_szState);
            this.panel1.Controls.Add(this.pictureBox4);
            this.panel1.Controls.Add(this.pictureBox3);
            this.panel1.Controls.Add(this.pictureBoxOther);
            this.panel1.DockPadding.All = 5;
            this.panel1.Location = new System.Drawing.Point(0, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(148, 128);
            this.panel1.TabIndex = 0;
            // 
            // pictureBoxMobile
            // 
            this.pictureBoxMobile.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxMobile.Location = new System.Drawing.Point(88, 29);
            this.pictureBoxMobile.Name = "pictureBoxMobile";
            this.pictureBoxMobile.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxMobile.TabIndex = 29;
            this.pictureBoxMobile.TabStop = false;
            this.pictureBoxMobile.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxMobile_MouseUp);
            // 
            // pictureBoxHome
            // 
            this.pictureBoxHome.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHome.Location = new System.Drawing.Point(67, 29);
            this.pictureBoxHome.Name = "pictureBoxHome";
            this.pictureBoxHome.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxHome.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxHome.TabIndex = 28;
            this.pictureBoxHome.TabStop = false;
            this.pictureBoxHome.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxHome_MouseUp);
            // 
            // pictureBoxOffice2
            // 
            this.pictureBoxOffice2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxOffice2.Location = new System.Drawing.Point(46, 29);
            this.pictureBoxOffice2.Name = "pictureBoxOffice2";
            this.pictureBoxOffice2.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxOffice2.TabIndex = 27;
            this.pictureBoxOffice2.TabStop = false;
            this.pictureBoxOffice2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxOffice2_MouseUp);
            // 
            // pictureBoxMail
            // 
            this.pictureBoxMail.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxMail.Location = new System.Drawing.Point(25, 29);
            this.pictureBoxMail.Name = "pictureBoxMail";
            this.pictureBoxMail.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxMail.TabIndex = 26;
            this.pictureBoxMail.TabStop = false;
            this.pictureBoxMail.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxMail_MouseUp);
            // 
            // m_szState
            // 
            this.m_szState.Location = new System.Drawing.Point(4, 8);
            this.m_szState.Name = "m_szState";
            this.m_szState.Size = new System.Drawing.Size(139, 14);
            this.m_szState.TabIndex = 24;
            this.m_szState.Text = "Available";
            // 
            // pictureBox4
            // 
            this.pictureBox4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
            this.pictureBox4.Location = new System.Drawing.Point(130, 29);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(16, 16);
            this.pictureBox4.TabIndex = 21;
            this.pictureBox4.TabStop = false;
            this.pictureBox4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox4_MouseUp);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(4, 29);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(16, 16);
            this.pictureBox3.TabIndex = 20;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox3_MouseUp);
            // 
            // pictureBoxOther
            // 
            this.pictureBoxOther.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxOther.Location = new System.Drawing.Point(109, 29);
            this.pictureBoxOther.Name = "pictureBoxOther";
            this.pictureBoxOther.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxOther.TabIndex = 29;
            this.pictureBoxOther.TabStop = false;
            this.pictureBoxOther.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBoxOther_MouseUp);
            // 
            // m_Status
            // 
            this.m_Status.BackColor = System.Drawing.Color.Transparent;
            this.m_Status.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_Status.Location = new System.Drawing.Point(2, 2);
            this.m_Status.Name = "m_Status";
            this.m_Status.Size = new System.Drawing.Size(16, 16);
            this.m_Status.TabIndex = 5;
            this.m_Status.TabStop = false;
            this.m_Status.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.m_Status_QueryContinueDrag);
            this.m_Status.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_Status_MouseUp);
            this.m_Status.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_Status_MouseMove);
            this.m_Status.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_Status_MouseDown);
            // 
            // m_Name
            // 
            this.m_Name.BackColor = System.Drawing.Color.Transparent;
            this.m_Name.ContextMenu = this.contextMenu1;
            this.m_Name.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_Name.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_Name.Location = new System.Drawing.Point(25, 4);
            this.m_Name.Name = "m_Name";
            this.m_Name.Size = new System.Drawing.Size(107, 16);
            this.m_Name.TabIndex = 4;
            this.m_Name.Text = "Nom";
            this.m_Name.Click += new System.EventHandler(this.m_Name_Click);
            this.m_Name.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_Name_Click);
            this.m_Name.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_Name_MouseMove);
            this.m_Name.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_Name_MouseDown);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.menuCall,
                                                                                         this.menuDeflect,
                                                                                         this.menuTransferVMB,
                                                                                         this.menuPickup,
                                                                                         this.menuMailTo,
                                                                                         this.menuItem1,
                                                                                         this.menuIsAssistant,
                                                                                         this.menuPreferredCards,
                                                                                         this.menuAddToGroup,
                                                                                         this.menuRemoveFromGroup,
                                                                                         this.menuItem2,
                                                                                         this.menuSettings,
                                                                                         this.menuProperties});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu_Popup);
            // 
            // menuCall
            // 
            this.menuCall.Index = 0;
            this.menuCall.Text = "2601=Call";
            this.menuCall.Click += new System.EventHandler(this.menuCall_Click);
            // 
            // menuDeflect
            // 
            this.menuDeflect.Index = 1;
            this.menuDeflect.Text = "2602=Deflect / Transfert";
            this.menuDeflect.Click += new System.EventHandler(this.menuDeflect_Click);
            // 
            // menuTransferVMB
            // 
            this.menuTransferVMB.Index = 2;
            this.menuTransferVMB.Text = "2603=Transfert to VMB";
            this.menuTransferVMB.Click += new System.EventHandler(this.menuTransferVMB_Click);
            // 
            // menuPickup
            // 
            this.menuPickup.Index = 3;
            this.menuPickup.Text = "2604=Pickup";
            this.menuPickup.Click += new System.EventHandler(this.menuPickup_Click);
            // 
            // menuMailTo
            // 
            this.menuMailTo.Index = 4;
            this.menuMailTo.Text = "2605=Mail to";
            this.menuMailTo.Click += new System.EventHandler(this.menuMailTo_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 5;
            this.menuItem1.Text = "-";
            // 
            // menuIsAssistant
            // 
            this.menuIsAssistant.Index = 6;
            this.menuIsAssistant.Text = "2651=Set Assistant";
            this.menuIsAssistant.Click += new System.EventHandler(this.menuIsAssistant_Click);
            // 
            // menuPreferredCards
            // 
            this.menuPreferredCards.Index = 7;
            this.menuPreferredCards.Text = "2654=Add to Preferred Cards";
            this.menuPreferredCards.Click += new System.EventHandler(this.SetPreferredView_Click_1);
            // 
            // menuAddToGroup
            // 
            this.menuAddToGroup.Index = 8;
            this.menuAddToGroup.Text = "2656=Add to group";
            // 
            // menuRemoveFromGroup
            // 
            this.menuRemoveFromGroup.Index = 9;
            this.menuRemoveFromGroup.Text = "2657=Remove from group";
            this.menuRemoveFromGroup.Click += new System.EventHandler(this.menuRemoveFromGroup_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 10;
            this.menuItem2.Text = "-";
            // 
            // menuSettings
            // 
            this.menuSettings.Index = 11;
            this.menuSettings.Text = "2653=Settings...";
            this.menuSettings.Click += new System.EventHandler(this.menuSettings_Click);
            // 
            // menuProperties
            // 
            this.menuProperties.Index = 12;
            this.menuProperties.Text = "2250=Properties...";
            this.menuProperties.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Info;
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.Controls.Add(this.pictureOutgoing);
            this.panel2.Controls.Add(this.m_Name);
            this.panel2.Controls.Add(this.pictureIncoming);
            this.panel2.Controls.Add(this.m_Status);
            this.panel2.Controls.Add(this.MoreLessPic);
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(148, 20);
            this.panel2.TabIndex = 8;
            this.panel2.SystemColorsChanged += new System.EventHandler(this.panel2_SystemColorsChanged);
            // 
            // pictureOutgoing
            // 
            this.pictureOutgoing.BackColor = System.Drawing.Color.Transparent;
            this.pictureOutgoing.Image = ((System.Drawing.Image)(resources.GetObject("pictureOutgoing.Image")));
            this.pictureOutgoing.Location = new System.Drawing.Point(20, 8);
            this.pictureOutgoing.Name = "pictureOutgoing";
            this.pictureOutgoing.Size = new System.Drawing.Size(3, 5);
            this.pictureOutgoing.TabIndex = 19;
            this.pictureOutgoing.TabStop = false;
            // 
            // pictureIncoming
            // 
            this.pictureIncoming.BackColor = System.Drawing.Color.Transparent;
            this.pictureIncoming.Image = ((System.Drawing.Image)(resources.GetObject("pictureIncoming.Image")));
            this.pictureIncoming.Location = new System.Drawing.Point(20, 8);
            this.pictureIncoming.Name = "pictureIncoming";
            this.pictureIncoming.Size = new System.Drawing.Size(3, 5);
            this.pictureIncoming.TabIndex = 18;
            this.pictureIncoming.TabStop = false;
            // 
            // MoreLessPic
            // 
            this.MoreLessPic.BackColor = System.Drawing.Color.Transparent;
            this.MoreLessPic.Cursor = System.Windows.Forms.Cursors.Default;
            this.MoreLessPic.Location = new System.Drawing.Point(134, 4);
            this.MoreLessPic.Name = "MoreLessPic";
            this.MoreLessPic.Size = new System.Drawing.Size(12, 12);
            this.MoreLessPic.TabIndex = 9;
            this.MoreLessPic.TabStop = false;
            this.MoreLessPic.Click += new System.EventHandler(this.SwapView_Click);
            // 
            // UserControl
            // 
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "UserControl";
            this.Size = new System.Drawing.Size(149, 149);
            this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.UserControl_GiveFeedback);
            this.Load += new System.EventHandler(this.UserControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UserControl_Paint);
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.m_Status_QueryContinueDrag);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region State display
        /// <summary>Text list of the differents phone state</summary>
        internal static string[] s_textlistState = new string[] {
                                                                    "2105=Ringing",
                                                                    "2106=In call",
                                                                    "2107=Forward to",
                                                                    "2108=Unvailable",
                                                                    "2109=Nomadic",
                                                                    "2110=Do not disturb",
                                                                    "2111=On busy, forward to",
                                                                    "2112=After delay, forward to",
                                                                    "2113=Text forward",
                                                                    "2114=Forward to Voice Mail",
                                                                    "2115=Ready"
                                                                };

        /// <summary>
        /// Entries 0 to 10 of s_textlistState line up with the s_phoneState constants of the same
        /// value; constants 11 to 14 have images only.
        /// </summary>
        private static void LocalizeFormStrings()
        {
            if (!b_TextListLocalized)
            {
                try
                {
                    // Each entry is replaced by its localized text, so this loop may run only once
                    // over the original keys.
                    for (int i = s_textlistState.GetLowerBound(0); i <= s_textlistState.GetUpperBound(0); i++)
                    {
                        s_textlistState.SetValue(Localizer.GetString((string)s_textlistState.GetValue(i)), i);
                    }
                    // Set only after the whole loop; if any lookup throws, the flag stays false
                    // and the next new card tries again.
                    b_TextListLocalized = true;
                }
                catch (System.Exception e)
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, "Error during localization of s_textlistState: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds "LastName FirstName". While too wide, two characters are cut from the first name
        /// and a dot appended; once the first name has two or fewer characters, the last name alone
        /// is shown and cut two characters per round. A 7-letter first name goes to 5, 3 and 1
        /// letters before the last name is cut.
        /// </summary>
        private string SetTitleName()
        {
            string st = string.Empty;
            try
            {
                st = LastName + " " + FirstName;
                string nfirstname = FirstName; //for name weighting
                string nlastname = LastName;
                SizeF mysize = new SizeF();
                // The graphics object is used only to measure with the label's current font and is
                // disposed by the using block.
                using (Graphics myg = m_Name.CreateGraphics())
                {
                    mysize = myg.MeasureString(st, m_Name.Font);
                    while (mysize.Width > m_Name.Width)
                    {
                        if (nfirstname.Length > 2)
                        {
                            nfirstname = nfirstname.Remove(nfirstname.Length - 2, 2);
                            st = LastName + " " + nfirstname + ".";
                        }
                        else
                        {
                            nlastname = nlastname.Remove(nlastname.Length - 2, 2);
                            st = nlastname;
                        }
                        mysize = myg.MeasureString(st, m_Name.Font);

                    }
                }

                // With no first or last name the card shows the Edn instead.
                if (st.Trim() == string.Empty)
                {
                    st = Edn;
                }
            }
            catch
            {
            }
            return st;
        }

        /// <summary>
        /// Builds "Edn - LastName"; each round removes two characters and appends a dot, a net loss
        /// of one. A 16-character title too wide becomes 15 characters ending in a dot, then 14,
        /// until it fits.
        /// </summary>
        private string SetTitlePhone()
        {
            string st = string.Empty;
            try
            {
                SizeF mysize = new SizeF();
                st = Edn + " - " + LastName;

                // Lecture des labels et reduction
                Graphics myg = m_Name.CreateGraphics();
                mysize = myg.MeasureString(st, m_Name.Font);
                while (mysize.Width > m_Name.Width)
                {
                    st = st.Remove(st.Length - 2, 2);
                    st += ".";
                    mysize = myg.MeasureString(st, m_Name.Font);

                }
                myg.Dispose();
            }
            catch
            {
            }
            return st;
        }

        /// <summary>
        /// Returns the localized personal-assistant label when the number starts with the code
        /// stored under PersAssistantEDN in the application registry key, otherwise the number
        /// unchanged.
        /// </summary>
        private string PersAssistantTranslate(string szNumber)
        {
            string szTranslate = szNumber;
            try
            {
                string szAssistCode = string.Empty;
                cRegistry r = new cRegistry();
                szAssistCode = r.GetValue(BlfForm.strBaseRegistryKey, "PersAssistantEDN", "0000000000000000");
                // A missing or empty registry value falls back to the same fixed code as the
                // default argument.
                if (szAssistCode.Length == 0) szAssistCode = "0000000000000000";
                if (szNumber.StartsWith(szAssistCode)) szTranslate = Localizer.GetString("2116=Personal Assistant");
            }
            catch (System.Exception e)
            {
                // On any failure the untranslated number is returned.
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error during Personal Assistant translation: " + szNumber + " " + e.Message);
            }
            return szTranslate;
        }
        #endregion

        /// <summary>Update the title of the control</summary>
        public void UpdateTitleDisplay()
        {
            // Both title builders measure with m_Name's current font and width, so call this again
            // after either changes.
            if (m_TitleDisplayMode == eTitleDisplayMode.Name)
            {
                m_Name.Text = SetTitleName();
            }
            else
            {
                m_Name.Text = SetTitlePhone();
            }
        }

        #endregion

        #region Public methods and properties

        /// <summary>Copy the object</summary>
        public void Copy(vellaTra.UserControl Dest)
        {
            // Dest receives the same UserData object, assigned first because the Edn, name and
            // PcxSite setters that follow write into it; those writes therefore go to the shared
            // object.
            Dest.UserData = this.UserData;
            Dest.Edn = Edn;
            Dest.FirstName = FirstName;
            Dest.Group = Group;
            Dest.HomePhone = HomePhone;
            Dest.MobilePhone = MobilePhone;
            Dest.OtherPhone = OtherPhone;
            // Goes through Dest's IsAssistant setter, so Dest's AssistantChanging subscribers may
            // refuse it.
            Dest.IsAssistant = IsAssistant;
            Dest.LastName = LastName;
            Dest.Mail = Mail;
            Dest.OfficePhone = OfficePhone;
            Dest.PcxSite = PcxSite;
            // The copy always starts as a normal, collapsed card whatever the source's layout.
            Dest.Preferred = false;
            Dest.MoreLessPic.Visible = true;
            Dest.panel1.Height = s_panelFullSize;
            Dest.Height = s_heightSmallSize;
            Dest.LocalExt = this.LocalExt;
            // Init resets the visuals; the copy picks up live state once its Load runs
            // SetChangeEvent.
            Dest.Init();
        }

        /// <summary>Initialize the object</summary>
        public void Init()
        {
            // Puts the card in an idle look: "more" image, fresh title, default background and
            // colour, ready lamp, no arrow, call enabled and pickup disabled, until Synchronize
            // applies the real state.
            MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgMore];
            UpdateTitleDisplay();
            SetCallOrigin(s_stateNone);
            SetDefaultColor();
            panel2.BackColor = DefaultControlColor;

            // Without UserData the lamp image is cleared and the text step throws inside
            // SetPhoneState, where it is logged.
            SetPhoneState(s_phoneStateReady, false);
            pictureIncoming.Show();
            pictureOutgoing.Show();
            // The two Show calls above are undone here; both arrows end hidden.
            SetCallDirection(eCallDirection.None);
            menuCall.Enabled = true;
            menuPickup.Enabled = false;
        }

        /// <summary>Unsubscribe from events</summary>
        /// <param name="strEventName">Event to unsubscribe</param>
        public void Unsubscribe(string strEventName)
        {
            // Unknown names are ignored; each match drops every handler of that event, not one
            // subscriber.
            if (strEventName == "StateTextChangedEvent")
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Unsubscribe(StateTextChangedEvent) for " + this.ToString());
                this.stateTextChangedEvent = null;
            }
            else if (strEventName == "StateChangedEvent")
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Unsubscribe(StateChangedEvent) for " + this.Edn.ToString());
                this.mStateChangedEvent = null;
            }
            else if (strEventName == "All")
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Unsubscribe(All) for " + this.Edn.ToString());
                this.stateTextChangedEvent = null;
                this.mStateChangedEvent = null;
            }
        }

        /// <summary>Sets the tool tip for each field</summary>
        private void SetToolTip( System.Windows.Forms.Control DestControl , string strToolTipText )
        {
            try
            {
                // Problem - this gets deactivated. For no reason...
                if (!this.toolTip1.Active)
                {
                    // The tooltip is reactivated before each assignment, so texts set here can
                    // show even after something switched it off.
                    this.toolTip1.Active = true;
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Activating tooltip");
                }
                toolTip1.SetToolTip(DestControl, strToolTipText);                
            }
            catch (System.Exception e)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error setting tooltip" + e.Message);
            }
        }


        #region Test
        /// <summary>Returns the equals of two objects</summary>
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a derived card never equals a base card;
            // the typed overload then compares site and number.
            if (obj == null || this.GetType() != obj.GetType())
                return (false);

            return Equals((UserControl)obj);
        }

        /// <summary>Returns the hash code of the objects</summary>
        public override int GetHashCode()
        {
            // Equal cards (same SiteGuid and Edn) hash the same; SiteGuid must be set before
            // hashing or this throws.
            return (SiteGuid.GetHashCode() ^ Edn.GetHashCode());
        }

        /// <summary>Compare two objects</summary>
        public bool Equals(UserControl OtherUser)
        {
            // Two cards are equal when SiteGuid and Edn match as strings; two cards with null
            // SiteGuid and the same Edn also compare equal.
            bool bResult = false;

            // The same user is the same site and the same number.
            if (OtherUser != null && this.SiteGuid == OtherUser.SiteGuid && this.Edn == OtherUser.Edn)
                bResult = true;

            return (bResult);
        }

        #endregion

        #region Method

        /// <summary>See the s_phoneState constants for the values of State</summary>
        /// <summary>parameters that can be combined with arg1</summary>
        public void SetPhoneState(int State, bool bNomadic)
        {
            // Forward destination None: any forward state uses the generic forward image and
            // assistant translation of the destination.
            this.SetPhoneState(State, DeviceForwardStates.None, bNomadic);
        }

        /// <summary>See the s_phoneState constants for the values of State</summary>
        /// <summary>parameters that can be combined with arg1</summary>
        public void SetPhoneState(int State, DeviceForwardStates ForwardDestination, bool bNomadic)
        {
            // Etat visuel
            try
            {
                // Updates the lamp image and the lamp tooltip; the state label itself is written
                // by SetDestinationState.
                System.Text.StringBuilder st = new System.Text.StringBuilder(100);
                string strDestinationLabel = string.Empty;
                string strDestinationNumber = string.Empty;

                // A state at or beyond the number of images clears the lamp and leaves the tooltip
                // as it was.
                if (State < BlfForm.s_imglistState.Images.Count)
                {
                    if ((m_userData != null) && (m_userData.Device != null))
                    {
                        // An immediate forward picks its image from the destination; Vmmodified
                        // and unknown destinations use the generic image at index 2.
                        if (State == s_phoneStateForwardImmediate)
                        {
                            switch (ForwardDestination)
                            {
                                case DeviceForwardStates.TDM_Office2:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardOffice2];
                                    break;
                                case DeviceForwardStates.Home:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardHome];
                                    break;
                                case DeviceForwardStates.Mobile:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardMobile];
                                    break;
                                case DeviceForwardStates.Vmmodified:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardImmediate];
                                    break;
                                case DeviceForwardStates.VoiceMail:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardVoiceMail];
                                    break;
                                default:
                                    m_Status.Image = BlfForm.s_imglistState.Images[s_phoneStateForwardImmediate];
                                    break;
                            }
                        }
                        else
                            m_Status.Image = BlfForm.s_imglistState.Images[State];
                    }
                    else
                        m_Status.Image = null;

                    // Etat textuel
                    switch (ForwardDestination)
                    {
                        case DeviceForwardStates.TDM_Office2:
                            strDestinationLabel = Office2Label;
                            strDestinationNumber = Device.Destination;
                            break;
                        case DeviceForwardStates.Home:
                            strDestinationLabel = HomeLabel;
                            strDestinationNumber = Device.Destination;
                            break;
                        case DeviceForwardStates.Mobile:
                            strDestinationLabel = MobileLabel;
                            strDestinationNumber = Device.Destination;
                            break;
                        case DeviceForwardStates.Vmmodified:
                            strDestinationLabel = OtherLabel;
                            strDestinationNumber = Device.Destination;
                            break;
                        case DeviceForwardStates.VoiceMail:
                            strDestinationLabel = s_textlistState[s_phoneStateForwardVoiceMail];
                            break;
                        default:
                            strDestinationLabel = PersAssistantTranslate(Device.Destination);
                            break;
                    }

                    // Forward, text-forward and do-not-disturb states are prefixed with the
                    // nomadic text, its destination and " \ " when nomadic mode is on. Example:
                    // immediate forward to Home, not nomadic, gives the forward text, a space,
                    // HomeLabel, then " (" + Device.Destination + ")".
                    switch (State)
                    {
                        // Description distante (puiqu'on connait pas ou on est)
                        case s_phoneStateForwardImmediate:
                        case s_phoneStateForwardOccupied:
                        case s_phoneStateForwardTemporized:
                            if (bNomadic == true)
                            {
                                st.Append(s_textlistState[s_phoneStateNomadic]);
                                st.Append(AppendNomadDestination());
                                st.Append(" \\ ");
                            }
                            st.Append(s_textlistState[State]);
                            st.Append(" ");
                            st.Append(strDestinationLabel);
                            break;

                        case s_phoneStateForwardText:
                            if (bNomadic == true)
                            {
                                st.Append(s_textlistState[s_phoneStateNomadic]);
                                st.Append(AppendNomadDestination());
                                st.Append(" \\ ");
                            }
                            st.Append(s_textlistState[s_phoneStateForwardText]);
                            st.Append(": ");
                            st.Append(Device.Destination);
                            break;

                        case s_phoneStateDoNotDisturb:
                            if (bNomadic == true)
                            {
                                st.Append(s_textlistState[s_phoneStateNomadic]);
                                st.Append(AppendNomadDestination());
                                st.Append(" \\ ");
                            }
                            st.Append(s_textlistState[State]);
                            break;

                        case s_phoneStateRinging:
                        case s_phoneStateInCall:
                        case s_phoneStateUnavailable:
                        case s_phoneStateReady:
                            st.Append(s_textlistState[State]);
                            break;

                        case s_phoneStateNomadic:
                            st.Append(s_textlistState[State]);
                            st.Append(AppendNomadDestination());
                            break;
                        // States 9 and 11 to 14 add no text; the tooltip may then hold only the
                        // destination number in parentheses.
                        default:
                            break;
                    }

                    // Forward destination number
                    if (strDestinationNumber.Length != 0) st.Append(" (" + strDestinationNumber + ")");
                    // ShowProperties later reads this tooltip back as the current forward and
                    // nomadic text.
                    SetToolTip(m_Status, st.ToString());
                }
                else
                    m_Status.Image = null;
            }
            catch(System.Exception e)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error in SetPhoneState with state: " + State + "; " + e.Message);
            }
        }

        /// <summary> Add remote number / contact name to nomad </summary>
        string AppendNomadDestination()
        {
            // Empty when there is no nomadic destination; needs UserData and Device to be set.
            string szNomadeDestinationLabel = string.Empty;
            if (Device.NomadDestination != string.Empty)
            {
                // The extra numbers are needed for the comparison below; the profile is fetched
                // from the server only until one read succeeds.
                GetPartialUserProfile();            // to find users preselcted numbers
                // Checked in the order home, mobile, office, other; the first match gives its
                // label, e.g. a destination equal to MobilePhone yields " -> " + MobileLabel + "
                // (" + destination + ")".
                if (m_userData.Device.NomadDestination == HomePhone)
                    szNomadeDestinationLabel = " -> " + HomeLabel;
                else if (m_userData.Device.NomadDestination == MobilePhone)
                    szNomadeDestinationLabel = " -> " + MobileLabel;
                else if (m_userData.Device.NomadDestination == OfficePhone)
                    szNomadeDestinationLabel = " -> " + Office2Label;
                else if (m_userData.Device.NomadDestination == OtherPhone)
                    szNomadeDestinationLabel = " -> " + OtherLabel;

                // With no matching number the raw destination is shown, as " -> " + destination.
                if (szNomadeDestinationLabel.Length == 0)
                    szNomadeDestinationLabel = " -> " + Device.NomadDestination;
                else
                    szNomadeDestinationLabel += " (" + Device.NomadDestination + ")";
            }
            return szNomadeDestinationLabel;
        }

        /// <summary>Set the direction of the current call</summary>
        public void SetCallDirection(eCallDirection callDirection)
        {
            switch (callDirection)
            {
                case eCallDirection.Incoming:
                    this.pictureIncoming.Visible = true;
                    this.pictureOutgoing.Visible = false;
                    break;

                case eCallDirection.Outgoing:
                    this.pictureIncoming.Visible = false;
                    this.pictureOutgoing.Visible = true;
                    break;

                default:
                    this.pictureIncoming.Visible = false;
                    this.pictureOutgoing.Visible = false;
                    break;
            }
        }

        /// <summary>Set the orign of the call - rest remote</summary>
        public void SetCallOrigin(int Type)
        {
            switch (Type)
            {
                // External calls drop the background image and use a flat light blue fill.
                case s_stateCallExternal:
                    panel2.BackgroundImage = null;
                    panel2.BackColor = Color.FromArgb(221, 241, 255);
                    break;
                // Internal calls and s_stateNone restore the resource image if it was removed; the
                // back colour is not reset here, Init does that.
                default:
                    // Loaded once: the image already shown stays.
                    if (panel2.BackgroundImage == null)
                        panel2.BackgroundImage = (Image)(resources.GetObject("panel2.BackgroundImage"));
                    break;
            }
        }

        public bool IsFullView()
        {
            return (m_bFullView);
        }

        /// <summary>Set the color of the control</summary>
        private void SetDefaultColor()
        {
            // Calcul du ratio
            int diffR;
            // Each channel moves a third of the way to white when above 128, else to black, with
            // integer division. Example: 240 becomes 240 + 15/3 = 245; 100 becomes 100 - 100/3 =
            // 67.
            if (SystemColors.Control.R > 128)
                diffR = (Color.White.R - SystemColors.Control.R) / 3;
            else
                diffR = (Color.Black.R - SystemColors.Control.R) / 3;
            int diffG;
            if (SystemColors.Control.G > 128)
                diffG = (Color.White.G - SystemColors.Control.G) / 3;
            else
                diffG = (Color.Black.G - SystemColors.Control.G) / 3;
            int diffB;
            if (SystemColors.Control.B > 128)
                diffB = (Color.White.B - SystemColors.Control.B) / 3;
            else
                diffB = (Color.Black.B - SystemColors.Control.B) / 3;

            // Application du ratio
            DefaultControlColor = Color.FromArgb(SystemColors.Control.R + diffR, SystemColors.Control.G + diffG, SystemColors.Control.B + diffB);
        }

        /// <summary>Serach in phone book and returns the number</summary>
        private string GetPhoneBookNumber()
        {
            // Searches the phone book by last name and returns the directory number of the first
            // entry whose trimmed first name equals this user's; empty when the last name is
            // empty, nothing is found or no first name matches.
            string strResult = string.Empty;

            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Searching user in phonebook: " + this.LastName);

            if (LastName != string.Empty)
            {
                int iCount;
                BlfForm.m_CentralServices.GetPhoneBookByName(LastName, out iCount);
                if (iCount > 0)
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Number of entries in phonebook: " + iCount);

                    // Entries are read by index after the search, from 0 to the count it returned.
                    for (int i = 0; i < iCount; i++)
                    {
                        AocCS.CSPhoneBook PhoneBookEntry;
                        BlfForm.m_CentralServices.ReadPhoneBookAt(i, out PhoneBookEntry);
                        if (PhoneBookEntry.FirstName.Trim() == this.FirstName.Trim())
                        {
                            strResult = PhoneBookEntry.DirNumber;
                            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Found number : " + strResult);
                            break;
                        }
                    }
                }
                else
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " User not found in phonebook: " + LastName);
                }
            }
            return (strResult);
        }

        /// <summary>Display a "not found" message for the user</summary>
        private void DisplayPhonebookError()
        {
            // Text is the quoted "FirstName LastName" followed by the localized not-found suffix.
            System.Text.StringBuilder sbResult = new System.Text.StringBuilder(100);
            sbResult.Append("\"");
            sbResult.Append(FirstName);
            sbResult.Append(" ");
            sbResult.Append(LastName);
            sbResult.Append("\"");
            sbResult.Append(" ");
            sbResult.Append(Localizer.GetString("2996=not found"));

            // One message window is shared by all cards and reused until disposed, so a second
            // error replaces the first text.
            if ((m_ErrorMsg == null) || (m_ErrorMsg.IsDisposed))
                m_ErrorMsg = new Message();

            m_ErrorMsg.TextMessage = sbResult.ToString();
            m_ErrorMsg.Show();
            m_ErrorMsg.BringToFront();
        }
        /// <summary>
        /// Static: shared by every card.
        /// </summary>
        private static Message m_ErrorMsg;

        /// <summary>Call the user</summary>
        private void MakeCall()
        {
            // Local-site users are dialled on their Edn; users on other sites need a phone book
            // match, otherwise the not-found message is shown and nothing is dialled.
            if (m_userData.Device.Site.Location == AocDial.Supervision.SiteLocation.LOCAL)
            {
                MakeCall(Edn);
            }
            else
            {
                string strResult = GetPhoneBookNumber();
                if (strResult != string.Empty)
                    MakeCall(strResult);
                else
                    DisplayPhonebookError();
            }
        }

        /// <summary>Make the call</summary>
        private void MakeCall(string strNumber)
        {
            // Le nombre ne doit pas etre vide (deja verifie avant - au cas pas) ni etre un nombre DTMF comme DTMF:LOAD_LOCAL_CONTACT
            if (strNumber != null && strNumber.Length != 0 && !strNumber.StartsWith("DTMF"))
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Calling " + strNumber);
                // Passed by reference; any change the call makes stays in this parameter and does
                // not reach the caller.
                LocalExt.CallItems.MakeCall(ref strNumber);
            }
        }

        /// <summary>Set the origin of the call</summary>
        private void SetOrigin(AocDial.Supervision.DeviceStates Origin)
        {
            switch (Origin)
            {
                case DeviceStates.INTERNAL:
                    SetCallOrigin(s_stateCallInternal);
                    break;

                case DeviceStates.EXTERNAL:
                    SetCallOrigin(s_stateCallExternal);
                    break;

                default:
                    SetCallOrigin(s_stateNone);
                    break;
            }
        }

        /// <summary>Set the direction of the call</summary>
        private void SetDirection(AocDial.Supervision.DeviceStates Direction)
        {
            switch (Direction)
            {
                case DeviceStates.INCOMING:
                    SetCallDirection(eCallDirection.Incoming);
                    break;

                case DeviceStates.OUTGOING:
                    SetCallDirection(eCallDirection.Outgoing);
                    break;

                default:
                    SetCallDirection(eCallDirection.None);
                    break;
            }
        }

        /// <summary>Set change event handler</summary>
        public void SetChangeEvent()
        {
            // Each call adds one more subscription; calling it twice makes every change
            // synchronize twice. Synchronize dereferences UserData, so call this only once
            // UserData is set.
            if (m_userData != null)
            {
                m_userData.ChangeEvent += new ChangeEventHandler(Device_ChangeEvent);
            }

            Synchronize();
            ControlRefresh(this);
        }

        /// <summary>Remove the change event handler</summary>
        public void RemoveChangeEvent()
        {
            if (m_userData != null)
            {
                // Delegates compare by target and method, so a new delegate removes one earlier
                // subscription of this handler.
                m_userData.ChangeEvent -= new ChangeEventHandler(Device_ChangeEvent);
            }
        }

        private void DeflectTransfer()
        {
            // An empty destination means this user's own number, without the menu prefix.
            this.DeflectTransfer(string.Empty, false);
        }

        private void DeflectTransfer(string strDestination)
        {
            // An explicit number, from one of the extra phone icons, sent without names.
            this.DeflectTransfer(strDestination, false);
        }

        private void DeflectTransfer(bool menuDT)
        {
            // The user's own number, prefixed with "dt:" when menuDT is true.
            this.DeflectTransfer(string.Empty, menuDT);
        }

        /// <summary>Deflect or transfer the current call to this user or to the given destination</summary>
        private void DeflectTransfer(string strDestination, bool menuDT)
        {

            // An empty destination resolves to this user's number: the Edn on a local site, else
            // the phone book number. Only in that case are the names filled in.
            string strPhone = strDestination;
            string strFirstName = string.Empty;
            string strLastName = string.Empty;

            if (strDestination == string.Empty)
            {
                if (m_userData.Device.Site.Location == AocDial.Supervision.SiteLocation.LOCAL)
                {
                    strPhone = Edn;
                }
                else
                {
                    strPhone = GetPhoneBookNumber();
                    if (strPhone == string.Empty)
                    {
                        // The phone number stays empty after the error, so the consultation step
                        // below is skipped.
                        DisplayPhonebookError();
                    }
                }

                strFirstName = FirstName;
                strLastName = LastName;
            }

            try
            {
                // Example: from the menu, a local user with Edn "1234" gives "dt:1234" plus first
                // and last name to ConsultationCall subscribers.
                if (strPhone != string.Empty)
                {
                	// Complete deflect if menu
                	if (menuDT == true)
                	   strPhone = "dt:" + strPhone;
                
                    if (mConsultationCall != null)
                        mConsultationCall(this, strPhone, strFirstName, strLastName);
                    
                }
            }
            catch (System.Exception e)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " " + e.Message);
            }
        }

        /// <summary>Toggle the user control to the "reduced mode"(with name and phone numbers)</summary>
        private void SetPreferredLayout()
        {
            try
            {
                // Only entering the preferred group changes the layout here.
                if (m_bPreferred)
                {
                    this.SuspendLayout();

                    if (m_bSynchro)
                    {
                        MoreLessPic.Image = null;
                        MoreLessPic.Visible = false;
                    }
                    else
                    {
                        MoreLessPic.Image = BlfForm.s_imglistButtons.Images[s_imgSync];
                        MoreLessPic.Visible = true;
                    }

                    menuPreferredCards.Text = Localizer.GetString("2655=Remove from Preferred Cards");

                    // Height 68 shows the header and the top row of panel1 with the state text and
                    // icons.
                    panel1.Height = s_panelFullSize;
                    Height = s_heightPreferredSize;
                    // Cleared without running the FullView setter, so the next FullView = true
                    // passes the change check and lays the card out.
                    m_bFullView = false;
                    ResumeLayout();
                }
            }
            catch (System.Exception e)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error in SetPreferredLayout: " + e.Message);
            }
        }

        /// <summary>Set the state text of the destination</summary>
        private void SetDestinationState(int DestState)
        {
            // Forward destination None: the forward text uses the destination passed through the
            // assistant translation.
            this.SetDestinationState(DestState, DeviceForwardStates.None);
        }

        /// <summary>Set the state text of the destination</summary>
        private void SetDestinationState(int DestState, DeviceForwardStates ForwardDestination)
        {
            // Writes "Edn - state text" to the state label, adds the forward number for the
            // label's tooltip, prefixes "LastName FirstName - " for the name tooltip, then raises
            // StateTextChanged and StateChanged.
            string strDestinationLabel = string.Empty;
            string strDestinationNumber = string.Empty;
            System.Text.StringBuilder st = new System.Text.StringBuilder(100);
            try
            {
                st.Append(Edn);
                st.Append(" - ");
                switch (ForwardDestination)
                {
                    case DeviceForwardStates.TDM_Office2:
                        strDestinationLabel = this.Office2Label;
                        strDestinationNumber = Device.Destination;
                        break;
                    case DeviceForwardStates.Home:
                        strDestinationLabel = this.HomeLabel;
                        strDestinationNumber = Device.Destination;
                        break;
                    case DeviceForwardStates.Mobile:
                        strDestinationLabel = this.MobileLabel;
                        strDestinationNumber = Device.Destination;
                        break;
                    case DeviceForwardStates.Vmmodified:
                        strDestinationLabel = this.OtherLabel;
                        strDestinationNumber = Device.Destination;
                        break;
                    case DeviceForwardStates.VoiceMail:
                        strDestinationLabel = s_textlistState[s_phoneStateForwardVoiceMail];
                        break;
                    default:
                        strDestinationLabel = PersAssistantTranslate(Device.Destination);
                        break;
                }

                switch (DestState)
                {
                    case s_phoneStateForwardText:
                        st.Append(Device.Destination);
                        break;

                    // Voice-mail forward shows just the voice-mail text, without the forward
                    // prefix.
                    case s_phoneStateForwardVoiceMail:
                        st.Append(strDestinationLabel);
                        break;

                    case s_phoneStateForwardOccupied:
                        st.Append(s_textlistState[DestState]);
                        st.Append(" ");
                        st.Append(strDestinationLabel);
                        break;

                    // An immediate forward to voice mail also shows only the voice-mail text.
                    case s_phoneStateForwardImmediate:
                        if (ForwardDestination == DeviceForwardStates.VoiceMail)
                        {
                            st.Append(strDestinationLabel);
                        }
                        else
                        {
                            st.Append(s_textlistState[DestState]);
                            st.Append(" ");
                            st.Append(strDestinationLabel);
                        }
                        break;

                    case s_phoneStateRinging:
                    case s_phoneStateInCall:
                    case s_phoneStateUnavailable:
                    case s_phoneStateDoNotDisturb:
                    case s_phoneStateReady:
                        st.Append(s_textlistState[DestState]);
                        break;

                    // Nomadic and delayed forward show the Ready text on the label; SetPhoneState
                    // still shows them on the lamp tooltip.
                    case s_phoneStateNomadic:
                    case s_phoneStateForwardTemporized:
                        st.Append(s_textlistState[s_phoneStateReady]); //override valeur
                        break;
                }
                // Unknown states such as 11 to 14 leave the label as "Edn - ".
                m_szState.Text = st.ToString();

                // Forward destination number
                if (strDestinationNumber.Length != 0) st.Append(" (" + strDestinationNumber + ")");
                // Example: Edn "1234" forwarded to Mobile shows "1234 - " + forward text + " " +
                // MobileLabel on the label, and the same plus " (" + destination + ")" in the
                // tooltip.
                SetToolTip(this.m_szState, st.ToString());

                if ((LastName != string.Empty) || (FirstName != string.Empty))
                {
                    st.Insert(0, " - ");
                    st.Insert(0, FirstName);
                    st.Insert(0, " ");
                    st.Insert(0, LastName);
                }
                // With no names at all the name tooltip equals the state tooltip.
                SetToolTip(this.m_Name, st.ToString());

                // Gestion du delegate de changement de texte d'etat
                if (stateTextChangedEvent != null)
                    stateTextChangedEvent(m_szState.Text);

                // Gestion du delegate de changement d'etat (par le code)
                if (mStateChangedEvent != null)
                    mStateChangedEvent(DestState);
            }
            catch (System.Exception e)
            {
                // On failure neither event is raised.
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " " + e.Message);
                return;
            }
        }

        /// <summary>Show the properties form</summary>
        private void ShowProperties(Properties.eTabSelection TabToSelect)
        {
            // An existing dialog only switches tab and comes to front; its data is not refreshed.
            if ((m_PropDlg == null) || (m_PropDlg.IsDisposed))
            {
                m_PropDlg = new Properties();

                // Find out the type of the site
                m_PropDlg.LocalSite = Device.Site.Location;

                // Find out about the EditMode. BLF mode
                if (this.ParentForm != null)
                {
                    // Operator profile edits everything; a user looking at their own card edits
                    // themselves; anyone else, and any card without a parent form, only views.
                    if (((BlfForm)this.ParentForm).Profile == (int)BlfForm.eProfile.Operator)
                    {
                        m_PropDlg.EditMode = Properties.eEditionMode.Operator;
                    }
                    else if (this.LocalExt.Address == this.Edn)
                    {
                        m_PropDlg.EditMode = Properties.eEditionMode.Self;
                    }
                    else
                    {
                        m_PropDlg.EditMode = Properties.eEditionMode.View;
                    }
                }
                else // Desktop mode = View only edition
                {
                    m_PropDlg.EditMode = Properties.eEditionMode.View;
                }

                m_PropDlg.EdnPhoneLabel = strLabelEdn;
                m_PropDlg.Office2PhoneLabel = strLabelOffice2;
                m_PropDlg.HomePhoneLabel = strLabelHome;
                m_PropDlg.MobilePhoneLabel = strLabelMobile;
                m_PropDlg.OtherPhoneLabel = strLabelOther;

                // get info not displayed in regular BLF form
                this.GetPartialUserProfile();

                m_PropDlg.FirstName = FirstName;
                m_PropDlg.LastName = LastName;
                m_PropDlg.Email = Mail;
                m_PropDlg.Edn = Edn;
                m_PropDlg.Office = OfficePhone;
                m_PropDlg.Home = HomePhone;
                m_PropDlg.OtherPhone = OtherPhone;
                m_PropDlg.Mobile = MobilePhone;
                m_PropDlg.PcxGuid = SiteGuid;
                // ForwardState is a flag set; masking out Nomadic tests whether any real forward
                // is active.
                if (((Device.ForwardState & ~DeviceForwardStates.Nomadic) != DeviceForwardStates.None))
                    m_PropDlg.CurrentForwardText = this.toolTip1.GetToolTip(this.m_Status);
                if ((Device.ForwardState & DeviceForwardStates.Nomadic) == DeviceForwardStates.Nomadic)
                    m_PropDlg.CurrentNomadicText = this.toolTip1.GetToolTip(this.m_Status);
                else
                    m_PropDlg.CurrentNomadicText = "";
                m_PropDlg.CurrentForwardState = Device.ForwardState;
                m_PropDlg.CurrentState = Device.State;
                m_PropDlg.SelectedTab = TabToSelect;
                m_PropDlg.PcxSite = PcxSite;
                m_PropDlg.AvailaibleLanguagesShort = Device.Site.AvailableLanguages;
                m_PropDlg.LocalExt = this.LocalExt;

                m_PropDlg.Show();
            }
            else
            {
                m_PropDlg.SelectedTab = TabToSelect;
                m_PropDlg.BringToFront();
            }
        }


        /// <summary>
        /// Indexes into BlfForm.s_imglistState; 0 to 10 are also indexes into s_textlistState,
        /// while 11 to 14 are image-only forward variants.
        /// </summary>
        internal const int s_phoneStateRinging = 0;
        internal const int s_phoneStateInCall = 1;
        internal const int s_phoneStateForwardImmediate = 2;
        internal const int s_phoneStateUnavailable = 3;
        internal const int s_phoneStateNomadic = 4;
        internal const int s_phoneStateDoNotDisturb = 5;
        internal const int s_phoneStateForwardOccupied = 6;
        internal const int s_phoneStateForwardTemporized = 7;
        internal const int s_phoneStateForwardText = 8;
        internal const int s_phoneStateForwardVoiceMail = 9;
        internal const int s_phoneStateReady = 10;
        internal const int s_phoneStateForwardOffice2 = 11;
        internal const int s_phoneStateForwardHome = 12;
        internal const int s_phoneStateForwardMobile = 13;
        internal const int s_phoneStateForwardOccupiedVoiceMail = 14;

        /// <summary>
        /// Origin codes for SetCallOrigin; s_stateNone (-1) and internal calls both take its
        /// default branch.
        /// </summary>
        internal const int s_stateCallInternal = 0;
        internal const int s_stateCallExternal = 1;
        internal const int s_stateNone = -1;

        /// <summary>
        /// Indexes into BlfForm.s_imglistButtons for the header button.
        /// </summary>
        private const int s_imgMore = 0;
        private const int s_imgLess = 1;
        private const int s_imgSync = 2;

        /// <summary>
        /// Indexes into BlfForm.s_imglistPhones: even values are coloured icons, odd values the
        /// grey ones.
        /// </summary>
        internal const int s_phonelistOffice2 = 0;
        internal const int s_phonelistOffice2Gray = 1;
        internal const int s_phonelistHome = 2;
        internal const int s_phonelistHomeGray = 3;
        internal const int s_phonelistMobile = 4;
        internal const int s_phonelistMobileGray = 5;
        internal const int s_phonelistMail = 6;
        internal const int s_phonelistMailGray = 7;
        internal const int s_phonelistOther = 8;
        internal const int s_phonelistOtherGray = 9;

        /// <summary>
        /// Created by the first constructor and shared by all cards.
        /// </summary>
        private static System.Resources.ResourceManager resources = null;

        /// <summary>Get the partial user profile, Edn and PCX must be set before calling this method</summary>
        public void GetPartialUserProfile()
        {
            // Only once
            if (m_bUserProfileRead == false)
            {
                try
                {
                    // Wait cursor during the server round trip; it is reset on both success and
                    // failure.
                    this.Cursor = Cursors.WaitCursor;

                    int iEnum;
                    string szValue;

                    AocCS.CSUserProfile myuser;
                    // The profile is looked up by Edn and SiteGuid, so both must be set first.
                    BlfForm.m_CentralServices.GetUserProfile(Edn, SiteGuid, out myuser);

                    // Mail
                    myuser.ReadPropertyString(AocCS.CSUserData.USER_EMAIL_ADDRESS, out szValue, out iEnum);
                    // Going through the property setters updates icons, enabling and tooltips
                    // along with the values.
                    Mail = szValue;

                    // Phone numbers
                    myuser.ReadPropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, out szValue, out iEnum);
                    // Numbers are converted with the network origin, so stored numbers become
                    // dialable forms.
                    OfficePhone = GetDialableNumber(szValue, true);
                    myuser.ReadPropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, out szValue, out iEnum);
                    HomePhone = GetDialableNumber(szValue, true);
                    myuser.ReadPropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, out szValue, out iEnum);
                    MobilePhone = GetDialableNumber(szValue, true);
                    myuser.ReadPropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, out szValue, out iEnum);
                    OtherPhone = GetDialableNumber(szValue, true);

                    // Set only after all reads succeed; after a failure some fields may already be
                    // updated and the next call reads again.
                    m_bUserProfileRead = true;

                    this.Cursor = Cursors.Default;
                }
                catch (System.Exception e)
                {
                    this.Cursor = Cursors.Default;
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Unable to read UserProfile: " + Edn + " " + SiteGuid + " " + e.Message);
                }
            }
        }
        /// <summary>Flag indicating if UserProfile has been read already</summary>
        private bool m_bUserProfileRead = false;

        /// <summary>called by user control when attribut changed through properties form</summary>
        internal void PropertyUserChanged()
        {
            // Rereads the whole profile every call and assigns only changed values, so icon and
            // tooltip setters run only for real changes; it does not touch the read-once flag.
            try
            {
                this.Cursor = Cursors.WaitCursor;
                int iEnum;
                string szValue;

                AocCS.CSUserProfile myuser;
                BlfForm.m_CentralServices.GetUserProfile(Edn, SiteGuid, out myuser);

                myuser.ReadPropertyString(AocCS.CSUserData.USER_NAME, out szValue, out iEnum);
                if (szValue != LastName)
                {
                    LastName = szValue;
                    // Name changes rebuild the title, which is shortened to the label width.
                    UpdateTitleDisplay();
                }

                myuser.ReadPropertyString(AocCS.CSUserData.USER_FIRST_NAME, out szValue, out iEnum);
                if (szValue != FirstName)
                {
                    FirstName = szValue;
                    UpdateTitleDisplay();
                }

                // Mail
                myuser.ReadPropertyString(AocCS.CSUserData.USER_EMAIL_ADDRESS, out szValue, out iEnum);
                if (szValue != Mail) 
                {
                    Mail = szValue;
                }

                myuser.ReadPropertyString(AocCS.CSUserData.USER_TWIN_NUMBER, out szValue, out iEnum);
                szValue = GetDialableNumber(szValue, true);
                if (szValue != OfficePhone)
                {
                    OfficePhone = szValue;
                }

                myuser.ReadPropertyString(AocCS.CSUserData.USER_HOME_PHONE_NUMBER, out szValue, out iEnum);
                szValue = GetDialableNumber(szValue, true);
                if (szValue != HomePhone)
                {
                    HomePhone = szValue;
                }

                myuser.ReadPropertyString(AocCS.CSUserData.USER_MOBILE_PHONE_NUMBER, out szValue, out iEnum);
                szValue = GetDialableNumber(szValue, true);
                if (szValue != MobilePhone)
                {
                    MobilePhone = szValue;
                }

                myuser.ReadPropertyString(AocCS.CSUserData.USER_OTHER_PHONE_NUMBER, out szValue, out iEnum);
                szValue = GetDialableNumber(szValue, true);
                if (szValue != OtherPhone)
                {
                    OtherPhone = szValue;
                }

                // After the profile, live state is reapplied and the card repainted.
                Synchronize();
                ControlRefresh(this);
                this.Cursor = Cursors.Default;
            }
            catch (System.Exception e)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Unable to read UserProfile: " + Edn + " " + SiteGuid + " " + e.Message);
            }
        }

        /// <summary>
        /// Strings starting with "DTMF" are returned unchanged; others are parsed by
        /// AocDial.Address as network or manual input, and its dialable form replaces the input
        /// unless that form is empty.
        /// </summary>
        private static string GetDialableNumber(string number, bool bFromNetwork)
        {
            string strResult = number;

            AocDial.Address callnumber = new AocDial.Address();

            // No address (broken) are like DTMF:LOAD_LOCAL_CONTACT
            if (!strResult.StartsWith("DTMF"))
            {
                callnumber.Empty();
                if (bFromNetwork == true)
                    callnumber.SetNumber(AocDial.Address.aocAddressCallOrigin.eOrigin_PBXDisplay, strResult);			// E.164
                else
                    callnumber.SetNumber(AocDial.Address.aocAddressCallOrigin.eOrigin_DTMF, strResult);					// Manually dialed

                if (callnumber.DialableNumber.Length != 0)
                    strResult = callnumber.DialableNumber;
            }

            return (strResult);
        }

        #endregion

        #endregion

        #region Events

        /// <summary>Event handler for preferred view item</summary>
        private void SetPreferredView_Click_1(object sender, System.EventArgs e)
        {
            try
            {
                // Goes through the Preferred setter, which for a new preferred card clears
                // m_bFullView so the FullView line below lays it out at 68 pixels.
                Preferred = !m_bPreferred;
                if (m_bPreferred)
                {
                    if (!FullView) FullView = true;
                    menuPreferredCards.Text = Localizer.GetString("2655=Remove from Preferred Cards");

                    ((BlfForm)ParentForm).MoveUserToPreferred(this);
                    // Parent.Invalidate(true) repaints the parent and all its children after the
                    // move.
                    Parent.Invalidate(true);
                }
                else
                {
                    MoreLessPic.Visible = true;
                    // Forcing the field to true makes the toggle below a real change to false, so
                    // the card collapses to its header with the "more" image.
                    m_bFullView = true;
                    menuPreferredCards.Text = Localizer.GetString("2654=Add to Preferred Cards");
                    FullView = !FullView;

                    ((BlfForm)ParentForm).MoveUserToCards(this);
                    Parent.Invalidate(true);
                }
                // The title is rebuilt because the layout and width may have changed.
                UpdateTitleDisplay();
                if (mChangedView != null)
                {
                    ChangedViewEventArgs args = new ChangedViewEventArgs(true);
                    mChangedView(this, args);
                }
            }
            catch (System.Exception pe)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " Error in form layout: " + pe.Message);
            }
        }

        private void pictureBoxOffice2_Click(object sender, System.EventArgs e)
        {
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Call clicked on office phone number, user: " + this.m_Name.Text);
            // Raises ConsultationCall with the office number and no names; an empty number does
            // nothing.
            if (OfficePhone.Length != 0) this.DeflectTransfer(OfficePhone);
        }

        private void pictureBoxOther_Click(object sender, System.EventArgs e)
        {
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Call clicked on other phone number, user: " + this.m_Name.Text);
            // Raises ConsultationCall with the other number and no names; an empty number does
            // nothing.
            if (OtherPhone.Length != 0) this.DeflectTransfer(OtherPhone);
        }

        /// <summary>Event handler for call item</summary>
        private void menuCall_Click(object sender, System.EventArgs e)
        {
            // Calls the user through MakeCall, which picks the Edn or the phone book number by
            // site location.
            if (menuCall.Enabled == true)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Call clicked on popup menu, user: " + this.m_Name.Text);
                MakeCall();
            }
        }

        /// <summary>Event handler for setting item</summary>
        private void menuSettings_Click(object sender, System.EventArgs e)
        {
            // Opens or refocuses the properties dialog on its settings tab.
            ShowProperties(Properties.eTabSelection.TabSettings);
        }

        /// <summary>Event handler for properties item</summary>
        private void menuItem4_Click(object sender, System.EventArgs e)
        {
            // Opens or refocuses the properties dialog on its default tab.
            ShowProperties(Properties.eTabSelection.TabDefault);
        }

        /// <summary>
        /// Wired to the name label's MouseUp: it disarms any pending drag, then a left release
        /// sends this user's own number, without the "dt:" prefix, to ConsultationCall subscribers.
        /// </summary>
        private void m_Name_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            m_dragBoxFromMouseDown = Rectangle.Empty;
            if (e.Button == MouseButtons.Left)
                if (LocalExt != null)
                    DeflectTransfer();
        }

        private void m_Name_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same drag start as the lamp: the card is dragged onto a team or the trash.
            m_Status_MouseDown(sender, e);
        }

        /// <summary>
        /// Starts dragging the whole card once a left-button move leaves the box armed by the
        /// press.
        /// </summary>
        private void m_Name_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Drag n drop
            if (((e.Button & System.Windows.Forms.MouseButtons.Left)
                == System.Windows.Forms.MouseButtons.Left)
                && m_dragBoxFromMouseDown != Rectangle.Empty
                && !m_dragBoxFromMouseDown.Contains(e.X, e.Y))
            {
                // Stored so m_Status_QueryContinueDrag can compare the mouse to the form's desktop
                // bounds.
                m_screenOffset = SystemInformation.WorkingArea.Location;
                // DoDragDrop returns only when the drop or cancel has finished; the data is the
                // card itself.
                DoDragDrop(this, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Wired to Click; the click action runs in the MouseUp overload above.
        /// </summary>
        private void m_Name_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>Event handler for main form load</summary>
        private void UserControl_Load(object sender, System.EventArgs e)
        {
            // Init first shows the idle look, then SetChangeEvent subscribes and applies the real
            // state.
            SetStyle(ControlStyles.DoubleBuffer, true);
            Init();
            SetChangeEvent();
        }

        /// <summary>Syncronize the flags of the quick view with the form</summary>
        private void Synchronize()
        {
            // Device changes may be raised on another thread; Invoke runs _Synchronize on the UI
            // thread and blocks the caller until it finishes.
            if (this.InvokeRequired)
            {
                this.Invoke(new SynchronizeDelegate(_Synchronize));
            }
            else
            {
                _Synchronize();
            }
        }

        /// <summary>Syncronize the flags of the quick view with the form</summary>
        private void _Synchronize()
        {
            // Needs UserData set; the lamp and tooltip come first, then the state text with its
            // events, the arrow, background and the capability flags for the menu.
            if (m_userData.Device != null)
            {
                SetPhoneState(m_userData.PhoneState, m_userData.ForwardState, m_userData.NomadicActivated);
                SetDestinationState(m_userData.DestinationState, m_userData.ForwardState);
                SetCallDirection(m_userData.CallDirection);
                SetCallOrigin(m_userData.CallOrigin);
                menuSettings.Enabled = m_userData.SettingsCapability;
                menuCall.Enabled = m_userData.CallCapability;
                menuDeflect.Enabled = m_userData.DeflectCapability;
                // Pickup enabling from here can still be turned off by contextMenu_Popup while a
                // call is waiting or notified.
                menuPickup.Enabled = m_userData.PickupCapability;
                menuTransferVMB.Enabled = m_userData.TransferVMBCapability;
            }
        }

        /// <summary>Event handler for device change</summary>
        private void Device_ChangeEvent(object sender, EventArgs e)
        {
            Synchronize();
            // Hidden cards are synchronized but not repainted.
            if (this.Visible)
                ControlRefresh(this);
        }

        /// <summary>ControlRefresh delegate</summary>
        [ComVisible(false)]
        private delegate void DelegateControlRefresh(System.Windows.Forms.Control crtl);
        /// <summary>
        /// Marshals onto the thread of the given control, then repaints this card.
        /// </summary>
        private void ControlRefresh(System.Windows.Forms.Control ctrl)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new DelegateControlRefresh(ControlRefresh), new object[] { ctrl });
            }
            else
            {
                this.Refresh();
            }
        }

        /// <summary>The delegate used to synchronize the control from another thread</summary>
        [ComVisible(false)]
        private delegate void SynchronizeDelegate();

        private void pictureBoxHome_Click(object sender, System.EventArgs e)
        {
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Call clicked on home phone number, user: " + this.m_Name.Text);
            // Raises ConsultationCall with the home number and no names; an empty number does
            // nothing.
            if (HomePhone.Length != 0) this.DeflectTransfer(HomePhone);
        }

        private void pictureBoxMobile_Click(object sender, System.EventArgs e)
        {
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Call clicked on mobile phone number, user: " + this.m_Name.Text);
            // Raises ConsultationCall with the mobile number and no names; an empty number does
            // nothing.
            if (MobilePhone.Length != 0) this.DeflectTransfer(MobilePhone);
        }

        private void SwapView_Click(object sender, System.EventArgs e)
        {
            // Toggles through the FullView setter, which picks the layout from CardSize and the
            // button image from the synchronized and preferred flags.
            this.FullView = !FullView;
            if (mChangedView != null)
            {
                ChangedViewEventArgs args = new ChangedViewEventArgs(false);
                mChangedView(this, args);
            }
        }


        private void menuDeflect_Click(object sender, System.EventArgs e)
        {
            // Needs at least one call on the local extension; sends the user's number with the
            // "dt:" prefix.
            if (menuDeflect.Enabled == true && this.LocalExt.CallItems.Count > 0)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Clicked deflect/transfer to user: " + this.m_Name.Text);
                this.DeflectTransfer(true);
            }
        }

        private void contextMenu_Popup(object sender, System.EventArgs e)
        {
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Opening context menu");
            // Deflect and transfer to voice mail need a current call; mail-to needs an address.
            if (this.LocalExt.CallItems.Count == 0)
            {
                menuDeflect.Enabled = false;
                menuTransferVMB.Enabled = false;
            }
            else
            {
                menuDeflect.Enabled = true;
                menuTransferVMB.Enabled = true;
            }
            if (this.Mail.Length != 0)
                menuMailTo.Enabled = true;
            else
                menuMailTo.Enabled = false;

            // A waiting or notified call disables pickup; otherwise pickup keeps the state set by
            // _Synchronize.
            foreach (AocDial.CallItem I in m_LocalExt.CallItems)
            {
                if (I.State == AocDial.CallItem.aocCallStates.eCallState_Waiting || I.State == AocDial.CallItem.aocCallStates.eCallState_Notified)
                {
                    menuPickup.Enabled = false;
                    break;
                }
            }

            if (this.Group.Length != 0)
                menuRemoveFromGroup.Enabled = true;
            else
                menuRemoveFromGroup.Enabled = false;

            // Rebuilt on every opening: the card's current team appears checked with no handler,
            // every other team moves the card through menuGroupItem_Click.
            if (this.ParentForm is vellaTra.BlfForm)
            {
                BlfForm BF = this.ParentForm as BlfForm;
                menuAddToGroup.MenuItems.Clear();
                if (BF.GroupList().Count != 0)
                {
                    menuAddToGroup.Enabled = true;
                    foreach (string strItem in BF.GroupList())
                    {
                        if (strItem.Equals(this.Group))
                        {
                            MenuItem mItem = new MenuItem(strItem);
                            mItem.Checked = true;
                            menuAddToGroup.MenuItems.Add(mItem);
                        }
                        else
                        {
                            menuAddToGroup.MenuItems.Add(new MenuItem(strItem, new System.EventHandler(menuGroupItem_Click)));
                        }
                    }
                }
                else
                    menuAddToGroup.Enabled = false;
            }

            if (this.Group.Length != 0)
                menuRemoveFromGroup.Enabled = true;
            else
                menuRemoveFromGroup.Enabled = false;

        }

        private void menuTransferVMB_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Needs a current call; the voice-mail number is the Edn on a local site or the
                // phone book number elsewhere.
                if (this.LocalExt.CallItems.Count > 0)
                {
                    bool bAsk = true;
                    string strVMB = m_userData.Device.Number;

                    // Local sites use the EDN, the others use the phonebook number
                    if (m_userData.Device.Site.Location == AocDial.Supervision.SiteLocation.LOCAL)
                    {
                        strVMB = Edn;
                    }
                    else
                    {
                        strVMB = GetPhoneBookNumber();
                        if (strVMB == string.Empty)
                        {
                            DisplayPhonebookError();
                        }
                    }

                    if (strVMB != string.Empty)
                    {
                        string szCurrentCall = this.LocalExt.CallItems.CurrentCallEntryID;

                        // A null current call entry skips the transfer without a log entry.
                        if (szCurrentCall != null)
                        {
                            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " transfering call to VMB");
                            // Blind transfer of the current call; bAsk is passed by reference, set
                            // to true beforehand.
                            this.LocalExt.CallItems[szCurrentCall].BlindTransfer(ref strVMB, ref bAsk);
                            // Subscribers get the local extension address and the destination that
                            // was dialled.
                            if (mTransferEvent != null)
                                mTransferEvent(this, this.LocalExt.Address, strVMB);
                        }
                    }
                    else
                    {
                        BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.UserAction, this.ToString() + " Unable to transfer: no valid Destination");
                    }
                }
                else
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.UserAction, this.ToString() + " Unable to transfer: no valid CurrentCallID");
                }
            }
            catch (System.Exception pe)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " " + pe.Message);
            }
        }

        private void menuPickup_Click(object sender, System.EventArgs e)
        {
            if (menuPickup.Enabled == true)
            {
                // A local copy is passed by reference so the call cannot change the card's Edn.
                string EDN = this.Edn;
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Picking up " + EDN);
                // Picks up the call ringing at this user's Edn through the local extension.
                this.LocalExt.CallItems.Pickup(ref EDN);
            }
        }

        private void menuMailTo_Click(object sender, System.EventArgs e)
        {
            if (Mail.Length != 0)
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Clicked send mail to: " + this.m_Name.Text);
                string szMailto = "mailto:";
                szMailto += Mail;
                try
                {
                    // The "mailto:" URI is handed to the shell, which opens the default mail
                    // handler; failures are logged.
                    System.Diagnostics.Process.Start(szMailto);
                }
                catch (System.Exception pe)
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.Exception, this.ToString() + " " + pe.Message);
                }

            }
            else
            {                
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.UserAction, this.ToString() + " Clicked send mail to: " + this.m_Name.Text + " no valid mail address");
            }
        }

        private void panel2_SystemColorsChanged(object sender, System.EventArgs e)
        {
            // Only recomputes the colour; panel2 takes it on the next Init.
            SetDefaultColor();
        }

        private void m_PCX_Click(object sender, System.EventArgs e)
        {
            bool bFound = false;
            AocDial.Supervision.Site Site = null;
            BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " opening SiteProperties form");

            bool bCreate = false;
            if (((BlfForm)this.ParentForm).m_SiteProps == null)
            {
                bCreate = true;
            }
            else if (((BlfForm)this.ParentForm).m_SiteProps.IsDisposed)
            {
                bCreate = true;
            }

            if (bCreate)
            {
                ((BlfForm)this.ParentForm).m_SiteProps = new SiteProperties();

                SiteProperties SiteProperties = ((BlfForm)this.ParentForm).m_SiteProps;
                IEnumerator myEnumerator = ((BlfForm)this.ParentForm).Session.Supervision.PbxList.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    Site = (Site)myEnumerator.Current;
                    if (Site.GUID == SiteGuid)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound)
                {
                    SiteProperties.Guid = Site.GUID;
                    SiteProperties.SiteName = Site.Name;
                    SiteProperties.IPAddress = Site.IPAddress;
                    if (this.ParentForm != null)
                    {
                        SiteProperties.Profile = ((BlfForm)this.ParentForm).Profile;
                    }
                    else
                    {
                        SiteProperties.Profile = (int)BlfForm.eProfile.Team;
                    }

                    SiteProperties.PbxNameChanged += new SitePropertiesChangedEventHandler(SiteProps_PbxNameChanged);
                    SiteProperties.Show();
                }
                else
                {
                    BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.UserAction, this.ToString() + " Site does not exist in PbxEnum list: " + PcxSite);
                }
            }
            else
            {
                BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.DEBUG, AocCommon.Category.UserAction, this.ToString() + " Site Properties form already displayed");
                ((BlfForm)this.ParentForm).m_SiteProps.BringToFront();
            }
        }

        private void UserControl_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            // A move-capable target keeps the default cursors; any other shows the "No" cursor.
            e.UseDefaultCursors = true;
            if ((e.Effect & System.Windows.Forms.DragDropEffects.Move) != System.Windows.Forms.DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.No;
            }
        }

        /// <summary>
        /// Arms a drag with a box of the system drag size centred on the press point. MouseMove
        /// starts DoDragDrop with the card once the pointer leaves the box; MouseUp disarms it.
        /// </summary>
        private void m_Status_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                System.Drawing.Size dragSize = SystemInformation.DragSize;
                // Example: with a 4 by 4 drag size, a press at (10, 10) arms the box (8, 8, 4, 4);
                // a move to x = 12 falls outside it and starts the drag.
                m_dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                // Other buttons disarm the drag, so a right-click can open the menu without
                // dragging.
                m_dragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        private void m_Status_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Releasing the button ends any armed drag without moving the card.
            m_dragBoxFromMouseDown = Rectangle.Empty;
        }

        private void m_Status_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Drag n drop
            if (((e.Button & System.Windows.Forms.MouseButtons.Left)
                == System.Windows.Forms.MouseButtons.Left)
                && m_dragBoxFromMouseDown != Rectangle.Empty
                && !m_dragBoxFromMouseDown.Contains(e.X, e.Y))
            {
                // Captured at drag start and subtracted from the cursor position while the drag
                // runs.
                m_screenOffset = SystemInformation.WorkingArea.Location;
                DoDragDrop(this, DragDropEffects.Move);
            }

        }

        /// <summary>
        /// Wired to both the lamp and the card; only the card's own event, where the sender is a
        /// UserControl, acts. The drag is cancelled once the cursor, offset by the working-area
        /// origin, leaves the parent form's desktop bounds.
        /// </summary>
        private void m_Status_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
        {
            UserControl UC = sender as UserControl;
            if (UC != null)
            {
                System.Windows.Forms.Form TF = UC.FindForm();
                if (((Control.MousePosition.X - m_screenOffset.X) < TF.DesktopBounds.Left)
                || ((Control.MousePosition.X - m_screenOffset.X) > TF.DesktopBounds.Right)
                || ((Control.MousePosition.Y - m_screenOffset.Y) < TF.DesktopBounds.Top)
                || ((Control.MousePosition.Y - m_screenOffset.Y) > TF.DesktopBounds.Bottom))
                {
                    // Example: with origin (0, 0) and form bounds from 100 to 400 horizontally, a
                    // cursor at x = 420 cancels the drag.
                    e.Action = System.Windows.Forms.DragAction.Cancel;
                }

            }
        }

        private void SiteProps_PbxNameChanged(object sender, SitePropertiesChangedEventArgs e)
        {
            ((BlfForm)this.ParentForm).UpdateSiteName(e);
        }

        private void menuIsAssistant_Click(object sender, System.EventArgs e)
        {
            // Toggles through the property so AssistantChanging subscribers may veto.
            this.IsAssistant = !m_bIsAssistant;
        }

        // OCX registration methods
        [ComVisible(false)]
        public delegate void DelegateControlCursor(System.Windows.Forms.Control ctrl, System.Windows.Forms.Cursor cursor);

        /// <summary>
        /// Run during COM registration: adds Control, MiscStatus, TypeLib and Version subkeys under
        /// HKEY_CLASSES_ROOT\CLSID\{class GUID}.
        /// </summary>
        [ComRegisterFunctionAttribute]
        static void ComRegister(Type t)
        {
            // Get the CLSID key.
            string keyName = @"CLSID\" + t.GUID.ToString("B");
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(keyName, true))
            {
                // Create the Control, MiscStatus, TypeLib, and Version subkeys.
                key.CreateSubKey("Control").Close();
                using (RegistryKey misc = key.CreateSubKey("MiscStatus"))
                {
                    // OLEMISC_INVISIBLEATRUNTIME + OLEMISC_ACTIVATEWHENVISIBLE +
                    // OLEMISC_SETCLIENTSITEFIRST + OLEMISC_RECOMPOSEONRESIZE
                    misc.SetValue("", "131457");
                }

                using (RegistryKey typeLib = key.CreateSubKey("TypeLib"))
                {
                    Guid tlid = Marshal.GetTypeLibGuidForAssembly(t.Assembly);
                    typeLib.SetValue("", tlid.ToString("B"));
                }

                using (RegistryKey version = key.CreateSubKey("Version"))
                {
                    Version v = t.Assembly.GetName().Version;
                    // Only major and minor are written; an assembly version 2.3.x.y gives "2.3".
                    string formattedVersion = string.Format("{0}.{1}", v.Major, v.Minor);

                    // the version numbers should not be zero-based
                    if (formattedVersion == "0.0")
                    {
                        formattedVersion = "1.0";
                    }

                    version.SetValue("", formattedVersion);
                }
            }
        }

        /// <summary>
        /// Run during COM unregistration; it deletes the class's whole CLSID subtree, including the
        /// subkeys written above.
        /// </summary>
        [ComUnregisterFunctionAttribute]
        static void ComUnregister(Type t)
        {
            // Get the CLSID key.
            string keyName = @"CLSID\" + t.GUID.ToString("B");
            Registry.ClassesRoot.DeleteSubKeyTree(keyName);
        }
        #endregion

        /// <summary>
        /// The setter only stores the flag; the red line appears or disappears on the next paint.
        /// </summary>
        bool m_Highlight = false;
        public bool Highlight
        {
            get { return m_Highlight; }
            set { m_Highlight = value; }
        }

        /// <summary>The user control</summary>
        private void UserControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Draws a red line at panel2's right edge, x = 148, from y 0 to 19, beside the header.
            if (m_Highlight == true)
            {
                using (Graphics g = this.CreateGraphics())
                using (Pen pen = new Pen(Color.Red, 1))
                    g.DrawLine(pen, this.panel2.Location.X + this.panel2.Width, this.panel2.Location.Y, this.panel2.Location.X + this.panel2.Width, this.panel2.Location.Y + this.panel2.Height - 1);
            }
        }

        /// <summary>
        /// Moves the card to the chosen team only when that team exists and differs from the
        /// current one, then enables removal.
        /// </summary>
        private void menuGroupItem_Click(object sender, System.EventArgs e)
        {
            if (this.ParentForm is vellaTra.BlfForm)
            {
                BlfForm BF = this.ParentForm as BlfForm;
                if (sender is MenuItem)
                {
                    MenuItem mItem = sender as MenuItem;
                    if (BF.GroupList().Contains(mItem.Text) && !mItem.Text.Equals(this.Group))
                    {
                        BF.ChangeTeam(this, mItem.Text);
                        if (menuRemoveFromGroup.Enabled == false)
                            menuRemoveFromGroup.Enabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Empty team name takes the card out of any team; removal is then disabled until a team is
        /// chosen.
        /// </summary>
        void menuRemoveFromGroup_Click(object sender, System.EventArgs e)
        {
            if (this.ParentForm is vellaTra.BlfForm)
            {
                BlfForm BF = this.ParentForm as BlfForm;
                BF.ChangeTeam(this, string.Empty);
                if (menuRemoveFromGroup.Enabled == true)
                    menuRemoveFromGroup.Enabled = false;
            }
        }

        private void SetCursor( System.Windows.Forms.Control ctrl, System.Windows.Forms.Cursor cursor)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new DelegateControlCursor(_SetCursor), new object[] { ctrl, cursor });
            }
            else
            {
                this._SetCursor(ctrl, cursor);
            }
        }

        private void _SetCursor( System.Windows.Forms.Control ctrl, System.Windows.Forms.Cursor cursor)
        {
            ctrl.Cursor = cursor;
        }

        /// <summary>Event handler for the transfer to voice mail item</summary>
        private void pictureBox3_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Acts on a left release whose point, in the sender's coordinates, lies within
            // pictureBoxOther's client rectangle; all these icons are 16 by 16, so releasing after
            // sliding off the icon does nothing. This one starts the transfer to voice mail.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.menuTransferVMB_Click(sender, e);
        }

        private void pictureBoxMail_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; opens the mail client when an address is known.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.menuMailTo_Click(sender, e);
        }

        private void pictureBoxOffice2_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; sends the office number to ConsultationCall subscribers.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.pictureBoxOffice2_Click(sender, e);
        }

        private void pictureBoxHome_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; sends the home number to ConsultationCall subscribers.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.pictureBoxHome_Click(sender, e);
        }

        private void pictureBoxMobile_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; sends the mobile number to ConsultationCall subscribers.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.pictureBoxMobile_Click(sender, e);
        }

        private void pictureBoxOther_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; sends the other number to ConsultationCall subscribers.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.pictureBoxOther_Click(sender, e);
        }
        private void pictureBox4_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same release test; opens the properties dialog on its default tab.
            if (e.Button == MouseButtons.Left)
                if (pictureBoxOther.ClientRectangle.Contains(new Point(e.X, e.Y)))
                    this.menuItem4_Click(sender, e);
        }
    }
}
