/*
 * Shows one site as a row: its name as a link, a 16x16 status image chosen by index from an image
 * list, and a synchronization text. Clicking the name raises SiteInfoTextEvent with the row's
 * GUID. The status setter accepts only 0 to 5 and swaps the image at once.
 */
namespace vellaTra {
	// =====================================================
	// Dependencies
	// =====================================================
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Runtime.InteropServices;

	[ComVisible(false)]
	public class SiteStatusComponent : System.Windows.Forms.UserControl {
		/// <summary>
		/// Backing delegate for SiteInfoTextEvent; adding and removing handlers is synchronized on
		/// the instance.
		/// </summary>
		private SiteInfoTextEventHandler m_SiteInfoTextHandler;

		public event SiteInfoTextEventHandler SiteInfoTextEvent {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { m_SiteInfoTextHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { m_SiteInfoTextHandler -= value; }
		}

		/// <summary>
		/// Status codes are also indexes into imageList.
		/// </summary>
		public static int STATUS_SYNCHRONIZE_KO = 0;
		public static int STATUS_SYNCHRONIZING = 1;
		public static int STATUS_SYNCHRONIZE_OK = 2;
		public static int STATUS_UNSYNCHRONIZED = 3;

		private int m_SiteStatus;
		private string m_InfoText;
		private string m_SynchText;
		private string m_Guid;

		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.LinkLabel labelSite;
		private System.Windows.Forms.Panel panelRoot;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.ToolTip toolTipDate;
		private System.ComponentModel.IContainer components;

		public SiteStatusComponent() {
			m_SiteStatus = STATUS_UNSYNCHRONIZED;

			InitializeComponent();
			// The status value is used directly as the image index, so iStatus must be a valid
			// index; unlike the setter, the constructors do no range check.
			this.pictureBox.Image = this.imageList.Images[m_SiteStatus];

			// Shrinks the height to the site label's height, which is 23 against the designed 24.
			this.Size = new Size(this.Size.Width, this.labelSite.Size.Height);
		}

		public SiteStatusComponent(string szName, string szGuid, int iStatus, string szSyncInfo) {
			m_Guid = szGuid;
			m_SiteStatus = iStatus;

			InitializeComponent();
			this.pictureBox.Image = this.imageList.Images[m_SiteStatus];
			this.labelSite.Text = szName;
			this.labelInfo.Text = szSyncInfo;

			this.Size = new Size(this.Size.Width, this.labelSite.Size.Height);
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SiteStatusComponent));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.labelSite = new System.Windows.Forms.LinkLabel();
			this.panelRoot = new System.Windows.Forms.Panel();
			this.labelInfo = new System.Windows.Forms.Label();
			this.toolTipDate = new System.Windows.Forms.ToolTip(this.components);
			this.panelRoot.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox
			// 
			this.pictureBox.Location = new System.Drawing.Point(152, 0);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(40, 24);
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// 
			// labelSite
			// 
			this.labelSite.BackColor = System.Drawing.SystemColors.Control;
			this.labelSite.FlatStyle = FlatStyle.Flat;
			this.labelSite.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelSite.LinkBehavior = LinkBehavior.HoverUnderline;
			this.labelSite.LinkColor = Color.Black;
			this.labelSite.Location = new System.Drawing.Point(8, 0);
			this.labelSite.Name = "labelSite";
			this.labelSite.Size = new System.Drawing.Size(144, 23);
			this.labelSite.TabIndex = 2;
			this.labelSite.TabStop = true;
			this.labelSite.Text = "Site";
			this.labelSite.VisitedLinkColor = Color.Black;
			this.labelSite.LinkClicked += new LinkLabelLinkClickedEventHandler(labelSite_LinkClicked);
			// 
			// panelRoot
			// 
			this.panelRoot.Controls.Add(this.labelInfo);
			this.panelRoot.Controls.Add(this.pictureBox);
			this.panelRoot.Controls.Add(this.labelSite);
			this.panelRoot.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelRoot.Location = new System.Drawing.Point(0, 0);
			this.panelRoot.Name = "panelRoot";
			this.panelRoot.Size = new System.Drawing.Size(312, 24);
			this.panelRoot.TabIndex = 3;
			// 
			// labelInfo
			// 
			this.labelInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelInfo.Location = new System.Drawing.Point(192, 2);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(112, 20);
			this.labelInfo.TabIndex = 3;
			this.toolTipDate.SetToolTip(this.labelInfo, "Last synchronization date");
			// 
			// SiteStatusComponent
			// 
			this.Controls.Add(this.panelRoot);
			this.Name = "SiteStatusComponent";
			this.Size = new System.Drawing.Size(312, 24);
			this.panelRoot.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		// --------------------
		//  Event Handlers
		// --------------------
		private void labelSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			// Clicks do nothing when there are no subscribers. The GUID comes from the second
			// constructor and stays null with the parameterless one.
			if(m_SiteInfoTextHandler != null)
				m_SiteInfoTextHandler(this, new SiteInfoTextEventArgs(m_Guid));
		}

		// --------------------
		//  Properties
		// --------------------
		public int SiteStatus {
			set {
				// Values outside 0 to 5 are ignored, and the current image stays.
				if(value > -1 && value < 6) {
					this.m_SiteStatus = value;
					this.pictureBox.Image = this.imageList.Images[m_SiteStatus];

				}
			}
			get { return m_SiteStatus; }
		}

		public string InfoText {
			// Only stored; this control never displays it.
			set { m_InfoText = value; }
			get { return m_InfoText; }
		}

		public string SynchText {
			set { 
				m_SynchText = value; 
				// Unlike InfoText, setting this also updates the visible label.
				this.labelInfo.Text = m_SynchText;
			}
			get { return m_SynchText; }
		}
	}

	[ComVisible(false)]
	public class SiteInfoTextEventArgs : EventArgs {
		private string m_szGuid = null;

		public SiteInfoTextEventArgs(string szGuid) {
			m_szGuid = szGuid;
		}

		public string Guid {
			get { return m_szGuid; }
			set { m_szGuid = value; }
		}
	}
}
