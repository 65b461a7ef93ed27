/*
 * Builds and drives the right-click menu of a site filter list, with properties, add site, remove
 * site and update actions. When the menu pops up, items are enabled based on the selected entry,
 * whether the matching site is local, and whether the parent form's profile is administrator.
 * Properties opens one site-properties window held on the parent form, or brings it to the front.
 * Add keeps a single add window alive until it closes. Remove and update first ask for an
 * administrator login, then run their work on a background thread that logs the administrator out
 * afterwards.
 */
namespace vellaTra {
	// ================================================================================
	// SiteFilterControl : Manage the site context menu
	// ================================================================================
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using AocCommon;
	using AocDial.Supervision;
	using static vellaTra.cLocalizeBlf;
	
	[ComVisible(false)]
	public class SiteFilterControl : FilterControl {
		// ========================================
		// Private Members
		// ========================================
		private System.Windows.Forms.ContextMenu contextSiteMenu;
		private System.Windows.Forms.MenuItem menuSiteProperties;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuAddSite;
		private System.Windows.Forms.MenuItem menuRemoveSite;
		private System.Windows.Forms.MenuItem menuUpdate;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Holds the open add-site window so that only one exists at a time; its Closed handler
		/// resets this to null, so the next click creates a fresh window.
		/// </summary>
		private AddSiteForm m_AddSite = null;
		/// <summary>
		/// Site captured when remove was clicked; the removal thread reads it after the
		/// administrator logs in, instead of resolving the current selection again.
		/// </summary>
		private Site m_RemoveSite = null;

		// ========================================
		// Constructor/Destructor
		// ========================================
		public SiteFilterControl() {
			InitializeComponent();
			// Runs after InitializeComponent so that the menu items already exist when their
			// number-prefixed texts are localized.
			Localizer.LocalizeMenu(contextSiteMenu);

			OwnerDrawnMode = true;
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.contextSiteMenu = new System.Windows.Forms.ContextMenu();
			this.menuSiteProperties = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuAddSite = new System.Windows.Forms.MenuItem();
			this.menuRemoveSite = new System.Windows.Forms.MenuItem();
			this.menuUpdate = new System.Windows.Forms.MenuItem();
			// 
			// contextSiteMenu
			// 
			this.contextSiteMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuSiteProperties,
				this.menuItem7,
				this.menuAddSite,
				this.menuRemoveSite,
				this.menuUpdate});
			this.contextSiteMenu.Popup += new EventHandler(contextSiteMenu_Popup);
			// 
			// menuSiteProperties
			// 
			this.menuSiteProperties.Index = 0;
			this.menuSiteProperties.Text = "2250=Properties...";
			this.menuSiteProperties.Click += new System.EventHandler(this.menuSiteProperties_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 1;
			this.menuItem7.Text = "-";
			// 
			// menuAddSite
			// 
			this.menuAddSite.Index = 2;
			this.menuAddSite.Text = "2251=Add Site...";
			this.menuAddSite.Click += new System.EventHandler(this.menuAddSite_Click);
			// 
			// menuRemoveSite
			// 
			this.menuRemoveSite.Index = 3;
			this.menuRemoveSite.Text = "2252=Remove Site";
			this.menuRemoveSite.Click += new System.EventHandler(this.menuRemoveSite_Click);
			// 
			// menuUpdate
			// 
			this.menuUpdate.Index = 4;
			this.menuUpdate.Text = "1050=Update";
			this.menuUpdate.Click += new System.EventHandler(this.menuUpdate_Click);
			// 
			// SiteFilterControl
			// 
			this.Name = "SiteFilterControl";
			this.ContextMenu = this.contextSiteMenu;
			this.Size = new System.Drawing.Size(40, 388);
		}
		#endregion
		
		// ========================================
		// Event Handlers
		// ========================================
		private void contextSiteMenu_Popup(object sender, System.EventArgs e) {
			// An empty selection disables properties and remove. Otherwise properties is enabled,
			// and remove is enabled only when the selection resolves to a site whose location is
			// LOCAL.
			if(SelectedItem != string.Empty) {
				Site	pcxsite;

				pcxsite = this.GetCurrentSite();
				// Reset to disabled first, so a site that is not found or is not local leaves
				// remove off.
				this.menuRemoveSite.Enabled = false;
				if(pcxsite!=null) { 
					if(pcxsite.Location == SiteLocation.LOCAL)
						this.menuRemoveSite.Enabled = true;
				}	
				this.menuSiteProperties.Enabled = true;	
			}
			else {
				this.menuSiteProperties.Enabled = false;	
				this.menuRemoveSite.Enabled = false;	
			}

			// user is not an administrator
			if(((BlfForm)ParentForm).Profile != UserProfile.ADMIN) {
				// A non-admin profile overrides the selection checks above and disables remove,
				// add and update. The admin branch leaves remove as the selection logic set it.
				this.menuRemoveSite.Enabled = false;	
				this.menuAddSite.Enabled = false;	
				this.menuUpdate.Enabled = false;	
			}
			else {
				this.menuAddSite.Enabled = true;	
				this.menuUpdate.Enabled = true;	
			}
		}

