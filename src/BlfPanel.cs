/*
 * Shows the user cards held in the parent BlfForm's m_UserArray in two stacked panels. A top strip
 * holds the preferred cards, laid out in rows, and a scrolling area below holds the rest, laid out
 * in columns, with a splitter between them. A context menu chooses name or phone titles and
 * ascending or descending order; each choice updates the menu checks, the attached IBlfFilter,
 * every card's title and the comparer, then re-sorts the Cards array and lays the panels out
 * again. All layout goes through SetUserControls, which marshals onto the UI thread and calls
 * UserControlsLayout for each array. That pass moves each card into its panel, places it, and
 * hides non-preferred cards that the filter or ShouldBeDisplayed rejects. The strip appears with
 * its first card, hides when empty, and is sized to fit its cards by splitter1_DoubleClick; many
 * methods need the panel to sit on a BlfForm, since they cast ParentForm to reach the card array.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using AocCommon;
using AocDial.Supervision;
using System.Runtime.InteropServices;

namespace vellaTra
{
    /// <summary>
    /// A WinForms control hosted on a BlfForm. The cards it shows belong to that form's
    /// m_UserArray, which is split into a Preferred array and a Cards array. They are moved between
    /// this control's two sub-panels rather than owned by it. ComVisible(false) keeps the type
    /// hidden from COM clients despite the fixed Guid.
    /// </summary>
    [GuidAttribute("DCB97C67-4FCA-416d-912C-531CE8465978")]
    [ComVisibleAttribute(false)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class BlfPanel : System.Windows.Forms.UserControl
    {
        #region Designer Controls
        private System.Windows.Forms.Panel panelBaseBlf;
        protected System.Windows.Forms.ContextMenu TabContextMenu;
        private System.Windows.Forms.MenuItem tabMenuNames;
        private System.Windows.Forms.MenuItem tabMenuPhones;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem tabMenuAscending;
        private System.Windows.Forms.MenuItem tabMenuDescending;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem tabMenuFullSizeCards;
        private System.Windows.Forms.MenuItem tabMenuCompactCards;
        /// <summary>
        /// cardsPanel fills the space below the splitter and scrolls; preferredPanel is docked at
        /// the top and holds the preferred strip.
        /// </summary>
        private System.Windows.Forms.Panel cardsPanel;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel preferredPanel;
        private System.Windows.Forms.Panel panel1;
        #endregion

        #region Constructor / Initialize
        public BlfPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the menu items it receives must already
            // exist.
            cLocalizeBlf.Localizer.LocalizeMenu(this.TabContextMenu);
            // Matches the designer defaults, where Names and Sort Ascending start checked, so the
            // comparer agrees with the menu until SetFilterControl or a menu click changes both.
            CurrentComparer = CompareNameAscending;
            this.preferredPanel.ControlAdded += new ControlEventHandler(preferredPanel_ControlAdded);
            this.preferredPanel.ControlRemoved += new ControlEventHandler(preferredPanel_ControlRemoved);
            // The strip and its splitter start hidden, with the strip at height 0;
            // preferredPanel_ControlAdded shows them when the first preferred card is added.
            preferredPanel.Visible = false;
            preferredPanel.Height = 0;
            splitter1.Visible = false;
            // While ParentForm is still null, as it is in the constructor, _SetUserControls skips
            // its work; layout happens on later calls such as the VisibleChanged handler.
            SetUserControls();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelBaseBlf = new System.Windows.Forms.Panel();
            this.TabContextMenu = new System.Windows.Forms.ContextMenu();
            this.tabMenuNames = new System.Windows.Forms.MenuItem();
            this.tabMenuPhones = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.tabMenuAscending = new System.Windows.Forms.MenuItem();
            this.tabMenuDescending = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.tabMenuCompactCards = new System.Windows.Forms.MenuItem();
            this.tabMenuFullSizeCards = new System.Windows.Forms.MenuItem();
            this.cardsPanel = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.preferredPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelBaseBlf.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            this.panelBaseBlf.Controls.Add(this.panel1);
            this.panelBaseBlf.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBaseBlf.Location = new System.Drawing.Point(0, 0);
            this.panelBaseBlf.Name = "panelBaseBlf";
            this.panelBaseBlf.Size = new System.Drawing.Size(869, 553);
            this.panelBaseBlf.TabIndex = 0;
            this.TabContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.tabMenuNames,
            this.tabMenuPhones,
            this.menuItem3,
            this.tabMenuAscending,
            this.tabMenuDescending,
            this.menuItem1,
            this.tabMenuCompactCards,
            this.tabMenuFullSizeCards});
            this.tabMenuNames.Checked = true;
            this.tabMenuNames.Index = 0;
            this.tabMenuNames.Text = "2150=Names";
            this.tabMenuNames.Click += new System.EventHandler(this.tabMenuNames_Click);
            this.tabMenuPhones.Index = 1;
            this.tabMenuPhones.Text = "2151=Phones";
            this.tabMenuPhones.Click += new System.EventHandler(this.tabMenuPhones_Click);
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "-";
            this.tabMenuAscending.Checked = true;
            this.tabMenuAscending.Index = 3;
            this.tabMenuAscending.Text = "2152=Sort Ascending";
            this.tabMenuAscending.Click += new System.EventHandler(this.tabMenuAscending_Click);
            this.tabMenuDescending.Index = 4;
            this.tabMenuDescending.Text = "2153=Sort Descending";
            this.tabMenuDescending.Click += new System.EventHandler(this.tabMenuDescending_Click);
            this.menuItem1.Index = 5;
            this.menuItem1.Text = "-";
            this.menuItem1.Visible = false;
            this.tabMenuCompactCards.Checked = true;
            this.tabMenuCompactCards.Index = 6;
            this.tabMenuCompactCards.Text = "2156=Compact Cards";
            this.tabMenuCompactCards.Visible = false;
            this.tabMenuCompactCards.Click += new System.EventHandler(this.tabMenuCompactCards_Click);
            this.tabMenuFullSizeCards.Index = 7;
            this.tabMenuFullSizeCards.Text = "2155=Full-Size Cards";
            this.tabMenuFullSizeCards.Visible = false;
            this.tabMenuFullSizeCards.Click += new System.EventHandler(this.tabMenuFullSizeCards_Click);
            this.cardsPanel.AutoScroll = true;
            this.cardsPanel.BackColor = System.Drawing.Color.White;
            this.cardsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cardsPanel.Location = new System.Drawing.Point(0, 13);
            this.cardsPanel.Name = "cardsPanel";
            this.cardsPanel.Size = new System.Drawing.Size(869, 540);
            this.cardsPanel.TabIndex = 2;
            this.cardsPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.cardsPanel_Layout);
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 10);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(869, 3);
            this.splitter1.TabIndex = 7;
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
            this.splitter1.Move += new System.EventHandler(this.splitter1_Move);
            this.splitter1.DoubleClick += new System.EventHandler(this.splitter1_DoubleClick);
            this.preferredPanel.AutoScroll = true;
            this.preferredPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.preferredPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.preferredPanel.Location = new System.Drawing.Point(0, 0);
            this.preferredPanel.Name = "preferredPanel";
            this.preferredPanel.Size = new System.Drawing.Size(869, 10);
            this.preferredPanel.TabIndex = 4;
            this.preferredPanel.Resize += new System.EventHandler(this.preferredPanel_Resize);
            this.preferredPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.preferredPanel_Layout);
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.cardsPanel);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.preferredPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(869, 553);
            this.panel1.TabIndex = 3;
            this.ContextMenu = this.TabContextMenu;
            this.Controls.Add(this.panelBaseBlf);
            this.Name = "BlfPanel";
            this.Size = new System.Drawing.Size(869, 553);
            this.VisibleChanged += new System.EventHandler(this.BlfPanel_VisibleChanged);
            this.Load += new System.EventHandler(this.BlfPanel_Load);
            this.panelBaseBlf.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region UserControl array & filter
        /// <summary>
        /// Only registers the card with the filter, if one is set. It doesn't put the card in a
        /// panel; AddUserControlsToPanel or the next layout pass does that, since
        /// UserControlsLayout moves any card that isn't already in its panel.
        /// </summary>
        public virtual void AddControl(UserControl User)
        {
            if (m_Filter != null)
            {
                m_Filter.AddToList(User);
            }
        }
        /// <summary>
        /// The filter entry is dropped only when no card in the form's m_UserArray has the same
        /// filter value as User, so a value shared by several cards stays listed until the last of
        /// them goes. The card is then detached from both panels, which covers either placement.
        /// </summary>
        public virtual void RemoveControl(UserControl User)
        {
            bool bFilterValueStillAvailable = false;
            // Requires the panel to be on a BlfForm; the cast and the m_UserArray access fail
            // otherwise.
            foreach (UserControl CurrentControl in ((BlfForm)this.ParentForm).m_UserArray)
            {
                if (m_Filter != null && m_Filter.IsSameFilterValue(User, CurrentControl))
                {
                    bFilterValueStillAvailable = true;
                    break;
                }
            }
            if (!bFilterValueStillAvailable && m_Filter != null)
            {
                m_Filter.RemoveFromList(User);
            }
            this.preferredPanel.Controls.Remove(User);
            this.cardsPanel.Controls.Remove(User);
        }
        /// <summary>
        /// Lays both arrays out, then reuses the splitter double-click handler to fit the strip's
        /// height. The order matters because that handler measures the card bottoms set by the
        /// layout.
        /// </summary>
        public void UserChangedList()
        {
            SetUserControls();
            splitter1_DoubleClick( this , new EventArgs() );
        }
        /// <summary>
        /// Any exception from the filter is swallowed, so the caller isn't told of a failed filter.
        /// </summary>
        public void ApplyFilter()
        {
            try
            {
                if (m_Filter != null)
                {
                    m_Filter.ApplyFilter();
                }
            }
            catch
            {
            }
        }
        #endregion

        #region UserControl display
        /// <summary>
        /// Moves every card of the form's array into the strip or the cards area according to its
        /// Preferred flag; positions are set later by UserControlsLayout. Adding to preferredPanel
        /// fires preferredPanel_ControlAdded, which reveals the strip.
        /// </summary>
        internal void AddUserControlsToPanel()
        {
            foreach (UserControl CurrentControl in ((BlfForm)this.ParentForm).m_UserArray)
            {
                if (CurrentControl.Preferred)
                {
                    this.preferredPanel.Controls.Add(CurrentControl);
                }
                else
                {
                    this.cardsPanel.Controls.Add(CurrentControl);
                }
            }
        }
        /// <summary>
        /// Preferred cards are always shown. Otherwise, a card at a RemoteOffice site is shown in
        /// phone-title mode (Names unchecked) whatever its names. Every other card needs both names
        /// non-null and at least one of them non-empty: FirstName "" with a non-empty LastName
        /// passes, while a null FirstName fails.
        /// </summary>
        private bool ShouldBeDisplayed(UserControl CurrentControl)
        {
            bool bShouldBeDisplayed = false;
            if (CurrentControl.Preferred || (CurrentControl.Device.Site.Location == SiteLocation.RemoteOffice && !this.tabMenuNames.Checked))
            {
                bShouldBeDisplayed = true;
            }
            else if (CurrentControl.FirstName != null && CurrentControl.LastName != null)
            {
                if (CurrentControl.FirstName.Length > 0 || CurrentControl.LastName.Length > 0)
                {
                    bShouldBeDisplayed = true;
                }
            }
            return bShouldBeDisplayed;
        }
        /// <summary>
        /// Walks the array in order and positions each shown card relative to the last placed one,
        /// kept in rectMax. rectMax starts as an empty rectangle at the panel's DisplayRectangle
        /// origin. Non-preferred cards fill columns from top to bottom; preferred cards fill rows
        /// from left to right. Hidden cards get Visible false and don't move rectMax, so they leave
        /// no gap.
        /// </summary>
        private void UserControlsLayout(ArrayList arrayControls, Panel currentPanel, int Height, HScrollBar currentHScrollBar, int Capacity, bool bUpdateHeight)
        {
            //Hupdate computes the effective visible part of the panel (panel size - the non visible scrollbar height)
            int hUpdate = currentPanel.Height - SystemInformation.HorizontalScrollBarHeight -1;
            //Wupdate computes the effective visible width of the panel  (panel size)
            int wUpdate = currentPanel.Width ;
            //computes the maximum useful rectangle (limit of potential new controls) including the margin spaces.
            Rectangle rectMax = new Rectangle(currentPanel.DisplayRectangle.X,currentPanel.DisplayRectangle.Y, 0, 0 );
            // bStartNewLine adds the margin once, to the first card placed in the non-wrapping
            // branch; later cards in that branch reuse rectMax's X or Y directly.
            Point pControl = new Point(0,0);
            bool bStartNewLine = true;
            //boucle we enum the ArrayControls, then we find the way to put the visible usercontrol on the panel.
            //this is the core of the UserControl display
            IEnumerator myEnumerator = arrayControls.GetEnumerator();
            myEnumerator.Reset();
            // The strip's Resize handler is detached for the pass and reattached at the end, so
            // moving cards doesn't start preferredPanel_Resize and a nested layout midway.
            preferredPanel.Resize -= new System.EventHandler(preferredPanel_Resize);

            while (myEnumerator.MoveNext())
            {
                UserControl CurrentControl = myEnumerator.Current as UserControl;
                // A card that sits in another panel is moved into this one before it is placed;
                // Controls.Add takes it out of its old parent.
                if (CurrentControl.Parent != currentPanel)
                {
                    currentPanel.Controls.Add(CurrentControl);
                }

                // Non-preferred cards need both FilterVisible and ShouldBeDisplayed; preferred
                // cards skip the filter check.
                if( !CurrentControl.Preferred)
                {
                    if (CurrentControl.FilterVisible && ShouldBeDisplayed(CurrentControl))
                    {
                        // Column wrap: a card that would end past hUpdate starts a new column at Y
                        // 4, 4 pixels right of the last placed card. Take a panel 200 high, a
                        // 17-pixel scrollbar (hUpdate 182) and 20-high cards starting at Y 0.
                        // Their bottoms run 24, 48 and so on up to 168, and the eighth card wraps
                        // (168+20+4 = 192 > 182), so each column holds seven. The new column's X
                        // depends only on the width of the previous column's last card.
                        if (rectMax.Bottom + CurrentControl.Height + displayYMargin > hUpdate)
                        {
                            pControl.X = rectMax.Right + displayXMargin;
                            pControl.Y = displayYMargin;
                            CurrentControl.Location = pControl;
                            rectMax.Location = CurrentControl.Location;
                            rectMax.Size = CurrentControl.Size;
                        }
                        else
                        {
                            // Stacks the card 4 pixels below the last one. Only the first card
                            // placed this way gets the extra 4-pixel X margin; the rest of the
                            // column keeps that X.
                            if (bStartNewLine)
                            {
                                pControl.X = rectMax.X + displayXMargin;
                                bStartNewLine = false;
                            }
                            else
                            {
                                pControl.X = rectMax.X;
                            }
                            pControl.Y = rectMax.Bottom + displayYMargin;
                            CurrentControl.Location = pControl;
                            rectMax.Location = CurrentControl.Location;
                            rectMax.Size = CurrentControl.Size;
                        }
                        CurrentControl.Visible = true;
                    }
                    else
                    {
                        CurrentControl.Visible = false;
                    }
                }
                else
                {
                    // Preferred is true in this branch, so ShouldBeDisplayed returns true and the
                    // card is placed regardless of FilterVisible.
                    if (ShouldBeDisplayed(CurrentControl))
                    {
                        // Row wrap for preferred cards. A card that, placed 4 pixels right of the
                        // last one, would pass the panel width goes to X 4, 4 pixels below the last
                        // placed card.
                        if (rectMax.Right + CurrentControl.Width + displayXMargin > wUpdate)
                        {
                            pControl.X = displayXMargin;
                            pControl.Y = rectMax.Bottom + displayYMargin ;
                            CurrentControl.Location = pControl;
                            rectMax.Location = CurrentControl.Location;
                            rectMax.Size = CurrentControl.Size;
                        }
                        else
                        {
                            // Otherwise the card goes 4 pixels right of the last one, on the same
                            // row; the first card placed this way also gets a 4-pixel Y margin.
                            // For 296-wide cards in an 869-wide strip starting at X 0, cards land
                            // at X 4 and 304, and the third wraps (600+296+4 = 900 > 869).
                            pControl.X = rectMax.Right + displayXMargin;
                            if ( bStartNewLine )
                            {
                                pControl.Y = rectMax.Y + displayYMargin;
                                bStartNewLine = false;
                            }
                            else
                            {
                                pControl.Y = rectMax.Y ;
                            }                            
                            CurrentControl.Location = pControl;
                            rectMax.Location = CurrentControl.Location;
                            rectMax.Size = CurrentControl.Size;
                        }
                        CurrentControl.Visible = true;
                    }
                    else
                    {
                        CurrentControl.Visible = false;
                    }
                    // Called for every preferred card on every pass, whether shown or not.
                    CurrentControl.GetPartialUserProfile();
                }
            }
            myEnumerator.Reset();
            preferredPanel.Resize += new System.EventHandler(preferredPanel_Resize);
        }

        [ComVisibleAttribute(false)]
        private delegate void SetUserControlsDelegate(bool bUpdateHeight);

        private void SetUserControls()
        {
            SetUserControls( true );
        }

        /// <summary>
        /// Runs the layout directly on the UI thread; from any other thread, it blocks on Invoke
        /// until the UI thread has run it.
        /// </summary>
        private void SetUserControls(bool bUpdateHeight)
        {
            if (this.InvokeRequired == false)
            {
                _SetUserControls(bUpdateHeight );
            }
            else
            {
                SetUserControlsDelegate d = new SetUserControlsDelegate(this._SetUserControls);
                this.Invoke(d, new object[] { bUpdateHeight });
            }
        }
        /// <summary>
        /// Same marshalling as the single-argument overload, for laying out one array only.
        /// </summary>
        private void SetUserControls(bool bUpdateHeight, UserArray.eArray eArrayToCount)
        {
            if (this.InvokeRequired == false)
            {
                _SetUserControls(bUpdateHeight, eArrayToCount);
            }
            else
            {
                SetUserControlsDelegate2 d = new SetUserControlsDelegate2(this._SetUserControls);
                this.Invoke(d, new object[] { bUpdateHeight, eArrayToCount });
            }
        }
        private delegate void SetUserControlsDelegate2(bool bUpdateHeight, UserArray.eArray eArrayToCount );
        private delegate void _SetUserControlsDelegate(bool bUpdateHeight, UserArray.eArray eArrayToCount);

        /// <summary>
        /// Lays out the preferred strip first, then the cards area.
        /// </summary>
        private void _SetUserControls(bool bUpdateHeight)
        {
            _SetUserControls(bUpdateHeight, UserArray.eArray.Preferred);
            _SetUserControls(bUpdateHeight, UserArray.eArray.Cards);
        }

        /// <summary>
        /// Lays out one array. If reached off the UI thread, it logs the call and re-invokes itself
        /// there. Nothing happens until the panel sits on a form. Any exception during layout, such
        /// as a failed cast when the parent isn't a BlfForm, is logged and ends the pass.
        /// </summary>
        private void _SetUserControls(bool bUpdateHeight, UserArray.eArray eArrayToCount)
        {
            if (this.InvokeRequired == true)
            {
                if (BlfForm.m_GLog != null) BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.Minor, Category.ProgramError, this.ToString() + " _SetUserControls() bad thread.");
                //Delegate the function to the main thread.
                _SetUserControlsDelegate d = new _SetUserControlsDelegate(this._SetUserControls);
                this.Invoke(d, new object[] { bUpdateHeight, eArrayToCount });
            }
            else
            {
                if (this.ParentForm != null)
                {
                    try
                    {
                        switch (eArrayToCount)
                        {
                            case UserArray.eArray.Preferred :
                                // An empty Preferred array hides the strip and splitter without
                                // touching the cards area. Otherwise the current width is
                                // recorded, so that preferredPanel_Resize reacts only to a later
                                // change of width.
                                if (((BlfForm)this.ParentForm).m_UserArray.ArrayCount(UserArray.eArray.Preferred) == 0)
                                {
                                    splitter1.Visible = false;
                                    preferredPanel.Visible = false;
                                }
                                else
                                {
                                    // Suspending layout batches the card moves into one layout of
                                    // the panel when ResumeLayout runs.
                                    preferredPanel.SuspendLayout();
                                    m_currentPreferredPanelWidth = preferredPanel.Width;
                                    UserControlsLayout(((BlfForm)this.ParentForm).m_UserArray.GetArray(UserArray.eArray.Preferred), preferredPanel, 20, null, m_PreferredPanelCapacity, bUpdateHeight);
                                    preferredPanel.ResumeLayout();
                                }
                                break;
                            case UserArray.eArray.Cards:
                                cardsPanel.SuspendLayout();
                                UserControlsLayout(((BlfForm)this.ParentForm).m_UserArray.GetArray(UserArray.eArray.Cards), cardsPanel, 20, null, m_CardsPanelCapacity, bUpdateHeight);
                                cardsPanel.ResumeLayout();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (BlfForm.m_GLog != null) BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.Minor, Category.ProgramError, this.ToString() + "Error in SetUserControls: " + ex.Message);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void SetListFilterWidth(int Width)
        {
        }
        #endregion

        /// <summary>
        /// Pushes the menu's title mode to every card in the form's array, preferred ones included,
        /// and asks each card to redraw its title. Names checked gives Name; anything else gives
        /// Phone.
        /// </summary>
        public void UpdateTitles()
        {
            UserControl.eTitleDisplayMode eTitleMode = UserControl.eTitleDisplayMode.Name;
            if (this.tabMenuNames.Checked)
            {
                eTitleMode = UserControl.eTitleDisplayMode.Name;
            }
            else
            {
                eTitleMode = UserControl.eTitleDisplayMode.Phone;
            }
            foreach (UserControl CurrentControl in ((BlfForm)this.ParentForm).m_UserArray)
            {
                CurrentControl.TitleDisplayMode = eTitleMode;
                CurrentControl.UpdateTitleDisplay();
            }
        }
        /// <summary>
        /// Uses the same rule as UpdateTitles, read from the Names check alone.
        /// </summary>
        public UserControl.eTitleDisplayMode GetTitleMode()
        {
            UserControl.eTitleDisplayMode eTitleMode;

            if (this.tabMenuNames.Checked)
            {
                eTitleMode = UserControl.eTitleDisplayMode.Name;
            }
            else
            {
                eTitleMode = UserControl.eTitleDisplayMode.Phone;
            }
            return eTitleMode;
        }
        #region User Cards Helper

        /// <summary>
        /// Counts the slots that fit by stepping a point through a grid of 148-pixel-wide cells, 68
        /// high in the strip and 20 high elsewhere. It stops once the point or the cell's far
        /// corner falls outside DisplayRectangle, and a row continues while X plus 296 is under the
        /// width. For a 600x100 cards panel at origin 0,0, X runs 0, 148, 296 and 444, giving 4 per
        /// row. Rows at Y 0, 20, 40 and 60 fit, but at Y 80 the corner Y of 100 lies outside, so
        /// the count is 16.
        /// </summary>
        private int ComputeDisplayableControlsNb(Panel currentPanel)
        {
            Point point = new Point(0, 0);

            int controlWidth = 296;

            int controlHeight;
            int nb_cards = 0;
            if (currentPanel == this.preferredPanel)
                controlHeight = 68;
            else
                controlHeight = 20;

            while ((currentPanel.DisplayRectangle.Contains(point)) &&
                (currentPanel.DisplayRectangle.Contains(
                (point.X + 148), (point.Y + controlHeight))))
            {
                if ((point.X + controlWidth < currentPanel.DisplayRectangle.Width)
                    || (point.X < 0))
                {
                    point.Offset(148, 0);
                }
                else
                {
                    // set the x coordinate to the insertion point for new controls
                    point.X = 0;

                    // set the y coordinate so new controls are placed on a new line
                    point.Offset(0, controlHeight);
                }
                nb_cards++;
            }

            BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.ApplicationHealth,
                this.ToString() + " Panel " + currentPanel.Name + " can contain " + nb_cards.ToString() + " UserControls");

            return nb_cards;
        }
        /// <summary>
        /// Recomputes both capacities and returns true when either differs from its previous value.
        /// Both start at -1 and a count is never negative, so the first call always returns true.
        /// </summary>
        public bool ComputeCapacity()
        {
            bool bReturn = false;
            int preferred_max = m_PreferredPanelCapacity;
            int card_max = m_CardsPanelCapacity;
            m_PreferredPanelCapacity = ComputeDisplayableControlsNb(preferredPanel);
            m_CardsPanelCapacity = ComputeDisplayableControlsNb(cardsPanel);
            if(preferred_max != m_PreferredPanelCapacity || card_max != m_CardsPanelCapacity)
                bReturn = true;
            return bReturn;
        }

        #endregion

        #region Filter Attributes
        /// <summary>
        /// Adopts the filter's stored sort and title modes by setting the menu checks and
        /// CurrentComparer from them. Descending picks the descending comparers and any other
        /// sorting mode the ascending ones; Phone picks the Edn comparers and any other title mode
        /// the name ones. It doesn't re-sort, retitle or lay out. The FilterChanged subscription
        /// relays later filter changes to the Cards layout, and each call adds another subscription
        /// to the filter it is given.
        /// </summary>
        public void SetFilterControl(IBlfFilter blfFilter)
        {
            m_Filter = blfFilter;
            m_Filter.FilterChanged += new System.EventHandler(m_Filter_FilterChanged);
            if (m_Filter.CurrentSortingMode == SortingMode.Descending)
            {
                this.tabMenuDescending.Checked = true;
                this.tabMenuAscending.Checked = false;
                if (m_Filter.CurrentTitleMode == TitleMode.Phone)
                {
                    this.tabMenuPhones.Checked = true;
                    this.tabMenuNames.Checked = false;
                    this.CurrentComparer = this.ComparePhoneDescending;
                }
                else
                {
                    this.tabMenuPhones.Checked = false;
                    this.tabMenuNames.Checked = true;
                    this.CurrentComparer = this.CompareNameDescending;
                }
            }
            else
            {
                this.tabMenuDescending.Checked = false;
                this.tabMenuAscending.Checked = true;
                if (m_Filter.CurrentTitleMode == TitleMode.Phone)
                {
                    this.tabMenuPhones.Checked = true;
                    this.tabMenuNames.Checked = false;
                    this.CurrentComparer = this.ComparePhoneAscending;
                }
                else
                {
                    this.tabMenuPhones.Checked = false;
                    this.tabMenuNames.Checked = true;
                    this.CurrentComparer = this.CompareNameAscending;
                }
            }
        }

        /// <summary>
        /// Orders cards by Edn through its CompareTo; the descending version swaps the operands.
        /// Both use direct casts, so an item of another type throws InvalidCastException.
        /// </summary>
        private class comparePhoneAscending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                UserControl userControl1 = (UserControl)x;
                UserControl userControl2 = (UserControl)y;
                return userControl1.Edn.CompareTo(userControl2.Edn);
            }
        }
        private class comparePhoneDescending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                UserControl userControl1 = (UserControl)x;
                UserControl userControl2 = (UserControl)y;
                return userControl2.Edn.CompareTo(userControl1.Edn);
            }
        }
        private class compareLastNameAscending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                UserControl userControl1 = x as UserControl;
                UserControl userControl2 = y as UserControl;

                int iResult = 0;

                // Sorts by last name, then first name, then Edn, so that cards with equal names
                // get a stable order. A null name sorts ahead of every other name.
                iResult = string.Compare(userControl1.LastName, userControl2.LastName);
                if (iResult == 0)
                {
                    iResult = string.Compare(userControl1.FirstName, userControl2.FirstName);
                    if (iResult == 0)
                    {
                        iResult = userControl1.Edn.CompareTo(userControl2.Edn);
                    }
                }

                return iResult;
            }
        }
        /// <summary>
        /// Mirrors the ascending name comparer with every comparison's operands swapped. Ties on
        /// both names therefore fall back to Edn descending, and null names sort after all others.
        /// </summary>
        private class compareLastNameDescending : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(Object x, Object y)
            {
                UserControl userControl1 = x as UserControl;
                UserControl userControl2 = y as UserControl;

                int iResult = 0;

                iResult = string.Compare(userControl2.LastName, userControl1.LastName);
                if (iResult == 0)
                {
                    iResult = string.Compare(userControl2.FirstName, userControl1.FirstName);
                    if (iResult == 0)
                    {
                        iResult = userControl2.Edn.CompareTo(userControl1.Edn);
                    }
                }

                return iResult;
            }
        }

        /// <summary>
        /// Null until SetFilterControl; the other methods that use it check for null first.
        /// </summary>
        private IBlfFilter m_Filter;
        /// <summary>
        /// Shared comparer instances. CurrentComparer is set to one of them by the constructor, by
        /// SetFilterControl and by the sort and title menu handlers.
        /// </summary>
        public System.Collections.IComparer CompareNameAscending = new compareLastNameAscending();
        public System.Collections.IComparer CompareNameDescending = new compareLastNameDescending();
        public System.Collections.IComparer ComparePhoneAscending = new comparePhoneAscending();
        public System.Collections.IComparer ComparePhoneDescending = new comparePhoneDescending();
        public System.Collections.IComparer CurrentComparer;
        /// <summary>
        /// Set by the compact and full-size menu handlers; the designer hides those menu items.
        /// </summary>
        public bool CompactCards = false;
        
        private string m_szTeamManagement = string.Empty;

        public string TeamManagement
        {
            get { return m_szTeamManagement; }
            set { m_szTeamManagement = value; }
        }
        private bool m_bEditableTeams = false;
        public bool EditableTeams
        {
            get { return m_bEditableTeams; }
            set { m_bEditableTeams = value; }
        }

        private string m_szTitle = string.Empty;
        public string Title
        {
            get { return m_szTitle; }
            set { m_szTitle = value; }
        }
        #endregion

        #region Form Element Event Handlers
        /// <summary>
        /// A filter change re-lays out only the Cards array, and without a height update; preferred
        /// cards ignore FilterVisible anyway.
        /// </summary>
        private void m_Filter_FilterChanged(object sender, EventArgs e)
        {
            SetUserControls( false, UserArray.eArray.Cards );
        }
        /// <summary>
        /// Each sort and title handler follows the same sequence: swap the two checks, store the
        /// mode in the filter if there is one, and pick the comparer from both check groups. It
        /// then re-sorts only the Cards array and lays both panels out; the Preferred array keeps
        /// its order.
        /// </summary>
        private void tabMenuNames_Click(object sender, System.EventArgs e)
        {
            this.tabMenuPhones.Checked = false;
            this.tabMenuNames.Checked = true;
            if (m_Filter != null)
            {
                m_Filter.CurrentTitleMode = TitleMode.Name;
            }
            this.UpdateTitles();
            if (this.tabMenuAscending.Checked)
            {
                this.CurrentComparer = this.CompareNameAscending;
            }
            else
            {
                this.CurrentComparer = this.CompareNameDescending;
            }
            ((BlfForm)this.ParentForm).m_UserArray.Sort(this.CurrentComparer, UserArray.eArray.Cards);
            SetUserControls();
        }
        /// <summary>
        /// Same sequence as tabMenuNames_Click, choosing an Edn comparer in the current direction.
        /// </summary>
        private void tabMenuPhones_Click(object sender, System.EventArgs e)
        {
            this.tabMenuPhones.Checked = true;
            this.tabMenuNames.Checked = false;
            if (m_Filter != null)
            {
                m_Filter.CurrentTitleMode = TitleMode.Phone;
            }
            this.UpdateTitles();
            if (this.tabMenuAscending.Checked)
            {
                this.CurrentComparer = this.ComparePhoneAscending;
            }
            else
            {
                this.CurrentComparer = this.ComparePhoneDescending;
            }
            ((BlfForm)this.ParentForm).m_UserArray.Sort(CurrentComparer, UserArray.eArray.Cards);
            SetUserControls();
        }
        /// <summary>
        /// Same sequence, keeping the current title kind and choosing its ascending comparer.
        /// </summary>
        private void tabMenuAscending_Click(object sender, System.EventArgs e)
        {
            this.tabMenuAscending.Checked = true;
            this.tabMenuDescending.Checked = false;
            if (m_Filter != null)
            {
                m_Filter.CurrentSortingMode = SortingMode.Ascending;
            }
            if (this.tabMenuNames.Checked)
            {
                this.CurrentComparer = this.CompareNameAscending;
            }
            else
            {
                this.CurrentComparer = this.ComparePhoneAscending;
            }
            ((BlfForm)this.ParentForm).m_UserArray.Sort(this.CurrentComparer, UserArray.eArray.Cards);
            SetUserControls();
        }
        /// <summary>
        /// Same sequence, keeping the current title kind and choosing its descending comparer.
        /// </summary>
        private void tabMenuDescending_Click(object sender, System.EventArgs e)
        {
            this.tabMenuAscending.Checked = false;
            this.tabMenuDescending.Checked = true;
            if (m_Filter != null)
            {
                m_Filter.CurrentSortingMode = SortingMode.Descending;
            }
            if (this.tabMenuNames.Checked)
            {
                this.CurrentComparer = this.CompareNameDescending;
            }
            else
            {
                this.CurrentComparer = this.ComparePhoneDescending;
            }
            ((BlfForm)this.ParentForm).m_UserArray.Sort(this.CurrentComparer, UserArray.eArray.Cards);
            SetUserControls();
        }
        /// <summary>
        /// Only flips the flag and the pair of checks; no layout follows.
        /// </summary>
        private void tabMenuFullSizeCards_Click(object sender, System.EventArgs e)
        {
            this.CompactCards = false;
            this.tabMenuCompactCards.Checked = this.CompactCards;
            this.tabMenuFullSizeCards.Checked = !this.CompactCards;
        }

        private void tabMenuCompactCards_Click(object sender, System.EventArgs e)
        {
            this.CompactCards = true;
            this.tabMenuCompactCards.Checked = this.CompactCards;
            this.tabMenuFullSizeCards.Checked = !this.CompactCards;
        }

        /// <summary>
        /// Re-lays out both arrays on every visibility change, whether the panel is shown or
        /// hidden.
        /// </summary>
        private void BlfPanel_VisibleChanged(object sender, System.EventArgs e)
        {
            SetUserControls();
        }
        /// <summary>
        /// Re-lays out both arrays and then gives focus to the cards area; errors are swallowed.
        /// </summary>
        private void filterControl_FilterChanged(object sender, System.EventArgs e)
        {
            try
            {
                SetUserControls();
                this.cardsPanel.Focus();
            }
            catch
            {
            }
        }

        private void vScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Refreshes the controls to the new position
                SetUserControls( false );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-lays out without a height update; errors are swallowed.
        /// </summary>
        private void CardsScrollBar_ValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                SetUserControls( false );
            }
            catch
            {
            }
        }
        /// <summary>
        /// Public, and subscribed only in BlfPanel_Load, so resizes that happen before Load don't
        /// trigger a layout.
        /// </summary>
        public void BlfPanel_Resize(object sender, System.EventArgs e)
        {
            try
            {
                SetUserControls( false ); // we don't want to update the height while doing resize (because of the desired size adapting itself).
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moving the splitter re-lays out both arrays with a height update.
        /// </summary>
        private void splitter1_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            try
            {
                SetUserControls(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Routes to BlfPanel_Resize, so the layout runs without a height update.
        /// </summary>
        private void splitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            try
            {
                BlfPanel_Resize(sender, EventArgs.Empty);
            }
            catch
            {
            }
        }
        /// <summary>
        /// The Opaque and DoubleBuffer styles apply to this control itself; double buffering
        /// reduces flicker while many cards move.
        /// </summary>
        private void BlfPanel_Load(object sender, EventArgs e)
        {
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            this.Resize += new System.EventHandler(this.BlfPanel_Resize);
        }

        /// <summary>
        /// Keeps AutoScrollMinSize 5 pixels wider than the panel, which brings up the horizontal
        /// scrollbar whose height UserControlsLayout subtracts. For an 869-wide panel it becomes
        /// 874x0. The width check limits the assignment to real width changes instead of every
        /// Layout event.
        /// </summary>
        private void cardsPanel_Layout(object sender, LayoutEventArgs e)
        {
            if (oldCardsPanelWidth != cardsPanel.Width)
            {
                cardsPanel.AutoScrollMinSize = new Size(cardsPanel.Width + 5, 0);
                oldCardsPanelWidth = cardsPanel.Width;
            }
        }

        private void preferredPanel_Layout(object sender, LayoutEventArgs e)
        {            
        }

        /// <summary>
        /// Fits the strip to its cards. The height is the largest Bottom of any UserControl child
        /// plus the 4-pixel margin, with hidden children included. For rows of 68-high cards at Y 4
        /// and 76, the bottoms are 72 and 144, giving 148. A new height also becomes minPanelHeight
        /// and the splitter's MinSize, so the strip can't be dragged smaller than its cards, and
        /// the layout is redone.
        /// </summary>
        private void splitter1_DoubleClick(object sender, EventArgs e)
        {
            // Autosize (h) the preferred user panel
            int iPreferredHeight = 0;
            foreach(Control CurrentControl in this.preferredPanel.Controls)
            {
                UserControl u = null;
                if (CurrentControl is UserControl)
                {
                    u = CurrentControl as UserControl;
                    if (u.Bottom + displayYMargin > iPreferredHeight) iPreferredHeight = u.Bottom + displayYMargin;
                }
            }
            // A height of 0 means the strip holds no cards, so it collapses to height 0 with
            // scrolling off.
            if (iPreferredHeight == 0)
            {
                preferredPanel.AutoScroll = false;
                preferredPanel.Height = 0;
                SetUserControls(true);
            }
            else if (preferredPanel.Height != iPreferredHeight)
            {
                preferredPanel.Height = iPreferredHeight;
                minPanelHeight = iPreferredHeight;
                splitter1.MinSize = minPanelHeight;
                SetUserControls(true);
            }
        }

        /// <summary>
        /// Re-applies the MinSize computed by splitter1_DoubleClick each time the splitter moves.
        /// </summary>
        private void splitter1_Move(object sender, EventArgs e)
        {
            splitter1.MinSize = minPanelHeight;
        }

        // Preferred Visibility code
        private void preferredPanel_ControlAdded(object sender, ControlEventArgs e)
        {
            // Only the first card added while the strip is hidden does anything here: it reveals
            // the splitter and the strip together.
            if (!splitter1.Visible)
            {
                // The card is shown before the strip gets its window: under Mono a card still
                // hidden then stays in its parking window and never appears in the strip.
                e.Control.Visible = true;
                splitter1.Visible = true;
                preferredPanel.Visible = true;
            }
        }

        /// <summary>
        /// Hides the splitter and the strip once the last control leaves the strip;
        /// preferredPanel_ControlAdded brings them back.
        /// </summary>
        private void preferredPanel_ControlRemoved(object sender, ControlEventArgs e)
        {
            if (splitter1.Visible && this.preferredPanel.Controls.Count == 0)
            {
                splitter1.Visible = false;
                preferredPanel.Visible = false;
            }
        }
        /// <summary>
        /// Reacts only to width changes, since the width decides where preferred rows wrap. It
        /// re-lays out the Preferred array without a height update, then refits the strip's height.
        /// </summary>
        private void preferredPanel_Resize(object sender, EventArgs e)
        {
            if (preferredPanel.Width != m_currentPreferredPanelWidth)
            {
                m_currentPreferredPanelWidth = preferredPanel.Width;
                SetUserControls( false, UserArray.eArray.Preferred );
                splitter1_DoubleClick( this , new EventArgs() );
            }
        }

        #endregion

        #region BLF Attributes

        #region Configuration Constants
        /// <summary>
        /// Gap in pixels to the left of and above each card, between neighbouring cards, and below
        /// the last row when the strip is fitted.
        /// </summary>
        private const int displayXMargin = 4;
        private const int displayYMargin = 4;
        #endregion

        private System.Collections.Hashtable m_hashScrollPos = new System.Collections.Hashtable();

        /// <summary>
        /// -1 until ComputeCapacity first stores a count; passed into each UserControlsLayout call.
        /// </summary>
        private int m_PreferredPanelCapacity = -1;
        private int m_CardsPanelCapacity = -1;
        /// <summary>
        /// Last strip width seen by the layout or by preferredPanel_Resize, used to ignore Resize
        /// events that keep the same width.
        /// </summary>
        private int m_currentPreferredPanelWidth = 0;
        /// <summary>
        /// Last cardsPanel width for which AutoScrollMinSize was set.
        /// </summary>
        private int oldCardsPanelWidth = 0;
        /// <summary>
        /// Strip height last fitted by splitter1_DoubleClick, re-applied as the splitter's MinSize
        /// on every move.
        /// </summary>
        private int minPanelHeight = 0;

        #endregion
    }
}
