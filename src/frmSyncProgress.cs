/*
 * Shows synchronization progress as a list of messages with check boxes, newest first, under a
 * title that can be set. Callers add a line with Insert, tick it by index with SetItemChecked, and
 * can keep OK disabled through OkEnabled until the work is done; OK just closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AocDial;
using static vellaTra.cLocalizeBlf;
#pragma warning disable 1591

namespace vellaTra
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class frmSyncProgress : System.Windows.Forms.Form
	{
		#region "Windows generated form"
		private DialogSeparator     dialogSeparator;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.CheckedListBox listSyncState;
		private System.Windows.Forms.PictureBox pictureBox7;
		private System.ComponentModel.Container components = null;

		public frmSyncProgress()
		{
			InitializeComponent();
			// The designer texts are localized first, and the title is then passed through
			// General.CustomizeString.
			Localizer.LocalizeForm(this);
			this.Text=General.CustomizeString(this.Text);
		}

		// ---------------------------------------------------------------------
		// Init & Load Event Handlers
		// ---------------------------------------------------------------------

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// ---------------------------------------------------------------------
		// Form Design Code
		// ---------------------------------------------------------------------
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSyncProgress));
			this.dialogSeparator = new DialogSeparator();
			this.btnOk = new System.Windows.Forms.Button();
			this.listSyncState = new System.Windows.Forms.CheckedListBox();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// dialogSeparator
			// 
			this.dialogSeparator.Location = new System.Drawing.Point(8, 8);
			this.dialogSeparator.Name = "dialogSeparator";
			this.dialogSeparator.Size = new System.Drawing.Size(338, 19);
			this.dialogSeparator.TabIndex = 90;
			this.dialogSeparator.TabStop = false;
			this.dialogSeparator.Title = "2351=Phonebook Synchronization";
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOk.Location = new System.Drawing.Point(262, 174);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(84, 26);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "2352=&Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// listSyncState
			// 
			this.listSyncState.Location = new System.Drawing.Point(54, 36);
			this.listSyncState.Name = "listSyncState";
			this.listSyncState.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.listSyncState.Size = new System.Drawing.Size(292, 124);
			this.listSyncState.TabIndex = 92;
			this.listSyncState.TabStop = false;
			// 
			// pictureBox7
			// 
			this.pictureBox7.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox7.Image")));
			this.pictureBox7.Location = new System.Drawing.Point(14, 38);
			this.pictureBox7.Name = "pictureBox7";
			this.pictureBox7.Size = new System.Drawing.Size(32, 32);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox7.TabIndex = 93;
			this.pictureBox7.TabStop = false;
			// 
			// frmSyncProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(354, 208);
			this.Controls.Add(this.pictureBox7);
			this.Controls.Add(this.listSyncState);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.dialogSeparator);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmSyncProgress";
			this.Text = "2350=PIMphony";
			this.ResumeLayout(false);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Close this form 
			this.Close();
		}

		#endregion

		#region "Public property"
		public bool OkEnabled
		{
			set
			{
				this.btnOk.Enabled=value;
			}
			get
			{
				return this.btnOk.Enabled;
			}
		}
		public string Topic
		{
			set
			{
				this.dialogSeparator.Title=value;
			}
			get
			{
				return this.dialogSeparator.Title;
			}
		}

		#endregion

		#region "Public method"
		/// <summary>
		/// Always inserts at the top and returns 0, the new line's index; each insert shifts older
		/// lines down, so after "A" then "B", "A" sits at index 1.
		/// </summary>
		public int Insert(string szMsg)
		{
			this.listSyncState.Items.Insert(0,szMsg);
			return 0;
		}

		/// <summary>
		/// The index counts from the top, so it must be worked out after any later Insert.
		/// </summary>
		public void SetItemChecked(int iIndex, bool bCheckState)
		{
			this.listSyncState.SetItemChecked(iIndex, bCheckState);
		}

		#endregion
	}
}
#pragma warning restore 1591