		private void menuSiteProperties_Click(object sender, System.EventArgs e) {
			string				guid = string.Empty;
			bool				found = false;
			Site				pcxsite = null;

			// Resolves the site in two steps. The selected text is matched against PcxSite in the
			// parent's m_UserArray to get a site GUID, then that GUID is looked up in the
			// supervision PBX list.
			foreach(UserControl user in ((BlfForm) ParentForm).m_UserArray) {
				if(user.PcxSite == SelectedItem) {
					guid = user.SiteGuid;
					break;
				}
			}
			if(guid != string.Empty) {
				foreach(Site siteItem in ((BlfForm) ParentForm).Session.Supervision.PbxList) {
					// Assigned before the comparison, so after the loop this holds the last entry
					// even when nothing matched; only found decides whether it is used.
					pcxsite = siteItem;
					if(pcxsite.GUID == guid) {
						found = true;
						break;
					}
				}
			}
			if(found==true) {
				bool	createForm = false;
				// The stored window is reused unless it is null or disposed. Only a new window is
				// filled from the site and hooked to PbxNameChanged; an existing one is just
				// brought to the front, even if it shows another site.
				if (((BlfForm) ParentForm).m_SiteProps == null) createForm = true;
				else { if (((BlfForm) ParentForm).m_SiteProps.IsDisposed) createForm = true; }

				if (createForm == true) {
					BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " opening SiteProperties form");
					((BlfForm) ParentForm).m_SiteProps = new SiteProperties();
					((BlfForm) ParentForm).m_SiteProps.Guid = pcxsite.GUID;
					((BlfForm) ParentForm).m_SiteProps.SiteName = pcxsite.Name;
					((BlfForm) ParentForm).m_SiteProps.IPAddress = pcxsite.IPAddress;
					if(ParentForm != null)
						((BlfForm) ParentForm).m_SiteProps.Profile = ((BlfForm) ParentForm).Profile;
					else ((BlfForm) ParentForm).m_SiteProps.Profile = UserProfile.SUPERVISOR;
					((BlfForm) ParentForm).m_SiteProps.PbxNameChanged += new SitePropertiesChangedEventHandler(SiteProps_PbxChanged);
					((BlfForm) ParentForm).m_SiteProps.Show();
				}
				else {
					BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Site Properties form already displayed");
					((BlfForm) ParentForm).m_SiteProps.BringToFront();
				}
			}
			else BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.ERROR, Category.CSCAPIFORM, this.ToString() + " Site does not exist in PbxEnum list: " + SelectedItem);
		}
		
		private void menuAddSite_Click(object sender, System.EventArgs e) {
			if(m_AddSite == null) {
				m_AddSite = new AddSiteForm();
				m_AddSite.Closed += new EventHandler(m_AddSite_Closed);
				m_AddSite.Show();	
			}
			else {
				m_AddSite.BringToFront();
			}

		}

		private void menuRemoveSite_Click(object sender, System.EventArgs e) {
			Site	pcxsite = null;

			BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Removing site: " + SelectedItem);

			// Resolves the site by name or IP through GetCurrentSite, unlike properties, which
			// goes through the user array GUID.
			pcxsite = this.GetCurrentSite();
			if(pcxsite!=null) { 
				OperatorPassword	PasswordForm = new OperatorPassword();

				m_RemoveSite = pcxsite;

				// The removal itself starts from the AdminLogged handler, not here.
				PasswordForm.AdminLogged += new EventHandler(PasswordForm_AdminLogged);
				PasswordForm.LoginAdmin();
			}
			else BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.ERROR, Category.CSCAPIFORM, this.ToString() + " Site does not exist in PbxEnum list: " + SelectedItem);
		}

		private void menuUpdate_Click(object sender, System.EventArgs e) {
			BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Updating multi-site configuration");
			OperatorPassword	PasswordForm = new OperatorPassword();

			PasswordForm.AdminLogged += new EventHandler(AdminLogged_Update);
			PasswordForm.LoginAdmin();
		}

		private void m_AddSite_Closed(object sender, System.EventArgs e) {
			m_AddSite = null;
		}

		private void PasswordForm_AdminLogged(object sender, System.EventArgs e) {
			System.Threading.Thread	thread;
			// Removal runs on its own thread, on the site that the menu was opened for.
			thread = new System.Threading.Thread(new System.Threading.ThreadStart(RemoveNodeThreadProc));
			thread.Start();
		}

		/// <summary>
		/// Forwards name changes raised by the properties window to the parent form's
		/// UpdateSiteName.
		/// </summary>
		internal void SiteProps_PbxChanged(object sender, SitePropertiesChangedEventArgs e) {
			((BlfForm) ParentForm).UpdateSiteName(e);
		}
		private void AdminLogged_Update(object sender, System.EventArgs e) {
			System.Threading.Thread	thread;
			thread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateNetworkThreadProc));
			thread.Start();
		}

		// ========================================
		// Methods
		// ========================================
		private void UpdateNetworkThreadProc() {
			// Runs on a worker thread after administrator login. It reads the global network
			// properties and commits them only if the read succeeded, so nReturn ends up holding
			// the failing step's code or success. The administrator is logged out in both cases
			// before the result dialog is shown.
			Message Msg;
			int nReturn;
			AocCS.CSNetwork	csNetwork;

			BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Reading Network Properties");
			nReturn = BlfForm.m_CentralServices.GetNetworkGlobalProperties(out csNetwork);
			if(nReturn == ErrorReturnCode.SV_SUCCESS) {
				BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Updating Network Properties");
				nReturn = BlfForm.m_CentralServices.CommitNetworkGlobalProperties();
			}
			BlfForm.m_CentralServices.LogoutAdmin();
			if(nReturn != ErrorReturnCode.SV_SUCCESS) {
				// On failure the text comes from the error code; on success a localized completion
				// text is shown with the info icon cleared.
				Msg = new Message(cErrorMessage.GetErrorMessageFromCode(nReturn), Localizer.GetString("1050=Update"));
				Msg.ShowDialog();
				BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.ERROR, Category.CSCAPIFORM, this.ToString() + " Error while updating network");
			}
			else {
				Msg = new Message(Localizer.GetString("2372=Operation completed successfully."), Localizer.GetString("1050=Update"));
				Msg.InfoIcon = null;
				Msg.ShowDialog();
				BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Network update Successfull ");
			}

		}

		private void RemoveNodeThreadProc() {
			Message		Msg;
			int			nReturn;
			Site		pcxsite = null;

			// Uses the site saved at click time, disconnecting it before its node is deleted
			// through central services. Logout follows whatever the delete returns. The failure
			// text reads the current SelectedItem rather than the saved site's name.
			pcxsite = m_RemoveSite;
			if(pcxsite != null) {
				BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.DEBUG, Category.CSCAPIFORM, this.ToString() + " Remove site " + pcxsite.GUID );
				pcxsite.Disconnect();
				nReturn = BlfForm.m_CentralServices.DeleteNode(pcxsite.GUID);
				if(nReturn != ErrorReturnCode.SV_SUCCESS) {
					Msg = new Message(cErrorMessage.GetErrorMessageFromCode(nReturn), Localizer.GetString("2253=Unable to remove site:") + " " + SelectedItem);
					Msg.ShowDialog();
					BlfForm.m_GLog.Add(Assembly.CSCAPIFORM, Severity.ERROR, Category.CSCAPIFORM, this.ToString() + " Unable to remove site: " + SelectedItem);
				}
				BlfForm.m_CentralServices.LogoutAdmin();
			}
		}

		private Site GetCurrentSite() {
			Site	pcxsite = null;

			if(SelectedItem != string.Empty) {
				bool siteFound = false;
				foreach(Site temp in ((BlfForm) ParentForm).Session.Supervision.PbxList) {
					if((temp.Name.Length != 0) && (temp.Name == SelectedItem)){
						pcxsite = temp;
						siteFound = true;
						break;
					}
					if((siteFound == false) && (temp.IPAddress.Length != 0) && (temp.IPAddress == SelectedItem)) {
						pcxsite = temp;
						break;
					}
				}
			}

			return pcxsite;
		}
	}
}
