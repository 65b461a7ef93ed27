/*
 * Shows phonebook synchronization progress: one row per site keyed by GUID, a timestamped log box,
 * and a popup with a site's accumulated info text. Toolbar and menu handlers run status retrieval,
 * synchronization or XML export on new threads. Each run clears the site list, gets a fresh
 * synchronizer from the central services object, subscribes to its global and per-site events and
 * then runs the operation. Calls coming from those threads re-run themselves on the form's thread
 * through synchronous Invoke before touching controls. A shared busy flag makes a request that
 * arrives while another is running do nothing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AocCS;

namespace vellaTra
{
	/// <summary>
	/// Keeps the form hidden from COM clients even when the assembly is COM-visible.
	/// </summary>
	[ComVisible( false )]
	public class FormSyncProgress
		: Form
	{
		/// <summary>
		/// Parameters in the same order as AddSite, so Invoke can re-call AddSite with the argument
		/// array built there.
		/// </summary>
		private delegate void AddSiteDelegate( string szGuid, string szName,int iStatus,string szSyncInfo );

		/// <summary>
		/// Same signature as AddLog, so AddLog can marshal itself onto the UI thread as AddSite does.
		/// </summary>
		private delegate void LogDelegate( string szText );

		/// <summary>
		/// Set by InitializeSynchro, StartSynchro, StartGetUsers and StartFakeSynchro for the
		/// length of their work and cleared on success or exception; Quit and Export are ignored
		/// while it is set.
		/// </summary>
		private bool              	m_bWorkingInProgress      = false;
		private Hashtable         	m_SiteMap;		// key:GUID,value:SiteStatusComponent. map all sites displayed in the list
		private CaocCentralServices m_AocCS;          // interface to aocCentralServices library
		private CSPhoneBookSynchronizer m_PbkSynchronizer;	// phonebook synchronizer
		/// <summary>
		/// Zero here and otherwise changed only through SiteCount; the rows actually listed are
		/// counted by m_SiteMap and the flow panel.
		/// </summary>
		private int              	m_SiteCount;    // number of current site in the list
		/// <summary>
		/// Written on the form's thread by the Export menu item before the export thread starts,
		/// then read by StartXmlExportation on that thread.
		/// </summary>
		private string				m_strFileName;
		/// <summary>
		/// A single popup reused for every site; it is hidden on activation and on closing and
		/// disposed with the form.
		/// </summary>
		private FormInfoPopup		m_FormInfoPopup;
		
		/// <summary>
		/// The central services object is kept for the form's lifetime: each run gets a new
		/// synchronizer from it, and it commits the global properties when a synchronization
		/// finishes.
		/// </summary>
		public FormSyncProgress( CaocCentralServices aocCS )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			m_SiteCount=0;
			m_SiteMap=new Hashtable();
			m_FormInfoPopup=new FormInfoPopup();
			m_AocCS=aocCS;
		}
		
		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
                // The popup is not part of the components container, so it has to be disposed here
                // explicitly.
                m_FormInfoPopup.Dispose();
            }
            base.Dispose( disposing );
        }
		
		/// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSyncProgress));
            groupBox = new System.Windows.Forms.GroupBox();
            panel = new System.Windows.Forms.Panel();
            flowLayoutControl = new FlowLayout.FlowLayoutPanel();
            textBoxLog = new System.Windows.Forms.TextBox();
            toolBarSync = new System.Windows.Forms.ToolBar();
            toolBarButtonStatus = new System.Windows.Forms.ToolBarButton();
            toolBarButtonSynch = new System.Windows.Forms.ToolBarButton();
            toolBarButtonSep = new System.Windows.Forms.ToolBarButton();
            toolBarButtonSettings = new System.Windows.Forms.ToolBarButton();
            imageListToolBar = new System.Windows.Forms.ImageList(this.components);
            imageListGeneral = new System.Windows.Forms.ImageList(this.components);
            statusBar = new System.Windows.Forms.StatusBar();
            mainMenu = new System.Windows.Forms.MainMenu();
            menuItemFile = new System.Windows.Forms.MenuItem();
            menuItemImport = new System.Windows.Forms.MenuItem();
            menuItemExport = new System.Windows.Forms.MenuItem();
            menuItemQuit = new System.Windows.Forms.MenuItem();
            menuItemSynchro = new System.Windows.Forms.MenuItem();
            menuItemGetStatus = new System.Windows.Forms.MenuItem();
            menuItemStartSynchro = new System.Windows.Forms.MenuItem();
            menuItemQuestMark = new System.Windows.Forms.MenuItem();
            menuItemHelp = new System.Windows.Forms.MenuItem();
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox.SuspendLayout();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox.Controls.Add(this.panel);
            this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.groupBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox.Location = new System.Drawing.Point(8, 32);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(344, 200);
            this.groupBox.TabIndex = 1;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Site List";
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.Controls.Add(this.flowLayoutControl);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(3, 16);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(338, 181);
            this.panel.TabIndex = 0;
            // 
            // flowLayoutControl
            // 
            this.flowLayoutControl.AutoScroll = true;
            this.flowLayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutControl.LayoutStyle = FlowLayout.LayoutStyle.FlowLayout;
            this.flowLayoutControl.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutControl.Name = "flowLayoutControl";
            this.flowLayoutControl.Size = new System.Drawing.Size(338, 181);
            this.flowLayoutControl.TabIndex = 0;
            // 
            // textBoxLog
            // 
            this.textBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.textBoxLog.Location = new System.Drawing.Point(8, 240);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(344, 96);
            this.textBoxLog.TabIndex = 2;
            this.textBoxLog.Text = "";
            // 
            // toolBarSync
            // 
            this.toolBarSync.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBarSync.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.toolBarButtonStatus,
																							this.toolBarButtonSynch,
																							this.toolBarButtonSep,
																							this.toolBarButtonSettings});
            this.toolBarSync.ButtonSize = new System.Drawing.Size(16, 16);
            this.toolBarSync.DropDownArrows = true;
            this.toolBarSync.ImageList = this.imageListToolBar;
            this.toolBarSync.Location = new System.Drawing.Point(0, 0);
            this.toolBarSync.Name = "toolBarSync";
            this.toolBarSync.ShowToolTips = true;
            this.toolBarSync.Size = new System.Drawing.Size(360, 28);
            this.toolBarSync.TabIndex = 3;
            this.toolBarSync.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBarSync_ButtonClick);
            // 
            // toolBarButtonStatus
            // 
            this.toolBarButtonStatus.ImageIndex = 0;
            this.toolBarButtonStatus.ToolTipText = "Get Synchronization Status";
            // 
            // toolBarButtonSynch
            // 
            this.toolBarButtonSynch.ImageIndex = 1;
            this.toolBarButtonSynch.ToolTipText = "Start Synchronization";
            // 
            // toolBarButtonSep
            // 
            this.toolBarButtonSep.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonSettings
            // 
            this.toolBarButtonSettings.ImageIndex = 2;
            this.toolBarButtonSettings.ToolTipText = "Settings";
            // 
            // imageListToolBar
            // 
            this.imageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBar.ImageStream")));
            this.imageListToolBar.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imageListGeneral
            // 
            this.imageListGeneral.ImageSize = new System.Drawing.Size(1, 43);
            this.imageListGeneral.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListGeneral.ImageStream")));
            this.imageListGeneral.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 339);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(360, 22);
            this.statusBar.TabIndex = 4;
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemFile,
																					 this.menuItemSynchro,
																					 this.menuItemQuestMark});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemImport,
																						 this.menuItemExport,
																						 this.menuItemQuit});
            this.menuItemFile.Text = "File";
            // 
            // menuItemImport
            // 
            this.menuItemImport.Index = 0;
            this.menuItemImport.Text = "Import Phone Book ...";
            this.menuItemImport.Click += new EventHandler(this.menuItemImport_Click);
            // 
            // menuItemExport
            // 
            this.menuItemExport.Index = 1;
            this.menuItemExport.Text = "Export Phone Book ...";
            this.menuItemExport.Click += new EventHandler(this.menuItemExport_Click);
            // 
            // menuItemQuit
            // 
            this.menuItemQuit.Index = 2;
            this.menuItemQuit.Text = "Quit";
            this.menuItemQuit.Click += new EventHandler(this.menuItemQuit_Click);
            // 
            // menuItemSynchro
            // 
            this.menuItemSynchro.Index = 1;
            this.menuItemSynchro.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItemGetStatus,
																							 this.menuItemStartSynchro});
            this.menuItemSynchro.Text = "Synchronization";
            // 
            // menuItemGetStatus
            // 
            this.menuItemGetStatus.Index = 0;
            this.menuItemGetStatus.Text = "Get Status";
            this.menuItemGetStatus.Click += new EventHandler(this.menuItemGetStatus_Click);
            // 
            // menuItemStartSynchro
            // 
            this.menuItemStartSynchro.Index = 1;
            this.menuItemStartSynchro.Text = "Start";
            this.menuItemStartSynchro.Click += new EventHandler(this.menuItemStartSynchro_Click);
            // 
            // menuItemQuestMark
            // 
            this.menuItemQuestMark.Index = 2;
            this.menuItemQuestMark.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.menuItemHelp});
            this.menuItemQuestMark.Text = "?";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 0;
            this.menuItemHelp.Text = "Help";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "*.xml";
            this.saveFileDialog.Filter = "Xml files|*.xml";
            this.saveFileDialog.Title = "Collective Speed Dial Exportation";
            // 
            // FormSyncProgress
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(360, 361);
            this.Controls.Add(this.toolBarSync);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.groupBox);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Menu = this.mainMenu;
            this.Name = "FormSyncProgress";
            this.Text = "PhoneBook Synchronization";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSyncProgress_Closing);
            this.Activated += new System.EventHandler(this.FormSyncProgress_Activated);
            this.groupBox.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		
		public int SiteCount
		{
			get{ return m_SiteCount; }
			set{ m_SiteCount=value; }
		}
		
		public void AddSite( string szGuid, string szName, int iStatus, string szSyncInfo )
		{	
			// If this function is called from a different thread than the one
			// that created the displayed form, we need to call back this
			// function ( AddSite ) from this thread

			if ( this.InvokeRequired )
			{					
				AddSiteDelegate d = new AddSiteDelegate(AddSite);
				// The array order must match the AddSiteDelegate parameters.
				Object[] arguments=new Object[]{szGuid, szName, iStatus, szSyncInfo};
				// Blocks the calling worker until the row exists, so the worker's later status
				// updates for this GUID find it in m_SiteMap.
				this.Invoke(d,arguments);	// invoke syncrhonously
			}
			else
			{
				// The first call for a GUID wins; a later call with the same GUID leaves the
				// existing row's name, status and info unchanged.
				if ( !m_SiteMap.ContainsKey(szGuid) )
				{
					SiteStatusComponent siteComponent = new SiteStatusComponent(szName, szGuid, iStatus, szSyncInfo );
					m_SiteMap.Add(szGuid,siteComponent);
					// Routes the row's info-text event to OnSiteInfoText, which fills and places
					// the popup for this GUID.
					siteComponent.SiteInfoTextEvent+=new SiteInfoTextEventHandler(this.OnSiteInfoText);
					flowLayoutControl.Controls.Add(siteComponent);
				}
			}
		}
		
		public void RemoveAllSiteComponents()
		{
			// Called from the worker threads too: like AddSite, it runs again on the form's thread.
			if ( this.InvokeRequired )
			{
				this.Invoke(new MethodInvoker(RemoveAllSiteComponents));	// invoke synchronously
				return;
			}
			// The count is taken first because each removal shrinks the collection; with 3 rows,
			// RemoveAt(0) runs three times and empties the panel.
			int iCount = flowLayoutControl.Controls.Count;
			for ( int i=0; i<iCount; i++ )
				flowLayoutControl.Controls.RemoveAt(0);
			// Rows are disposed only after they are detached from the panel. Clearing the map then
			// lets AddSite create new rows for the same GUIDs on the next run.
			foreach ( SiteStatusComponent site in m_SiteMap.Values )
				site.Dispose();
			m_SiteMap.Clear();
		}
		
		/// <summary>
		/// Appends the text plus CRLF to the site's info. An unknown GUID is ignored. There is no
		/// Invoke here, so callers must already be on the form's thread, as OnSiteStatusEvent is.
		/// </summary>
		public void UpdateSiteInfomations( string szGuid, string szInfo )
		{
			if ( m_SiteMap.ContainsKey( szGuid ) )
			{
				SiteStatusComponent site = (SiteStatusComponent)m_SiteMap[szGuid];
				site.InfoText=site.InfoText+szInfo+"\r\n";
			}
		}
		
		/// <summary>
		/// Same rule as UpdateSiteInfomations: an unknown GUID is ignored and no thread switch is
		/// made.
		/// </summary>
		public void UpdateSiteStatus( string szGuid, int iStatus )
		{
			if ( m_SiteMap.ContainsKey( szGuid ) )
			{
				SiteStatusComponent site = (SiteStatusComponent)m_SiteMap[szGuid];
				site.SiteStatus=iStatus;
			}
		}

		
		public void AddLog( string szText )
		{
			
			try
			{
				// Called from the worker threads too: like AddSite, it runs again on the form's
				// thread.
				if ( this.InvokeRequired )
				{
					this.Invoke(new LogDelegate(AddLog), new Object[]{szText});	// invoke synchronously
					return;
				}
			
				// Each entry becomes one line such as "14:03:07 250 : text", with the milliseconds
				// after a space, and the whole box text is reassigned.
				this.textBoxLog.Text=this.textBoxLog.Text 		+ System.DateTime.Now.ToString("HH:mm:ss fff") +
						" : " 	+ szText 			+ "\r\n";
						
				// Putting the caret at the end and scrolling to it keeps the newest line in view.
				this.textBoxLog.SelectionStart=this.textBoxLog.TextLength;
				this.textBoxLog.SelectionLength=0;
				this.textBoxLog.ScrollToCaret();
			
			} 
			catch( Exception err )
			{
				// Errors, including a failed Invoke, go only to the console and are not rethrown,
				// so worker threads that log keep running.
				System.Console.WriteLine(err.Message);	
			}
		}
		
		/// <summary>
		/// Drops any previous synchronizer reference and asks the central services for a new one.
		/// It attaches the global and per-site handlers only when one is returned and returns that
		/// call's result code.
		/// </summary>
		private int InitSynchronizer()
		{
			int iRes=0;
			AddLog("Starting Init");
			
			if ( m_PbkSynchronizer != null )
				m_PbkSynchronizer=null;
			
			if ( m_PbkSynchronizer==null )
			{
				AddLog("Get Synchronizer");
				
				// The out value can come back null. Callers here ignore the returned code and test
				// m_PbkSynchronizer instead.
				iRes=m_AocCS.GetPhoneBookSynchronizer(out m_PbkSynchronizer);
				
				if ( m_PbkSynchronizer!=null )
				{
					m_PbkSynchronizer.GlobalSynchroEvent+=new GlobalSynchroEventHandler(this.OnGlobalSynchroEvent);
					m_PbkSynchronizer.SiteStatusEvent+=new SiteStatusEventHandler(this.OnSiteStatusEvent);
					AddLog("Get Synchronizer OK");
				}
				else
				{
					AddLog("Get Synchronizer Failed");
				}
			}
			return iRes;
		}		
		
		/// <summary>
		/// Also called at the start of export, so an export that begins while another run is busy
		/// skips this initialization.
		/// </summary>
		public void InitializeSynchro()
		{
			try
			{
				if(!m_bWorkingInProgress)
				{
					m_bWorkingInProgress=true;
				
					RemoveAllSiteComponents();
					InitSynchronizer();
					if ( m_PbkSynchronizer!=null )
						m_PbkSynchronizer.Initialize();
				
					// The flag is cleared on both paths, so a failed run does not leave Quit and
					// Export blocked.
					m_bWorkingInProgress=false;
				}
            }
            catch( Exception er ) 
            {
                m_bWorkingInProgress=false;
                AddLog( "Unexpected exception : " + er.Message + " " + er.StackTrace );
            }
		}
		
		
		/// <summary>
		/// Same steps as InitializeSynchro, but runs FullSynchronization. Its SynchroFinished event
		/// is what triggers the property commit in OnGlobalSynchroEvent.
		/// </summary>
		private void StartSynchro()
		{
			try
			{
				if(!m_bWorkingInProgress)
				{
					m_bWorkingInProgress=true;
				
					RemoveAllSiteComponents();
					InitSynchronizer();
					if ( m_PbkSynchronizer!=null )
						m_PbkSynchronizer.FullSynchronization();
					
					m_bWorkingInProgress=false;
				}
            }
            catch( Exception er ) 
            {
                m_bWorkingInProgress=false;
                AddLog( "Unexpected exception : " + er.Message + " " + er.StackTrace );
            }
		}
		
		/// <summary>
		/// Only resets the list and obtains a synchronizer, without starting any operation on it.
		/// </summary>
		private void StartGetUsers()
		{
			try
			{
				if(!m_bWorkingInProgress)
				{
					m_bWorkingInProgress=true;
				
					RemoveAllSiteComponents();
					InitSynchronizer();
				
					m_bWorkingInProgress=false;
				}
            }
            catch( Exception er ) 
            {
                m_bWorkingInProgress=false;
                AddLog( "Unexpected exception : " + er.Message + " " + er.StackTrace );
            }
		}
		
		/// <summary>
		/// Same steps as StartSynchro, with FakeFullSynchronization in place of the full run.
		/// </summary>
		private void StartFakeSynchro()
		{
			try
			{
				if(!m_bWorkingInProgress)
				{
					m_bWorkingInProgress=true;
				
					RemoveAllSiteComponents();
					InitSynchronizer();
					if ( m_PbkSynchronizer!=null )
						m_PbkSynchronizer.FakeFullSynchronization();
					
					m_bWorkingInProgress=false;
				}
            }
            catch( Exception er ) 
            {
                m_bWorkingInProgress=false;
                AddLog( "Unexpected exception : " + er.Message + " " + er.StackTrace );
            }
		}
		
		/// <summary>
		/// Runs StartSynchro on the form's thread, so each InvokeRequired check is false and no
		/// call is marshaled.
		/// </summary>
		private void buttonSynch_Click(object sender, EventArgs e)
		{
			StartSynchro();
		}
		
		private void toolBarSync_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			Thread t=null;
			// Indexes follow the button order in InitializeComponent: 0 status, 1 synchronize, 2
			// separator, 3 settings. Work goes to a new thread so the form's thread stays free to
			// run the calls the worker marshals back with Invoke.
			switch (this.toolBarSync.Buttons.IndexOf(e.Button))
			{
			    case 0:
			        // Status
					t=new Thread(new ThreadStart(this.InitializeSynchro));
					t.Start();
			        break;

			    case 1:
			        // Synchronize
					t =new Thread(new ThreadStart(this.StartSynchro));
					t.Start();
			        break;

			    // The separator and Settings buttons start nothing.
			    case 2:
				    break;

			    case 3:
			        // Settings
				    break;

			    default: break;
			}
		}
		
		public void OnSiteStatusEvent(object sender, SiteStatusEventArgs e )
		{
			// Raised on the synchronizer's thread: like AddSite, the handler runs again on the
			// form's thread, which owns the site rows and the popup.
			if ( this.InvokeRequired )
			{
				// The array holds sender and e in the handler's parameter order.
				this.Invoke(new SiteStatusEventHandler(OnSiteStatusEvent), new Object[]{sender, e});	// invoke synchronously
				return;
			}
			
			// Status is applied before the info text is appended. A GUID with no row is ignored by
			// both calls.
			UpdateSiteStatus(e.Guid,e.Status);
			UpdateSiteInfomations(e.Guid,e.Info);
			
			// A visible popup is reloaded with this event's site text and scrolled to the end.
			if ( m_FormInfoPopup.Visible && m_SiteMap.ContainsKey(e.Guid) )
			{
				m_FormInfoPopup.InfoText.Text=((SiteStatusComponent)m_SiteMap[e.Guid]).InfoText;
				m_FormInfoPopup.InfoText.SelectionStart=m_FormInfoPopup.InfoText.TextLength;
				m_FormInfoPopup.InfoText.SelectionLength=0;
				m_FormInfoPopup.InfoText.ScrollToCaret();
			}
			
			System.Console.WriteLine("["+e.Guid+"] "+e.Info);
		}
		
		public void OnGlobalSynchroEvent(object sender, GlobalSynchroEventArgs e)
		{
			// Raised on a worker or the synchronizer's thread: like AddSite, the handler runs again
			// on the form's thread, synchronously, so the message box still comes before the commit.
			if ( this.InvokeRequired )
			{
				this.Invoke(new GlobalSynchroEventHandler(OnGlobalSynchroEvent), new Object[]{sender, e});	// invoke synchronously
				return;
			}
			
			// The reference node's row is added first, then one row per node worker. Refresh after
			// each row lets rows appear one at a time. NodeWorkers must be non-null whenever
			// RefNodeWorker is set.
			if ( e.Status==GlobalSynchroEventArgs.SynchroStatus.SitesRetrieved )
			{
				if ( e.RefNodeWorker!=null )
				{
					// Already on the form's thread here, so AddSite adds the row directly. Sites
					// already listed are skipped.
					AddSite(e.RefNodeWorker.Guid,e.RefNodeWorker.Name, e.RefNodeWorker.Status, e.RefNodeWorker.SyncInfo);
					for ( int i=0; i<e.NodeWorkers.Length; i++ )
					{
						AddSite(e.NodeWorkers[i].Guid,e.NodeWorkers[i].Name, e.NodeWorkers[i].Status, e.NodeWorkers[i].SyncInfo);
						this.Refresh();
					}
                	// When sites are retrieved, nothing is logged, with or without a reference
                	// node: only the other statuses reach AddLog.
                	return;	
				}
			}
			else
			{
				if ( e.Status==GlobalSynchroEventArgs.SynchroStatus.SynchroFinished )
				{
					// The modal box holds the raising thread, which waits in Invoke. The global
					// properties and then the network global properties are committed after it is
					// dismissed.
					MessageBox.Show( this, e.Info, "Synchronization");
					m_AocCS.CommitGlobalProperties();
					m_AocCS.CommitNetworkGlobalProperties();
				}
				
				if ( e.Status==GlobalSynchroEventArgs.SynchroStatus.SynchroError )
				{
					MessageBox.Show( this, e.Info, "Synchronization");
				}
				
				// Every status except SitesRetrieved reaches the log, including finished and
				// error.
				AddLog(e.Info);
			}
		}
		
		/// <summary>
		/// Fills the popup with the site's accumulated text and places it relative to the form and
		/// the row. For example, with the form at (100,50), the row at (10,40) and a popup height
		/// of 120, the popup goes to (130,210).
		/// </summary>
		public void OnSiteInfoText( object sender, SiteInfoTextEventArgs e )
		{
			if( m_SiteMap.ContainsKey(e.Guid) )
			{
				m_FormInfoPopup.InfoText.Text=((SiteStatusComponent)m_SiteMap[e.Guid]).InfoText;
				m_FormInfoPopup.InfoText.SelectionStart=m_FormInfoPopup.InfoText.TextLength;
				m_FormInfoPopup.InfoText.SelectionLength=0;
				m_FormInfoPopup.InfoText.ScrollToCaret();
				
				m_FormInfoPopup.Location = new Point( Location.X + ((SiteStatusComponent)m_SiteMap[e.Guid]).Location.X+20,
					Location.Y + ((SiteStatusComponent)m_SiteMap[e.Guid]).Location.Y+m_FormInfoPopup.Height);
							
				m_FormInfoPopup.Visible=true;
			}
		}
		
		/// <summary>
		/// Hides the popup so it does not stay open after the main form closes.
		/// </summary>
		private void FormSyncProgress_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_FormInfoPopup.Visible=false;
		}
		
		/// <summary>
		/// Hides the popup whenever the main form is activated again.
		/// </summary>
		private void FormSyncProgress_Activated(object sender, System.EventArgs e)
		{
			m_FormInfoPopup.Visible=false;
		}
		
		/// <summary>
		/// Quit is ignored while a run is in progress.
		/// </summary>
		private void menuItemQuit_Click(object sender, System.EventArgs e)
		{
			if ( !m_bWorkingInProgress )
			{
				// close this windows form
				Close();
			}
		}
		
		private void menuItemStartSynchro_Click(object sender, EventArgs e)
		{
			Thread t=null;
			// Same threading as the toolbar's Synchronize button.
			t=new Thread(new ThreadStart(this.StartSynchro));
			t.Start();
		}

		private void menuItemGetStatus_Click(object sender, EventArgs e)
		{
			Thread t=null;
			// Same threading as the toolbar's Status button.
			t=new Thread(new ThreadStart(this.InitializeSynchro));
			t.Start();
		}
		
		private void menuItemImport_Click(object sender, EventArgs e)
		{
			MessageBox.Show( this, "Feature not implemented yet" );
		}
		
		private void menuItemExport_Click(object sender, EventArgs e)
		{
			// Export starts only when idle. The chosen path is stored before the thread starts,
			// because the thread reads it from m_strFileName.
			if ( !m_bWorkingInProgress )
			{
				if ( saveFileDialog.ShowDialog( this ) == DialogResult.OK )
				{
					m_strFileName=saveFileDialog.FileName;
					Thread t=null;
					t=new Thread(new ThreadStart(this.StartXmlExportation));
					t.Start();
				}
			}
		}
		
		/// <summary>
		/// Builds a FullPhoneBook element holding an ExternalSubscribers section and a PhoneBook
		/// section. It passes that element to the document's UpdateNode with the XML_OXO_PHONE_BOOK
		/// name and writes the document to m_strFileName.
		/// </summary>
		public void StartXmlExportation()
		{
			try
			{
				int iRes=0;
				
				// init sync
				InitializeSynchro();
				
				// init file
				cBlfXmlDocument doc = new cBlfXmlDocument();
				
				XmlNode pNodeTotalPhoneBook = doc.CreateElement(XML_FULL_PHONE_BOOK);
			
				// get collectiveSpeedDial
				CSExternalSubscriber[] extSubscribers=null;
				// Relies on the synchronizer set by InitializeSynchro. Any exception from here on
				// is caught below and logged, and no success line is written.
				m_PbkSynchronizer.GetCollectiveSpeedDial(out extSubscribers);
				
				XmlNode pExternalSubscribersNode=null;
				
				// The speed-dial section is appended only when subscribers were returned.
				if ( iRes==0 && extSubscribers!=null ) 
				{
					pExternalSubscribersNode=GetXmlCollectiveSpeedDialFile(doc,extSubscribers);
					pNodeTotalPhoneBook.AppendChild( pExternalSubscribersNode );
				}
				
				// get phonebook
				CSPhoneBookEntry[] phoneBookEntries=null;
				m_PbkSynchronizer.GetGlobalPhoneBook(out phoneBookEntries);
				
				XmlNode pPhoneBookNode=null;
				
				// Likewise, the phone book section is appended only when entries were returned.
				if ( iRes==0 && phoneBookEntries!=null )
				{
					pPhoneBookNode=GetXmlPhoneBook(doc,phoneBookEntries);
					pNodeTotalPhoneBook.AppendChild( pPhoneBookNode );
				}
				
				doc.UpdateNode(pNodeTotalPhoneBook, XML_OXO_PHONE_BOOK );

				// Saved through a writer, as CSAdmin saves the speed dial, so that a failed write
				// reaches the catch below instead of the success line.
				using (System.IO.StreamWriter Writer = new System.IO.StreamWriter(m_strFileName))
					doc.Save(Writer);
				
				AddLog("Exportation Done in file : " + m_strFileName);
            }
            catch( Exception er ) 
            {
                AddLog( "Unexpected exception : " + er.Message + " " + er.StackTrace );
            }
		}
		
		/// <summary>
		/// Produces one Entry per subscriber with five children in fixed order: name, firstName,
		/// speedDialingNumber, externalCallNumber and shortNumber. On an exception it logs and
		/// returns null.
		/// </summary>
		private XmlNode GetXmlCollectiveSpeedDialFile( cBlfXmlDocument doc, CSExternalSubscriber[] extSubscribers )
		{
			XmlNode pExternalSubscribersNode;
		
			try
			{
				// create node ExternalSubscribers
				pExternalSubscribersNode = doc.CreateElement( XML_EXTERNAL_SUBSCRIBERS );
				
				// start the loop
				for(int i=0;i<extSubscribers.Length;i++)
				{
					// create an entry node
					XmlNode pEntryNode=doc.CreateElement( XML_ENTRY );
					
					// name
					XmlNode pNameNode = doc.CreateElement( XML_NAME );
					pNameNode.InnerText=extSubscribers[i].name;
					pEntryNode.AppendChild(pNameNode);
					
					// firstname
					XmlNode pFirstNameNode = doc.CreateElement( XML_FIRST_NAME );
					pFirstNameNode.InnerText=extSubscribers[i].firstName;
					pEntryNode.AppendChild(pFirstNameNode);
					
					// speed dial number
					XmlNode pSpeedDialNumberNode = doc.CreateElement( XML_SPEED_DIAL_NUMBER );
					pSpeedDialNumberNode.InnerText=extSubscribers[i].speedDialingNumber;
					pEntryNode.AppendChild(pSpeedDialNumberNode);

					// external call number
					XmlNode pExternalCallNumberNode = doc.CreateElement( XML_EXTERNAL_CALL_NUMBER );
					pExternalCallNumberNode.InnerText=extSubscribers[i].externalCallNumber;
					pEntryNode.AppendChild(pExternalCallNumberNode);

					// short (confidential) number
					XmlNode pShortNumberNode = doc.CreateElement( XML_SHORT_NUMBER );
					// Concatenating with an empty string turns the value into text, so a short
					// number of 42 becomes "42", and a null becomes an empty string.
					pShortNumberNode.InnerText=""+extSubscribers[i].shortNumber;
					pEntryNode.AppendChild(pShortNumberNode);
					
					pExternalSubscribersNode.AppendChild(pEntryNode);
				}
			}
			catch( Exception er ) 
			{
				AddLog( "Exception : " + er.Message + " " + er.StackTrace );
				return null;
			}
			return pExternalSubscribersNode;
		}
		
		/// <summary>
		/// Produces one Entry per phone book record with four children: name, firstName, dirNumber
		/// and subscriberType. On an exception it logs and returns null.
		/// </summary>
		private XmlNode GetXmlPhoneBook(cBlfXmlDocument doc, CSPhoneBookEntry[] phoneBook)
		{
			XmlNode pNodePhoneBook;
		
			try
			{
				// create node PhoneBook
				pNodePhoneBook = doc.CreateElement( XML_PHONE_BOOK );
				
				// start the loop
				for(int i=0;i<phoneBook.Length;i++)
				{
					// create an entry node
					XmlNode pEntryNode=doc.CreateElement( XML_ENTRY );
					
					// name
					XmlNode pNameNode = doc.CreateElement( XML_NAME );
					pNameNode.InnerText=phoneBook[i].annuName;
					pEntryNode.AppendChild(pNameNode);
					
					// firstname
					XmlNode pFirstNameNode = doc.CreateElement( XML_FIRST_NAME );
					pFirstNameNode.InnerText=phoneBook[i].annuFirstName;
					pEntryNode.AppendChild(pFirstNameNode);
					
					// directory number
					XmlNode pDirectoryNumberNode = doc.CreateElement( XML_DIRECTORY_NUMBER );
					pDirectoryNumberNode.InnerText=phoneBook[i].directoryNumber;
					pEntryNode.AppendChild(pDirectoryNumberNode);

					// type of subscriber
					XmlNode pSubscriberTypeNode = doc.CreateElement( XML_SUBSCRIBER_TYPE );
					// The subscriber type is written as text through string concatenation.
					pSubscriberTypeNode.InnerText=""+phoneBook[i].subscriberType;
					pEntryNode.AppendChild(pSubscriberTypeNode);
					
					pNodePhoneBook.AppendChild(pEntryNode);
				}
			}
			catch( Exception er ) 
			{
				AddLog( "Exception : " + er.Message + " " + er.StackTrace );
				pNodePhoneBook = null;
			}
			return pNodePhoneBook;
		}
		
		/// <summary>
		/// Element names used by the export. The two builders share Entry, name and firstName.
		/// These are public static fields, not constants, so they can be changed at run time.
		/// </summary>
		public static string XML_OXO_PHONE_BOOK = "OxoPhoneBook";
		public static string XML_FULL_PHONE_BOOK = "FullPhoneBook";
		public static string XML_PHONE_BOOK = "PhoneBook";
		public static string XML_EXTERNAL_SUBSCRIBERS = "ExternalSubscribers";
		public static string XML_ENTRY = "Entry";
		public static string XML_NAME = "name";
		public static string XML_FIRST_NAME = "firstName";
		public static string XML_SPEED_DIAL_NUMBER = "speedDialingNumber";
		public static string XML_EXTERNAL_CALL_NUMBER = "externalCallNumber";
		public static string XML_SHORT_NUMBER = "shortNumber";
		public static string XML_DIRECTORY_NUMBER = "dirNumber";
		public static string XML_SUBSCRIBER_TYPE = "subscriberType";
		
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.Panel panel;
		/// <summary>
		/// Holds the site rows as its controls. AddSite and RemoveAllSiteComponents keep this
		/// collection and m_SiteMap in step.
		/// </summary>
		private FlowLayout.FlowLayoutPanel flowLayoutControl;
		private System.Windows.Forms.TextBox textBoxLog;
		private System.Windows.Forms.ToolBar toolBarSync;
		private System.Windows.Forms.ToolBarButton toolBarButtonStatus;
		private System.Windows.Forms.ToolBarButton toolBarButtonSynch;
		private System.Windows.Forms.ImageList imageListToolBar;
		private System.Windows.Forms.ImageList imageListGeneral;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemImport;
		private System.Windows.Forms.MenuItem menuItemExport;
		private System.Windows.Forms.MenuItem menuItemQuit;
		private System.Windows.Forms.MenuItem menuItemQuestMark;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.MenuItem menuItemSynchro;
		private System.Windows.Forms.MenuItem menuItemGetStatus;
		private System.Windows.Forms.MenuItem menuItemStartSynchro;
		private System.Windows.Forms.ToolBarButton toolBarButtonSep;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ToolBarButton toolBarButtonSettings;
	}
}
