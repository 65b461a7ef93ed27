/*
 * Lists teams (groups) as filter items and lets the user edit membership. Dragging a user onto a
 * team moves them, dragging a user onto the Poubelle picture takes them out of their team, and
 * dragging a team onto Poubelle dissolves it. Membership is not kept in the list itself but in a
 * string property of each UserControl, named by TeamManagement and read or written by reflection,
 * so that name must be set before any drag, menu or XML call. XmlLoadTeams fills the list from the
 * config file, the drag, menu and rename paths change users and set m_bTeamsChanged, and
 * XmlSaveTeams writes the teams back only when that flag is set.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using static vellaTra.cLocalizeBlf;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using AocCommon;
#pragma warning disable 1591

namespace vellaTra {
	/// <summary>
	/// Group filter control based on the base class FilterControl
	/// The group control supports drag-and-drop to change users group
	/// </summary>
	[ComVisible(false)]
	public partial class GroupFilterControl : FilterControl
	{
		#region "System"
		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu GroupPanelMenu;
		private System.Windows.Forms.MenuItem menuAdd;
		private System.Windows.Forms.MenuItem menuRename;
		private System.Windows.Forms.MenuItem menuRemove;
		#endregion

		private bool m_bTeamsChanged=false;

		#region "Constructor and Destructor"

		public GroupFilterControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The menu texts set by InitializeComponent are handed to the localizer here, so this
			// must follow that call.
			Localizer.LocalizeMenu(this.GroupPanelMenu);
			// Util pour DD ok
			Poubelle=new PictureBox();
			this.panelBottom.Controls.Add(Poubelle);
			Poubelle.Image=this.imageList.Images[0];
			Poubelle.SizeMode= PictureBoxSizeMode.Normal;
			Poubelle.Name="Poubelle";
			Poubelle.Location=new Point(5,0);
			this.Editable=true;
			this.panelBottom.Height=40;
			this.panelBottom.ContextMenu=new ContextMenu();
			// If the base class already set a context menu, the group items are merged into it
			// rather than replacing it; otherwise GroupPanelMenu becomes the menu.
			if(this.ContextMenu!=null)
				this.ContextMenu.MergeMenu(GroupPanelMenu);
			else
				this.ContextMenu=GroupPanelMenu;
			// Without this the DragEnter, DragOver and DragDrop handlers are never raised.
			this.AllowDrop=true;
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
			}
			base.Dispose( disposing );
		}

		#endregion

		#region "Windows Form Designer generated code"
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GroupFilterControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.GroupPanelMenu = new System.Windows.Forms.ContextMenu();
			this.menuAdd = new System.Windows.Forms.MenuItem();
			this.menuRename = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(14, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Red;
			// 
			// GroupPanelMenu
			// 
			this.GroupPanelMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuAdd,
																							this.menuRename,
																							this.menuRemove});
			this.GroupPanelMenu.Popup+=new EventHandler(this.GroupPanelMenu_Popup);
			this.menuAdd.Index=0;
			this.menuAdd.Text = "2200=Add";
			this.menuAdd.Click += new System.EventHandler(this.menuAdd_Click);
			// 
			// menuRename
			// 
			this.menuRename.Index = 1;
			this.menuRename.Text = "2201=Rename";
			this.menuRename.Click += new System.EventHandler(this.menuRename_Click);
			// 
			// menuRemove
			// 
			this.menuRemove.Index = 2;
			this.menuRemove.Text = "2202=Remove";
			this.menuRemove.Click += new System.EventHandler(this.menuRemove_Click);
			// 
			// GroupFilterControl
			// 
			this.Name = "GroupFilterControl";
			this.Size = new System.Drawing.Size(40, 468);
			this.DragEnter+=new DragEventHandler(this.GroupFilterControl_DragEnter);
			this.ListFilterMouseUp += new ListFilterMouseEventHandler(this.GroupFilterControl_MouseUp);
			this.ListItemChanged+=new ListItemChangedEventHandler(this.GroupFilterControl_ListItemChanged);
			this.DragDrop+=new DragEventHandler(this.GroupFilterControl_DragDrop);
			this.DragOver+=new DragEventHandler(this.GroupFilterControl_DragOver);
			this.ListFilterMouseMove += new ListFilterMouseEventHandler(this.GroupFilterControl_MouseMove);
			this.ListFilterMouseDown+=new ListFilterMouseEventHandler(this.GroupFilterControl_MouseDown);
		}
		#endregion

		#region "Public methods"
		/// <summary>
		/// The subscription lets User_AssistantChanging keep one assistant per team; it is made
		/// only when teams are editable, and RemoveFromList unsubscribes under the same test.
		/// </summary>
		public override void AddToList(UserControl User)
		{
			if(this.EditableTeams)
			{
				User.AssistantChanging+=new AssistantChangingEventHandler(User_AssistantChanging);
			}
			base.AddToList(User);
		}
		public void RemoveFromList(UserControl User)
		{
			if(this.EditableTeams)
			{
				User.AssistantChanging-=new AssistantChangingEventHandler(User_AssistantChanging);
			}
			base.RemoveFromList(User); // Perform conventional behavior
		}

		/// <summary>
		/// Save the config File
		/// </summary>
		public void XmlSaveTeams()
		{
			if(m_bTeamsChanged)
			{
				try
				{
					string szAssistant=string.Empty;
					XmlNode NewPerson;
					// Get the config file 
					string szFile=General.GetConfigFileName();

					// create an xml object and try to load the file
					cBlfXmlDocument xmlDoc=new cBlfXmlDocument();
					xmlDoc.Load(szFile);

					// The root name is TeamManagement with spaces removed plus "s", so "Work Team"
					// gives "WorkTeams"; XmlLoadTeams looks up the same name.
					XmlNode RootNode=xmlDoc.CreateElement(this.TeamManagement.Replace(" ","")+"s");
					// Each listed team becomes one element named TeamManagement, with a Name
					// attribute and one Person child per member.
					foreach (string szTeam in this.GetList()) 
					{
						XmlElement newXmlElement;
						XmlAttribute xmlAttribute;
						newXmlElement=xmlDoc.CreateElement(this.TeamManagement); 
						xmlAttribute = xmlDoc.CreateAttribute("Name");
						xmlAttribute.Value = szTeam;
						newXmlElement.SetAttributeNode(xmlAttribute);
						// Reset for each team so an assistant from the previous team is not
						// written on this one; if several members are flagged, the last one in
						// m_UserArray wins.
						szAssistant=string.Empty; // In order to write something
						System.Reflection.PropertyInfo prop;
						// Membership comes from every user on the parent form, not from the list,
						// so a team with no members is still written, as an element with no Person
						// children.
						foreach(UserControl User in ((BlfForm)this.ParentForm).m_UserArray)
						{
							// Enum user and create XML Nodes for each users
							prop = typeof(UserControl).GetProperty(this.TeamManagement);
							if ((string)prop.GetValue(User,null)==xmlAttribute.Value)
							{
								NewPerson=xmlDoc.CreateElement("Person");
								// Stored as "Edn@SiteGuid"; XmlLoadTeams splits on '@' to find the
								// user again, so "1234@site" gives Edn "1234" and SiteGuid "site".
								NewPerson.InnerText=User.Edn+"@"+User.SiteGuid;
								if(User.IsAssistant)
								{
									szAssistant=User.Edn;
								}
								newXmlElement.AppendChild(NewPerson);
							}						
						}
						// add assitant attribute
						if(szAssistant.Length!=0)
						{
							XmlAttribute xmlAttribute2;
							xmlAttribute2 = xmlDoc.CreateAttribute("Assistant");
							xmlAttribute2.Value = szAssistant;
							newXmlElement.SetAttributeNode(xmlAttribute2);
						}

						RootNode.AppendChild(newXmlElement);

					}

					// UpdateNode receives the freshly built root, and the whole document is then
					// saved over the same config file.
					xmlDoc.UpdateNode( RootNode );
					// try to owerwrite the content on the file
					xmlDoc.Save(szFile); // Save the document to a file
					BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER, Severity.DEBUG , Category.NONE, this.ToString()+" Saved new configin file: "+szFile);
				}
				catch(	Exception e )
				{
					// Any failure, such as a missing file, a TeamManagement that names no
					// property, or a save error, is only logged and not rethrown.
					if(BlfForm.m_GLog!=null)
						BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.ERROR , Category.ProgramError, this.ToString()+" "+e.Message);
				}
			}
			else
			{
				if(BlfForm.m_GLog!=null)
					BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" Nothing to save, teams did not change");
			}
		}


		/// <summary>
		/// Works the reverse of XmlSaveTeams, but a failure to load the file is not caught here and
		/// reaches the caller; m_bTeamsChanged is not set, so a load on its own triggers no save.
		/// </summary>
		public void XmlLoadTeams()
		{
			string szAssistant;
			string szFile=General.GetConfigFileName();

			// create an xml object and try to load the file
			cBlfXmlDocument xmlDoc=new cBlfXmlDocument();
			xmlDoc.Load(szFile);

			XmlNode RootNode=xmlDoc.GetNode(this.TeamManagement.Replace(" ","")+"s"); 
			if(RootNode!=null)
			{
				XmlNode xn;
				XmlNodeList xnl=RootNode.ChildNodes;
				XmlNodeList List;
				UserControl uCtrl;
				IEnumerator MyEnum;
				foreach(XmlNode Team in xnl)
				{
					bool bFound=false;
					xn=Team;
					string szTeam, szEdn, szSiteGuid;
					string[] split;
					try
					{
						// A missing Name attribute throws here and the outer handler skips the
						// whole team; a non-element child such as a comment has no Attributes and
						// ends up there too.
						szTeam=xn.Attributes["Name"].Value;
						try
						{
							// The Assistant attribute is optional: when it is absent the indexer
							// gives null, .Value throws, and the catch falls back to an empty
							// string.
							szAssistant=xn.Attributes["Assistant"].Value;
						}
						catch
						{
							szAssistant=string.Empty;
						}

						Console.WriteLine(xn.Name+" "+szTeam);
						List=xn.ChildNodes;
						MyEnum=List.GetEnumerator();
						while(MyEnum.MoveNext())
						{
							string szUID=((XmlNode)MyEnum.Current).InnerText;
								// A text without '@' yields one part, so split[1] throws and only
								// that person is logged and skipped; any parts after a second '@'
								// are ignored.
								split=szUID.Split('@');
							try
							{
								szEdn=split[0];
								szSiteGuid=split[1];
								uCtrl=((BlfForm)this.ParentForm).FindUserFromEdn(szEdn,szSiteGuid);
								if(uCtrl!=null)
								{
									typeof(UserControl).GetProperty(this.TeamManagement).SetValue(uCtrl,szTeam,null);
									// The flag is set both ways so that each loaded member's
									// IsAssistant matches the file.
									if (szAssistant==uCtrl.Edn)
									{
										uCtrl.IsAssistant=true;
									}
									else
									{
										uCtrl.IsAssistant=false;
									}
									AddToList(uCtrl);
									bFound=true;
									BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" append user "+uCtrl.FirstName+" "+uCtrl.LastName+ " To team "+szTeam);
								}
								else
								{
									BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.ERROR , Category.NONE, this.ToString()+" Unable to find user with Edn "+((XmlNode)MyEnum.Current).InnerText);
								}
							}
							catch(Exception e)
							{
								BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.ERROR , Category.ProgramError, this.ToString()+" Unable to find Edn ans SiteGuid in: "+((XmlNode)MyEnum.Current).InnerText+" "+e.Message);
							}
						}
						// A team whose people were all unresolved, or which had none, is still
						// added by name, so empty teams survive a load followed by a save.
						if(!bFound)
						{
							AddToList(szTeam);
						}
					}
					catch(Exception e)
					{
						BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.ERROR, Category.ProgramError, this.ToString()+" Missing or wrong attribute in "+xn.Name+", "+e.Message);
					}
				}
			}
			else
			{
				BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER, Severity.ERROR, Category.NONE, this.ToString()+" Unable to find "+this.TeamManagement+"s Node in config file");
			}
		}

		/// <summary>
		/// Change team
		/// </summary>
		/// <param name="User">User</param>
		/// <param name="szTeam">Destination team</param>
		public void ChangeTeam(UserControl User, string szTeam)
		{
			// Always refreshes; the three-argument form lets a caller skip DoFilterChanged.
			this.ChangeTeam(User, szTeam, true);
		}

		/// <summary>
		/// Change team
		/// </summary>
		/// <param name="User">User</param>
		/// <param name="szTeam">Destination team</param>
		public void ChangeTeam(UserControl User, string szTeam, bool bMustRefresh)
		{
			System.Reflection.PropertyInfo prop;
			prop = typeof(UserControl).GetProperty(this.TeamManagement);
			string szActualTeam=(prop.GetValue(User,null) as string);
			// When the user is already in that team nothing changes and m_bTeamsChanged is not
			// set, so a drop on the user's own team triggers no save.
			if(szActualTeam!=szTeam)
			{
				prop.SetValue(User,szTeam,null);
				// Assistant status belongs to the old team, so it is dropped on every move,
				// including a removal with an empty team name.
				if(User.IsAssistant)
					User.IsAssistant=false;
				// An empty team name means the user is taken out of any team, as a drop on
				// Poubelle does.
				if(szTeam!=string.Empty)
					BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" Moving "+User.FirstName+" "+User.LastName+" to dest team: "+szTeam);
				else
					BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" Removing "+User.FirstName+" "+User.LastName+" from team: "+szActualTeam);

				// ApplyFilter runs on every real change, while DoFilterChanged runs only when
				// bMustRefresh is true.
				this.ApplyFilter();
				if(bMustRefresh)
				{
					this.DoFilterChanged();
				}
				m_bTeamsChanged=true;
			}
			else
			{
				BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" "+User.FirstName+" "+User.LastName+" already belongs to "+szTeam);
			}
		}

		/// <summary>
		/// Renames a team on every member, or dissolves it when szNewTeam is empty; only a dissolve
		/// clears the members' assistant flag, while a plain rename keeps it.
		/// </summary>
		private void ChangeTeamName(string szTeam, string szNewTeam)
		{
			try
			{				
				// The flag is set before the loop, so the change is recorded even if a later step
				// throws.
				m_bTeamsChanged=true;
				foreach(UserControl User in ((BlfForm)this.ParentForm).m_UserArray)
				{
					System.Reflection.PropertyInfo prop;
					prop = typeof(UserControl).GetProperty(this.TeamManagement);
					string szActualTeam=(prop.GetValue(User,null) as string);
					if(szActualTeam==szTeam)
					{
						prop.SetValue(User,szNewTeam,null);
						if(szNewTeam==string.Empty && User.IsAssistant)
						{
							User.IsAssistant=false;
						}
					}
				}
				// Change List from FilterControl
				this.RemoveFromList(szTeam);
				this.ApplyFilter();
				this.DoFilterChanged();
			}
			catch(Exception e)
			{
				BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.ERROR , Category.ProgramError,this.ToString()+" "+e.Message);
			}
		}
		#endregion

		#region "Private variables"

		/// <summary>
		/// The area around the mouse-down point in which movement does not yet start a drag;
		/// Rectangle.Empty means no drag is armed.
		/// </summary>
		private Rectangle m_dragBoxFromMouseDown;
		private Point m_screenOffset;
		private PictureBox Poubelle;
		private bool m_bEditableTeams;
		/// <summary>
		/// Names the UserControl string property that holds a user's team, and is also the XML
		/// element name.
		/// </summary>
		private string m_szTeamManagement;

		#endregion

		#region "Public Properties"

		/// <summary>
		/// Gates the menu entries, all drag-and-drop and the AssistantChanging subscription.
		/// </summary>
		public bool EditableTeams
		{
			get{return this.m_bEditableTeams;}
			set
			{
				m_bEditableTeams=value;
			}
		}
		public string TeamManagement
		{
			get{return this.m_szTeamManagement;}
			set{m_szTeamManagement=value;}
		}
		#endregion

		#region "Events handlers"

		private void GroupPanelMenu_Popup(object sender, System.EventArgs e)
		{
			// Add needs only editable teams, while Rename and Remove also need a selected team.
			if(this.EditableTeams)
			{
				this.menuAdd.Enabled=true;
				if(this.SelectedItem!=string.Empty)
				{
					this.menuRename.Enabled=true;
					this.menuRemove.Enabled=true;
				}
				else
				{
					this.menuRename.Enabled=false;
					this.menuRemove.Enabled=false;
				}
			}
			else
			{
				this.menuAdd.Enabled=false;
				this.menuRename.Enabled=false;
				this.menuRemove.Enabled=false;
			}
		}

		#region "Drag-Drop"
		private void GroupFilterControl_DragEnter(object sender, DragEventArgs e)
		{
			// Only a dragged user is accepted on entry; a dragged team name gets its effect from
			// DragOver.
			if (e.Data.GetDataPresent("vellaTra.UserControl") && this.EditableTeams) 
			{
				// Add
				e.Effect=DragDropEffects.Move;
			}
			else 
			{
				e.Effect=DragDropEffects.None;
			}
		}

		// In 3 steps
		// 1 GroupFilterControl_DragDrop : we are in DragDrop
		//		Filter the require object 
		// 2 GetItemFromPoint : the Drop point is converted into a team
		// 3 ChangeTeam : User is moved to the newteam
		private void GroupFilterControl_DragDrop(object sender, DragEventArgs e)
		{
			// Both kinds of drop need editable teams and a non-empty TeamManagement, because
			// ChangeTeam and ChangeTeamName look the property up by that name.
			if(this.EditableTeams && this.TeamManagement.Length!=0)
			{
				// Get the the UserControl object from the drop event
				if(e.Data.GetDataPresent("vellaTra.UserControl"))
				{
					UserControl User;
					User=e.Data.GetData("vellaTra.UserControl") as UserControl;
					BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" Dropped UserControl on FilterControl: "+User.FirstName+" "+User.LastName);
					// e.X and e.Y are screen coordinates, which is what GetItemFromPoint takes, as
					// MouseDown shows by converting list coordinates before calling it.
					string szItem=GetItemFromPoint(new Point(e.X,e.Y));
					// A user dropped neither on a team nor on Poubelle is left unchanged.
					if(szItem!=string.Empty)
					{
						// Move the user to the team
						this.ChangeTeam(User,szItem);
					}
					else
					{
						// Empty user drop
						if( Poubelle.ClientRectangle.Contains(Poubelle.PointToClient(new Point(e.X,e.Y))))
						{
							this.ChangeTeam(User,string.Empty);
						}
					}
				}
				else
				{
					// Drag a team
					if(e.Data.GetDataPresent("System.String"))
					{	
					// A string drag started by MouseMove carries a team name; DragOver allows a
					// Move only over Poubelle, so a team listed here is dissolved.
					string szTeam=(e.Data.GetData("System.String") as string);
						if(this.Contains(szTeam))
						{
							BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString() + " Removing "+szTeam);
							this.ChangeTeamName(szTeam,string.Empty);
						}
						else
						{
							BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString() + " The dropped data is not in FilterControl");
						}
					}
					else
					{
						BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString() + " Dropped unhandled object on FilterControl");
					}
				}
			}
			else
			{
				BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString()+" "+this.TeamManagement+" is not editable");
			}
		}
		
		/// <summary>
		/// Dragging an object over the GroupFilterControl
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">eventArgs</param>
		private void GroupFilterControl_DragOver(object sender, DragEventArgs e)
		{
			// A user may be dropped on any team item or on Poubelle, but a team name only on
			// Poubelle, so dragging a team onto another team is refused; other data leaves the
			// effect untouched.
			if(e.Data.GetDataPresent("vellaTra.UserControl") && this.EditableTeams) 
			{
				string szItem=GetItemFromPoint(new Point(e.X,e.Y));
				if(szItem!=string.Empty)
				{
					// Add
					e.Effect=DragDropEffects.Move;					
				}
				else
				{
					// Empty user drop
					if( Poubelle.ClientRectangle.Contains(Poubelle.PointToClient(new Point(e.X,e.Y))))
					{
						e.Effect=DragDropEffects.Move;					
					}
					else
					{
						e.Effect=DragDropEffects.None;
					}
				}
			}
			else if(e.Data.GetDataPresent("System.String") && this.EditableTeams) 
			{
				if( Poubelle.ClientRectangle.Contains(Poubelle.PointToClient(new Point(e.X,e.Y))))
				{
					e.Effect=DragDropEffects.Move;					
				}
				else
				{
					e.Effect=DragDropEffects.None;
				}
			}
		}
		/// <summary>
		/// Arms a team drag: the drag box is the system drag size centred on the press point, in
		/// list coordinates, as MouseMove expects. Only a team can be dragged, not "All".
		/// </summary>
		private void GroupFilterControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e.Button & MouseButtons.Left)==MouseButtons.Left && this.EditableTeams &&
				GetItemFromPoint(ListFilterPointToScreen(new Point(e.X, e.Y)))!=string.Empty)
			{
				Size dragSize=SystemInformation.DragSize;
				m_dragBoxFromMouseDown=new Rectangle(new Point(e.X-(dragSize.Width/2), e.Y-(dragSize.Height/2)), dragSize);
			}
			else
			{
				m_dragBoxFromMouseDown=Rectangle.Empty;
			}
		}

		private void GroupFilterControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Starts the drag once the left button is held and the pointer has left the armed box.
			if((e.Button & MouseButtons.Left)==MouseButtons.Left &&
				m_dragBoxFromMouseDown!=Rectangle.Empty &&
				!m_dragBoxFromMouseDown.Contains(e.X, e.Y))
			{
				m_screenOffset=SystemInformation.WorkingArea.Location; 
				// Rebuilds the press point from the box: with a DragSize of 4x4, a press at
				// (50,30) gave a box at (48,28), and adding 2 and 2 returns (50,30), so the team
				// under that point becomes the drag data.
				Point ptDragCentre=new Point(m_dragBoxFromMouseDown.X,m_dragBoxFromMouseDown.Y);
				ptDragCentre.Offset(SystemInformation.DragSize.Width/2, SystemInformation.DragSize.Height/2);
				string szItem=GetItemFromPoint(ListFilterPointToScreen(ptDragCentre));
				// The team name is sent as a plain string, which DragOver and DragDrop recognise
				// as "System.String"; DoDragDrop returns only when the drag ends.
				DoDragDrop(szItem, DragDropEffects.Move);
				}
		}

		private void GroupFilterControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Disarms the drag, so a later move with the button held does not start one.
			m_dragBoxFromMouseDown=Rectangle.Empty;
		}
		#endregion

		#endregion

		#region "Menu Entries"
		/// <summary>
		/// The new team has no members yet; the flag is set so that it is still saved, and the name
		/// is opened for editing at once.
		/// </summary>
		private void menuAdd_Click(object sender, System.EventArgs e)
		{
			string szNewTeam=Localizer.GetString("2203=New Group");
			this.AddToList(szNewTeam);
			this.Edit(szNewTeam);
			m_bTeamsChanged=true;
		}

		/// <summary>
		/// The edited text comes back through GroupFilterControl_ListItemChanged, which renames the
		/// team on every member.
		/// </summary>
		private void menuRename_Click(object sender, System.EventArgs e)
		{
			 this.Edit(this.SelectedItem) ;
		}

		private void GroupFilterControl_ListItemChanged(object sender, ListItemChangedEventArgs e)
		{
			BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER, Severity.DEBUG , Category.NONE, this.ToString()+" Changing team name from "+e.OldText+" to "+e.NewText);
			this.ChangeTeamName(e.OldText,e.NewText);
		}

		/// <summary>
		/// Dissolves the team: members are left with no team and lose their assistant flag, the
		/// same as dropping the team on Poubelle.
		/// </summary>
		private void menuRemove_Click(object sender, System.EventArgs e)
		{
			string szToRemove=this.SelectedItem;
			BlfForm.m_GLog.Add(Assembly.MANAGED_TOLERANT_SERVER,Severity.DEBUG , Category.NONE, this.ToString() + " Removing "+szToRemove);
			this.ChangeTeamName(szToRemove,string.Empty);
		}

		/// <summary>
		/// Raised when a member's assistant status is about to change; the group's current
		/// assistant, as found by getGroupAssistant, is cleared first to keep one per group, and
		/// the change is always allowed.
		/// </summary>
		private void User_AssistantChanging(object sender, AssistantChangingEventArgs e)
		{
			// Only one Group Assitant
			UserControl User=((BlfForm)(this.FindForm())).getGroupAssistant(e.Group);
			if(User!=null)
				User.IsAssistant=false;
			m_bTeamsChanged=true;
			e.ChangeAllowed=true;
		}
		
		#endregion
	}

}
#pragma warning restore 1591
