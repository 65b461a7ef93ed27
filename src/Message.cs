/*
 * Shows a small fixed-size dialog with a topic line, a message text, an icon and an OK button.
 * Each constructor builds the controls, localizes them, passes the localized caption through
 * General.CustomizeString, and then fills in whichever of text, topic and title it was given. The
 * public properties read and write the controls directly, so changes made after construction
 * appear at once. The OK button is both the accept button and carries DialogResult.OK, and
 * clicking it closes the form.
 */
namespace vellaTra
{
	using System;
    using static vellaTra.cLocalizeBlf;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	[ComVisible(false)]
	[GuidAttribute("BB63414B-FECB-4dff-849E-1E0B9185B116")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Message : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMsg;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.PictureBox pictureIcon;
		private System.Windows.Forms.Label lblTopic;
		private System.ComponentModel.Container components = null;

		public Message(String szText, String szTopic, String szTitle)
		{
			InitializeComponent();
            this.LocalizeForm();
            this.Text = General.CustomizeString(this.Text);
			TextMessage = szText;
			// The title is assigned after CustomizeString, so a caption passed here replaces the
			// customized one unchanged.
			Title	= szTitle;
			Topic	= szTopic;
		}

		public Message(String szText, String szTopic)
		{
			InitializeComponent();
            this.LocalizeForm();
            this.Text = General.CustomizeString(this.Text);
			TextMessage = szText;
			Topic = szTopic;
		}

		public Message(String szText)
		{
			InitializeComponent();
            this.LocalizeForm();
            this.Text = General.CustomizeString(this.Text);
			TextMessage = szText;
		}

		public Message()
		{
			InitializeComponent();
            this.LocalizeForm();
            this.Text = General.CustomizeString(this.Text);
		}

		/// <summary>
		/// The caption and the OK button are given as "number=text"; a missing resource falls back
		/// to the text after "=". Text, topic and title set afterwards are shown as they are.
		/// </summary>
		private void LocalizeForm()
		{
			Localizer.LocalizeForm(this);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		#endregion


		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Message));
            this.lblMsg = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.pictureIcon = new System.Windows.Forms.PictureBox();
            this.lblTopic = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMsg
            // 
            this.lblMsg.Location = new System.Drawing.Point(63, 52);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(256, 57);
            this.lblMsg.TabIndex = 91;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(235, 119);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(84, 26);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "2352=&Ok";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // pictureIcon
            // 
            this.pictureIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureIcon.Image")));
            this.pictureIcon.Location = new System.Drawing.Point(11, 52);
            this.pictureIcon.Name = "pictureIcon";
            this.pictureIcon.Size = new System.Drawing.Size(42, 42);
            this.pictureIcon.TabIndex = 92;
            this.pictureIcon.TabStop = false;
            // 
            // lblTopic
            // 
            this.lblTopic.Location = new System.Drawing.Point(6, 9);
            this.lblTopic.Name = "lblTopic";
            this.lblTopic.Size = new System.Drawing.Size(313, 36);
            this.lblTopic.TabIndex = 93;
            this.lblTopic.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Message
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(325, 151);
            this.Controls.Add(this.lblTopic);
            this.Controls.Add(this.pictureIcon);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Message";
            this.Text = "2350=PIMphony";
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Message content
		/// </summary>
		public String TextMessage
		{
			get { return lblMsg.Text;}
			set { lblMsg.Text = value; }
		}

		/// <summary>
		/// Message title
		/// </summary>
		public String Title
		{
			// Maps to the form caption, so setting it discards the localized caption set during
			// construction.
			get { return this.Text;}
			set { this.Text = value; }
		}

		/// <summary>
		/// Message topic
		/// </summary>
		public String Topic
		{
			get { return lblTopic.Text;}
			set { lblTopic.Text = value; }
		}

		/// <summary>
		/// Message icon
		/// </summary>
		public Image InfoIcon
		{
			// Setting it replaces the image loaded from the form resources in InitializeComponent.
			get { return pictureIcon.Image;}
			set { pictureIcon.Image = value; }
		}

		
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Because btnOk also has DialogResult.OK, ShowDialog returns OK when the dialog closes
			// this way.
			this.Close();			
		}
	}
}
