using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace vellaTra
{
	[ComVisible(false)]
	[GuidAttribute("A62716BD-CD23-4e65-986A-33AC6741D1F6")]
	[ClassInterface(ClassInterfaceType.None)]
	public class FilterControl : System.Windows.Forms.UserControl, IBlfFilter
	{
		private System.Windows.Forms.ListBox listFilter;

		// event sent when selected item changed
		public event EventHandler FilterChanged;

		public event ListFilterMouseEventHandler ListFilterMouseUp;
		public event ListFilterMouseEventHandler ListFilterMouseMove;
		public event ListFilterMouseEventHandler ListFilterMouseDown;
		public event ListItemChangedEventHandler ListItemChanged;

		[ComVisible(false)]
		public enum elistType
		{
			Alpha,
			Names   
		}
		private elistType m_ListType;

		private string m_FilterValue;

		private System.Windows.Forms.Panel panel2;
		internal System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.TextBox textEditBox;
		private System.ComponentModel.Container components = null;

		private System.Drawing.SolidBrush m_HighlightBrush;
		private System.Drawing.SolidBrush m_NormalBrush;

		private string szAllCards;

		private TitleMode m_TitleMode;
		private SortingMode m_SortingMode;
		private bool m_bEditable=false;
		private int m_EditedItem=-1;

		private string m_LocalSite=string.Empty;
		private string m_ReferenceSite=string.Empty;
		private StringCollection m_colSitesOutOfService=new StringCollection();

		public FilterControl()
		{
			InitializeComponent();

			szAllCards = cLocalizeBlf.Localizer.GetString("2301=All");
			// The leading space makes the "All" entry sort ahead of every letter or name, since
			// the list box is sorted, and keeps it apart from any real entry with the same text.
			szAllCards = " " + szAllCards;
			ListType = elistType.Alpha;					
			FilterValue = "LastName";
			listFilter.Items.Add(szAllCards);
			listFilter.SelectedIndex = 0;

			m_HighlightBrush = new SolidBrush(System.Drawing.SystemColors.HighlightText);
			m_NormalBrush = new SolidBrush(System.Drawing.SystemColors.ControlText);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				m_HighlightBrush.Dispose();
				m_NormalBrush.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.listFilter = new System.Windows.Forms.ListBox();
			this.textEditBox = new System.Windows.Forms.TextBox();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Controls.Add(this.panelBottom);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(40, 368);
			this.panel2.TabIndex = 3;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.listFilter);
			this.panel3.Controls.Add(this.textEditBox);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(40, 368);
			this.panel3.TabIndex = 3;
			// 
			// listFilter
			// 
			this.listFilter.BackColor = System.Drawing.Color.White;
			this.listFilter.Dock = System.Windows.Forms.DockStyle.Left;
			this.listFilter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listFilter.ForeColor = System.Drawing.Color.Black;
			this.listFilter.Location = new System.Drawing.Point(0, 0);
			this.listFilter.Name = "listFilter";
			this.listFilter.Size = new System.Drawing.Size(40, 368);
			this.listFilter.Sorted = true;
			this.listFilter.TabIndex = 2;
			this.listFilter.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listFilter_MouseDown);
			this.listFilter.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listFilter_KeyUp);
			this.listFilter.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listFilter_MouseUp);
			this.listFilter.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listFilter_MouseMove);
			this.listFilter.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listFilter_DrawItem);
			this.listFilter.SelectedIndexChanged += new System.EventHandler(this.listFilter_SelectedIndexChanged);
			// 
			// textEditBox
			// 
			this.textEditBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textEditBox.Location = new System.Drawing.Point(3, 295);
			this.textEditBox.Name = "textEditBox";
			this.textEditBox.Size = new System.Drawing.Size(36, 13);
			this.textEditBox.TabIndex = 1;
			this.textEditBox.Text = "textBox1";
			this.textEditBox.Visible = false;
			this.textEditBox.Leave += new System.EventHandler(this.textEditBox_Leave);
			this.textEditBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textEditBox_KeyUp);
			// 
			// panelBottom
			// 
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 368);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(40, 0);
			this.panelBottom.TabIndex = 1;
			// 
			// FilterControl
			// 
			this.Controls.Add(this.panel2);
			this.Name = "FilterControl";
			this.Size = new System.Drawing.Size(40, 368);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public datamembers
		public elistType ListType
		{
			get { return m_ListType; }
			set { m_ListType = value; }
		}

		public string FilterValue
		{
			get { return m_FilterValue; }
			set { m_FilterValue = value; }
		}

		public string SelectedItem
		{
			get 
			{ 
				string szFilterValue = string.Empty;
				try 
				{
					if( listFilter.SelectedItem != null 
						&& ! listFilter.SelectedItem.Equals(szAllCards) )
					{
						szFilterValue = listFilter.SelectedItem.ToString();
					}
				}
				catch{}
					return szFilterValue;	
			}
			set 
			{ 
				if( listFilter.Items.Contains(value) )
				{
					listFilter.SelectedItem = value; 
				}
			}
		}

		public TitleMode CurrentTitleMode
		{
			get { return m_TitleMode; }
			set { m_TitleMode = value; }
		}

		public SortingMode CurrentSortingMode
		{
			get { return m_SortingMode; }
			set { m_SortingMode = value; }
		}

		public void SelectDefaultItem()
		{
			listFilter.SelectedItem = szAllCards;
			listFilter_SelectedIndexChanged(this,new EventArgs());
		}

		public bool IsDefaultItem()
		{
			if( szAllCards.Equals(listFilter.SelectedItem) )
				return true;
			else
				return false;
		}

		public bool Editable
		{
			get{return(m_bEditable);}
			set{m_bEditable=value;}
		}

		public bool OwnerDrawnMode
		{
			get
			{
				if( listFilter.DrawMode == DrawMode.OwnerDrawFixed )
					return true;
				else
					return false;
			}
			set
			{
				if( value )
					listFilter.DrawMode = DrawMode.OwnerDrawFixed;
				else
					listFilter.DrawMode = DrawMode.Normal;
			}
		}

		public string ReferenceSite
		{
			set
			{
				// Site properties only apply when the filter is keyed on the PcxSite property; in
				// any other mode the setter ignores the value and the getter returns an empty
				// string.
				PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
				if( FilterValue == MyProperty.Name )
				{
					// validite that value is empty or value is in the list
					if( value == string.Empty )
					{
						m_ReferenceSite = value;
					}
					else
					{
						// A non-empty site is only kept if it matches a list entry exactly, so
						// assigning a site before it has been added to the list silently leaves
						// the old value.
						int nIndex = listFilter.FindStringExact(value);
						if( nIndex != -1 )
						{
							m_ReferenceSite = value;
						}
					}
				}
			}
			get
			{
				PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
				if( FilterValue == MyProperty.Name )
				{
					return m_ReferenceSite;
				}
				return string.Empty;
			}
		}

		public string LocalSite
		{
			set
			{
				// Same rule as ReferenceSite: ignored unless filtering on PcxSite, and a non-empty
				// value must already be in the list.
				PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
				if( FilterValue == MyProperty.Name )
				{
					// validite that value is empty or value is in the list
					if( value == string.Empty )
					{
						m_LocalSite = value;
					}
					else
					{
						int nIndex = listFilter.FindStringExact(value);
						if( nIndex != -1 )
						{
							m_LocalSite = value;
						}
					}
				}
			}
			get
			{
				PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
				if( FilterValue == MyProperty.Name )
				{
					return m_LocalSite;
				}
				return string.Empty;
			}
		}
		#endregion

		public void AddSiteOutOfService(string szSiteName)
		{
			PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
			// Duplicate names are ignored, so a site is marked out of service at most once and no
			// extra list entry is added.
			if( FilterValue == MyProperty.Name && ! m_colSitesOutOfService.Contains(szSiteName))
			{
				m_colSitesOutOfService.Add(szSiteName);
				AddToList(szSiteName);
				// The list itself is redrawn: Mono's Refresh of this control does not reach it.
				listFilter.Refresh();
			}
		}
		
		public void RemoveSiteOutOfService(string szSiteName)
		{
			PropertyInfo MyProperty = typeof(UserControl).GetProperty("PcxSite");
			if( FilterValue == MyProperty.Name && m_colSitesOutOfService.Contains(szSiteName))
			{
				m_colSitesOutOfService.Remove(szSiteName);
				// Removing a site from out of service still calls AddToList, which only adds it if
				// it is missing, and the refresh redraws it in the normal colour.
				AddToList(szSiteName);
				listFilter.Refresh();
			}
		}

		/// <summary>
		/// This function compare the reflected value on object user control (Property value as LastName) for
		/// two users SourceUser and User
		/// </summary>
		/// <param name="SourceUser">user control element used for reference compare for reflection</param>
		/// <param name="User">user control element used for compare</param>
		/// <returns></returns>
		public bool IsSameFilterValue(UserControl SourceUser, UserControl User)
		{
			PropertyInfo MyProperty = typeof(UserControl).GetProperty(FilterValue);
			string szComparedTo = ((string) MyProperty.GetValue(SourceUser,null));
			bool bSameFilterValue=false; 

			string szUserValue =  ((string) MyProperty.GetValue(User,null));
			
			if( m_ListType == elistType.Alpha )
			{
				// if compare alpha we only check that both values are the same first letter.
				// in this case compare it is not case sensitive
				if( !string.IsNullOrEmpty(szUserValue) && !string.IsNullOrEmpty(szComparedTo) 
					&& (string.Compare(szComparedTo.Substring(0,1),szUserValue.Substring(0,1),true) == 0)  )
				{
					bSameFilterValue = true;
				}
			}
			else
			{
				if( szComparedTo == szUserValue )
				{
					bSameFilterValue = true;
				}
			}

			return(bSameFilterValue);
		}

		public virtual void AddToList(UserControl User)
		{
			string szValue = string.Empty;

			// Getting the reflection value
			PropertyInfo MyProperty = typeof(UserControl).GetProperty(FilterValue);

			try
			{
				szValue = (string) MyProperty.GetValue(User,null);
				// if the filter is in alphabetic mode we need to get only the first letter
				if( m_ListType == elistType.Alpha && szValue.Length > 0 )
				{
					// The letter is upper-cased so "a" and "A" give one entry; an empty value is
					// never added.
					szValue = szValue.Substring(0,1).ToUpper();
				}
				// add the name only if the filter do not contain the same name
				if( szValue.Length > 0 && ! listFilter.Items.Contains(szValue) )
				{
					listFilter.Items.Add(szValue);
				}
			}
			catch{}
		}

		public void AddToList(string szNewTeam)
		{
			// add the coverage name only if the filter do not contain the same name
			AddToList(szNewTeam,false);
		}

		public void AddToList(string szNewTeam,bool bSelectRequest)
		{
			// If alphabetic mode only takes the first letter
			string szNewTeamTemp = szNewTeam;
			if( ListType == elistType.Alpha && szNewTeamTemp.Length > 0 )
			{
				// An empty name is left as it is, and the length check below skips it.
				szNewTeamTemp = szNewTeamTemp.Substring(0,1).ToUpper();
			}

			if( szNewTeamTemp.Length > 0 && ! listFilter.Items.Contains(szNewTeamTemp) )
			{
				listFilter.Items.Add(szNewTeamTemp);
			}

			// select item if needed
			if( bSelectRequest )
			{
				// If the entry was not added because it was empty, setting SelectedItem to a value
				// not in the list leaves the selection unchanged.
				listFilter.SelectedItem = szNewTeamTemp;
			}
		}

		public void RemoveFromList(string szItem)
		{
			if(listFilter.Items.Contains(szItem))
			{
				listFilter.Items.Remove(szItem);
				// Clears the site references that pointed at the removed entry so no later draw
				// marks text that is gone.
				if( szItem == ReferenceSite )
				{
					ReferenceSite = string.Empty;
				}
				if( szItem == LocalSite )
				{
					LocalSite = string.Empty;
				}
			}
		}

		public void RemoveFromList(UserControl User)
		{
			string szValue = string.Empty;

			// Getting the reflection value
			PropertyInfo MyProperty = typeof(UserControl).GetProperty(FilterValue);
			szValue = Convert.ToString(MyProperty.GetValue(User,null));
			// if the filter is in alphabetic mode we need to get only the first letter
			if( szValue != string.Empty && m_ListType == elistType.Alpha )
			{
				szValue = szValue.Substring(0,1).ToUpper();
			}

			if( listFilter.Items.Contains(szValue) )
			{
				RemoveFromList(szValue);
			}
		}

		/// <summary>
		/// When the user select an item in the list this function filter the kind of user shown
		/// in the main form. it check users and apply the filter.
		/// </summary>
		public void ApplyFilter()
		{
			if (ParentForm != null)
			{
				try
				{
					UserControl User;
					string szSelected=string.Empty;
					string szCurrentValue=string.Empty;
					// Set value to selected item or the item that displays all users.

					if ( listFilter.SelectedIndex != -1)
					{
						// selected item
						szSelected = listFilter.Items[listFilter.SelectedIndex].ToString();
					}
					else
					{
						szSelected = szAllCards;
					}

					
					// A null property value reads as empty. Any other failure while reading a
					// card is swallowed by the catch below and leaves the remaining cards with
					// their previous visibility.
					IEnumerator Enumerator = ((BlfForm)ParentForm).m_UserArray.GetArray(UserArray.eArray.Cards).GetEnumerator();
					while (Enumerator.MoveNext())
					{
						User = (UserControl)Enumerator.Current;

                        // Getting the reflection value
						PropertyInfo MyProperty = typeof(UserControl).GetProperty(FilterValue);
						szCurrentValue = Convert.ToString(MyProperty.GetValue(User,null));
	
						// In Alpha mode the value is upper-cased so StartsWith matches the
						// upper-case letter entries; for "smith" and entry "S" it becomes "SMITH"
						// and matches.
						if( ListType == elistType.Alpha )
							szCurrentValue = szCurrentValue.ToUpper();

						// Preferred cards stay visible whatever entry is selected.
						if( User.Preferred )
						{
							// Always put Preferred card visible
							User.FilterVisible = true;
						}
						else if( ListType == elistType.Names )
						{
							if( szSelected.Equals(szAllCards) || szSelected.Equals(szCurrentValue) )
							{
								User.FilterVisible = true;
							}
							else
							{
								User.FilterVisible = false;
							}
						}
						else
						{
							if( szSelected.Equals(szAllCards) || szCurrentValue.StartsWith(szSelected) )
							{
								User.FilterVisible = true;
							}
							else
							{
								User.FilterVisible = false;
							}
						}
					}
				}
				catch {}
			}
		}

		/// <summary>
		/// Return the collection of item of listFilter except the szAllCards
		/// This function will be used in PropertyPage
		/// </summary>
		/// <returns></returns>
		public StringCollection GetList()
		{
			StringCollection szListOfElement = new StringCollection();
			IEnumerator myEnumerator = listFilter.Items.GetEnumerator();
			myEnumerator.Reset();
			while (myEnumerator.MoveNext())
			{
				if( (string) (myEnumerator.Current) != szAllCards )
					szListOfElement.Add((string)myEnumerator.Current);
			}
			return szListOfElement;
		}

		/// <summary>
		/// Clear list except for szAllCards
		/// </summary>
		public void ClearList()
		{
			listFilter.Items.Clear();
			listFilter.Items.Add(szAllCards);
			listFilter.SelectedIndex = 0;
			ReferenceSite = string.Empty;
			LocalSite = string.Empty;
		}

		/// <summary>
		/// This function is used for DragAndDrop operation
		/// </summary>
		/// <param name="Pos">Point object on which the DragAndDrop occured</param>
		/// <returns></returns>
		public string GetItemFromPoint(Point Pos)
		{
			string szName = string.Empty;
			// Get the item index from the point
			int nItemIndex = listFilter.IndexFromPoint(listFilter.PointToClient(Pos));

			if( nItemIndex != -1 )
			{
				// Get the name stored in this item
				szName = listFilter.Items[nItemIndex] as string;
				if( szName == szAllCards )
					szName=string.Empty;
			}

			return szName;
		}

		public bool Contains(string szItem)
		{
			bool bReturn = false;
			if( szItem != szAllCards && listFilter.Items.Contains(szItem) )
			{
				bReturn = true;
			}
			return bReturn;
		}

		public Point ListFilterPointToScreen(Point Origin)
		{
			return listFilter.PointToScreen(Origin);
		}

		#region protected function callback
		protected void DoFilterChanged()
		{
			if(FilterChanged != null)
			{
				FilterChanged( this, System.EventArgs.Empty );
			}
		}
		#endregion

		#region private function
		private void listFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Without a parent form there are no cards to filter, so selection changes during
			// construction do nothing.
			if( ParentForm != null )
			{
				ApplyFilter();
				// Parent.Parent is assumed to exist whenever ParentForm does; the whole container
				// is repainted so cards hidden or shown by the filter update at once.
				Parent.Parent.Invalidate(true);
				DoFilterChanged();
			}
		}

		private void listFilter_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( ListFilterMouseDown != null )
			{
				ListFilterMouseDown( this, e);
			}
		}

		private void listFilter_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( ListFilterMouseMove != null )
			{
				ListFilterMouseMove( this, e);
			}
		}

		private void listFilter_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( ListFilterMouseUp != null )
			{
				ListFilterMouseUp( this, e);
			}
		}

		internal void Edit(string szItem)
		{
			if( m_bEditable==true )
			{
				int nIndex=listFilter.FindStringExact(szItem);
				if( nIndex != -1 )
				{
					// The index is kept so the Leave handler writes the new text back into the
					// same entry.
					m_EditedItem=nIndex;
					Rectangle R = listFilter.GetItemRectangle(nIndex);
					// The edit box lives in panel3, so the item rectangle is converted from list
					// coordinates through screen coordinates to panel3 coordinates to sit over the
					// entry.
					textEditBox.Location = panel3.PointToClient(listFilter.PointToScreen(R.Location));
					textEditBox.Size = R.Size;
					textEditBox.Text = szItem;
					textEditBox.Visible = true;
					textEditBox.BringToFront();
					textEditBox.Focus();
				}
			}
		}
		private void textEditBox_Leave(object sender, System.EventArgs e)
		{
			// An empty name or one already in the list is dropped: the entry keeps its old text
			// and no event is raised. Nothing is renamed when no handler is attached.
			if( ListItemChanged != null && textEditBox.Text.Length != 0 
				&& ! listFilter.Items.Contains(textEditBox.Text) )
			{
				// item changed send event
				ListItemChangedEventArgs args= new ListItemChangedEventArgs();
				args.NewText = textEditBox.Text;
				args.Index = m_EditedItem;
				args.OldText = (listFilter.Items[m_EditedItem]) as string;

				// change item 
				listFilter.Items[m_EditedItem] = textEditBox.Text;

				// fire event
				ListItemChanged(this,args);
			}
			// reset all values
			textEditBox.Visible=false;
			m_EditedItem=-1;

		}

		private void listFilter_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Insert starts a rename; the "All" entry is never editable because SelectedItem
			// returns an empty string for it.
			if( e.KeyCode == System.Windows.Forms.Keys.Insert && SelectedItem.Length != 0)
			{
				// start rename action
				Edit(SelectedItem);
			}
		}

		private void textEditBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Up, Down or Enter move focus back to the list, which raises Leave and commits the
			// edit.
			if( e.KeyCode == System.Windows.Forms.Keys.Enter
				|| e.KeyCode == Keys.Up || e.KeyCode == Keys.Down )
			{
				// focus on list
				listFilter.Focus();
			}
		}


		private void listFilter_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			e.DrawBackground();
			System.Drawing.SolidBrush Brush;
			bool bSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			// e.Index can be -1 when the list is empty; drawing relies on "All" always being
			// present.
			string szText = listFilter.Items[e.Index].ToString();
			
			if(bSelected)
			{
				Brush = m_HighlightBrush;
			}
			else
			{
				Brush = m_NormalBrush;
				if( m_colSitesOutOfService.Contains(szText) )
				{
					// Out-of-service sites are greyed only when not selected, so the highlight
					// stays readable.
					Brush = new SolidBrush(SystemColors.GrayText);
				}
			}

			// local site is drawn in bold
			FontStyle FontStyle=FontStyle.Regular;
			if( szText == m_LocalSite )
			{
				FontStyle|=FontStyle.Bold;
			}
			// A new Font is built per item so the local site can be bold without changing the
			// control's font.
			using( Font MyFont = new Font(Font,FontStyle) )
			{
				e.Graphics.DrawString(szText, MyFont, Brush, e.Bounds);
			}
			if( Brush != m_HighlightBrush && Brush != m_NormalBrush )
			{
				Brush.Dispose();
			}
			e.DrawFocusRectangle();
		}

		
		#endregion
	}
}
