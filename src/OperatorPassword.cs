namespace vellaTra
{
	using System;
    using static vellaTra.cLocalizeBlf;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Dialog that signs in to central services as the fixed "operator" account; the owner learns
	/// the outcome through AdminLogged or AdminLogCancel.
	/// </summary>
	[ComVisible(false)]
	public class OperatorPassword : System.Windows.Forms.Form
	{
		private const string s_szLoginName = "operator";
		/// <summary>
		/// Static, so one password is shared by every instance for the life of the process.
		/// LoginAdmin reuses it without showing the dialog, and empty means no typed password has
		/// been accepted yet.
		/// </summary>
		private static string m_szValidPassword = String.Empty;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox textOperatorPassword;
		private System.Windows.Forms.CheckBox checkBox1;
		private DialogSeparator dialogSeparator7;
		private System.Windows.Forms.PictureBox pictureBox8;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.Label lblMsg;

		public event System.EventHandler AdminLogged;
		public event System.EventHandler AdminLogCancel;

		public OperatorPassword()
		{
			//
			// Required designer code.
			//
			this.InitializeComponent();

			this.LocalizeForm();

			helpProvider1.HelpNamespace = BlfForm.GetHelpFile();
		}

		/// <summary>
		/// The caption, the buttons and the separator title are given as "number=text"; a missing
		/// resource falls back to the text after "=".
		/// </summary>
		private void LocalizeForm()
		{
			Localizer.LocalizeForm(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OperatorPassword));
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.textOperatorPassword = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.dialogSeparator7 = new DialogSeparator();
			this.pictureBox8 = new System.Windows.Forms.PictureBox();
			this.lblMsg = new System.Windows.Forms.Label();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(92, 99);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(84, 26);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "2352=&Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(182, 99);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(84, 26);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "2000=&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// textOperatorPassword
			// 
			this.textOperatorPassword.Location = new System.Drawing.Point(98, 30);
			this.textOperatorPassword.MaxLength = 100;
			this.textOperatorPassword.Name = "textOperatorPassword";
			this.textOperatorPassword.PasswordChar = '*';
			this.textOperatorPassword.Size = new System.Drawing.Size(168, 20);
			this.textOperatorPassword.TabIndex = 0;
			this.textOperatorPassword.Text = "";
			// 
			// checkBox1
			// 
			this.checkBox1.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBox1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.checkBox1.Location = new System.Drawing.Point(30, 79);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(37, 43);
			this.checkBox1.TabIndex = 3;
			this.checkBox1.TabStop = false;
			this.checkBox1.Text = "Don't ask me the password again during this session";
			this.checkBox1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.checkBox1.Visible = false;
			// 
			// dialogSeparator7
			// 
			this.dialogSeparator7.Location = new System.Drawing.Point(12, 5);
			this.dialogSeparator7.Name = "dialogSeparator7";
			this.dialogSeparator7.Size = new System.Drawing.Size(254, 19);
			this.dialogSeparator7.TabIndex = 4;
			this.dialogSeparator7.TabStop = false;
			this.dialogSeparator7.Title = "2400=Type your operator password";
			// 
			// pictureBox8
			// 
			this.pictureBox8.Image = (System.Drawing.Image)(resources.GetObject("pictureBox8.Image"));
			this.pictureBox8.Location = new System.Drawing.Point(31, 30);
			this.pictureBox8.Name = "pictureBox8";
			this.pictureBox8.Size = new System.Drawing.Size(32, 32);
			this.pictureBox8.TabIndex = 83;
			this.pictureBox8.TabStop = false;
			// 
			// lblMsg
			// 
			this.lblMsg.Location = new System.Drawing.Point(98, 59);
			this.lblMsg.Name = "lblMsg";
			this.lblMsg.Size = new System.Drawing.Size(168, 30);
			this.lblMsg.TabIndex = 84;
			// 
			// OperatorPassword
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(271, 133);
			this.Controls.Add(this.lblMsg);
			this.Controls.Add(this.pictureBox8);
			this.Controls.Add(this.dialogSeparator7);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textOperatorPassword);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.Name = "OperatorPassword";
			this.helpProvider1.SetShowHelp(this, true);
			this.Text = "2401=Operator Password";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			OperatorPassword.m_szValidPassword = textOperatorPassword.Text;

			int iRetCode = BlfForm.m_CentralServices.LoginAdmin(s_szLoginName,OperatorPassword.m_szValidPassword);
			// Zero means success; any other code is turned into text by cErrorMessage.
			if(iRetCode==0)
			{
				// The dialog is hidden before AdminLogged is raised, so handlers run with it off
				// screen.
				this.Visible = false;
				if(this.AdminLogged != null)
					this.AdminLogged(this, System.EventArgs.Empty);
				this.Close();
			}
			else
			{
				lblMsg.Text = cErrorMessage.GetErrorMessageFromCode(iRetCode);
				// On failure the rejected password is not kept, the box is cleared and refocused
				// for a retry, and the dialog stays open.
				OperatorPassword.m_szValidPassword = String.Empty;
				textOperatorPassword.Text="";
				textOperatorPassword.Focus();
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e )
		{
			// Hidden first, as on a successful login, so OnClosing tells it from the title bar.
			this.Visible = false;
			if(AdminLogCancel != null)
				this.AdminLogCancel(this, System.EventArgs.Empty);

			this.Close();
		}

		/// <summary>
		/// Closed from the title bar while still asking: the owner learns it as a cancel.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if(this.Visible && AdminLogCancel != null)
				this.AdminLogCancel(this, System.EventArgs.Empty);
			base.OnClosing(e);
		}

		/// <summary>
		/// Signs in silently with the stored password. The dialog is shown only when no password is
		/// stored or the sign-in fails, and a failure here never raises AdminLogCancel.
		/// </summary>
		public void LoginAdmin()
		{
			int iRetCode = 0;
			if(OperatorPassword.m_szValidPassword != String.Empty)
			{
				iRetCode = BlfForm.m_CentralServices.LoginAdmin(s_szLoginName,OperatorPassword.m_szValidPassword);
				if(iRetCode==0)
				{
					if(this.AdminLogged != null)
						this.AdminLogged(this, System.EventArgs.Empty);
				}
				else
				{
					lblMsg.Text = cErrorMessage.GetErrorMessageFromCode(iRetCode);
					textOperatorPassword.Focus();
					this.Show();
				}
			}
			else
			{
				lblMsg.Text="";
				textOperatorPassword.Focus();
                this.Show();
			}
		}
	}
}
