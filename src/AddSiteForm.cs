/*
 * Collects one or more site names or addresses and adds each to the central services host list,
 * using the chosen port and HTTP or HTTPS mode. The constructor loads the current connection
 * settings into the HTTPS box and the port combo. Add starts an admin login, and its AdminLogged
 * handler copies the inputs into fields and starts a worker thread. The worker calls AddNode for
 * each name and stops at the first error. It then logs the admin out and, through Invoke, enables
 * the controls again. Detect enlarges the form and lists discovered addresses, and selecting
 * entries writes them into the text box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using detecsrvlib;


using AocCommon;
using AocDial;


namespace vellaTra
{
	[ComVisible(false)]
    public class AddSiteForm : Form
    {

        /// <summary>
        /// The form opens at the small height with the detection list hidden; the first Detect
        /// click switches to the big height so the list fits.
        /// </summary>
        const int s_SmallHeight = 163;
        const int s_BigHeight = 300;

        /// <summary>
        /// Both HTTPS ports and the single HTTP port become the combo's choices in
        /// ConnectionModeCheckBox_CheckedChanged; item 0 of each list is the default.
        /// </summary>
        const string DEFAULT_CS_HTTPS_PORT = "443";
        const string DEFAULT_CS_HTTPS_PORT_ALTERNATE = "30443";
        const string DEFAULT_CS_HTTP_PORT = "80";

        public System.Windows.Forms.Label Label3;
        public System.Windows.Forms.TextBox txtIPLANAdd;
        public System.Windows.Forms.Button btnVoIpDetect;
        public System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.Button btnOk;
        public System.Windows.Forms.ListBox ListPBX;
        public System.Windows.Forms.Label labelList;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private CheckBox HttpscheckBox;
        private Label Portlabel;
        private ComboBox PortCombo;
        private System.ComponentModel.IContainer components;

        public AddSiteForm()
        {
            m_iPort = 0;
            m_bHttps = false;

            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
            ListPBX.Visible = false;
            labelList.Visible = false;
            Height = s_SmallHeight;

            cLocalizeBlf.Localizer.LocalizeForm(this);
            helpProvider1.HelpNamespace = BlfForm.GetHelpFile();

            // This runs after InitializeComponent because it writes to the HTTPS box and port
            // combo, and it reads BlfForm.m_CentralServices directly.
            InitConnectionParameters();
        }

	    /// <summary>
	    /// These three are written on the form's thread in PasswordForm_AdminLogged and only read
	    /// by the worker thread.
	    /// </summary>
	    int m_iPort;
		bool m_bHttps;
		string m_strIPLANAdds;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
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
			this.Label3 = new System.Windows.Forms.Label();
			this.txtIPLANAdd = new System.Windows.Forms.TextBox();
			this.ListPBX = new System.Windows.Forms.ListBox();
			this.btnVoIpDetect = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.labelList = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.HttpscheckBox = new System.Windows.Forms.CheckBox();
			this.Portlabel = new System.Windows.Forms.Label();
			this.PortCombo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// Label3
			// 
			this.Label3.BackColor = System.Drawing.SystemColors.Control;
			this.Label3.Cursor = System.Windows.Forms.Cursors.Default;
			this.Label3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Label3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Label3.Location = new System.Drawing.Point(13, 8);
			this.Label3.Name = "Label3";
			this.Label3.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.Label3.Size = new System.Drawing.Size(247, 45);
			this.Label3.TabIndex = 19;
			this.Label3.Text = "2004=Please enter the site name(s) or IP address(es) to add:";
			this.Label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// txtIPLANAdd
			// 
			this.txtIPLANAdd.AcceptsReturn = true;
			this.txtIPLANAdd.AutoSize = false;
			this.txtIPLANAdd.BackColor = System.Drawing.SystemColors.Window;
			this.txtIPLANAdd.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtIPLANAdd.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtIPLANAdd.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtIPLANAdd.Location = new System.Drawing.Point(13, 60);
			this.txtIPLANAdd.MaxLength = 0;
			this.txtIPLANAdd.Name = "txtIPLANAdd";
			this.txtIPLANAdd.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.txtIPLANAdd.Size = new System.Drawing.Size(249, 19);
			this.txtIPLANAdd.TabIndex = 20;
			this.txtIPLANAdd.Text = "";
			// 
			// ListPBX
			// 
			this.ListPBX.HorizontalScrollbar = true;
			this.ListPBX.Location = new System.Drawing.Point(15, 164);
			this.ListPBX.Name = "ListPBX";
			this.ListPBX.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.ListPBX.Size = new System.Drawing.Size(246, 82);
			this.ListPBX.TabIndex = 70;
			this.ListPBX.SelectedIndexChanged += new System.EventHandler(this.ListPBX_SelectedIndexChanged);
			// 
			// btnVoIpDetect
			// 
			this.btnVoIpDetect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnVoIpDetect.BackColor = System.Drawing.SystemColors.Control;
			this.btnVoIpDetect.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnVoIpDetect.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnVoIpDetect.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnVoIpDetect.Location = new System.Drawing.Point(15, 251);
			this.btnVoIpDetect.Name = "btnVoIpDetect";
			this.btnVoIpDetect.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnVoIpDetect.Size = new System.Drawing.Size(80, 22);
			this.btnVoIpDetect.TabIndex = 71;
			this.btnVoIpDetect.Text = "2001=&Detect";
			this.btnVoIpDetect.Click += new System.EventHandler(this.btnVoIpDetect_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnCancel.Location = new System.Drawing.Point(98, 251);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnCancel.Size = new System.Drawing.Size(80, 22);
			this.btnCancel.TabIndex = 72;
			this.btnCancel.Text = "2000=&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOk.BackColor = System.Drawing.SystemColors.Control;
			this.btnOk.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOk.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnOk.Location = new System.Drawing.Point(181, 251);
			this.btnOk.Name = "btnOk";
			this.btnOk.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnOk.Size = new System.Drawing.Size(80, 22);
			this.btnOk.TabIndex = 73;
			this.btnOk.Text = "2002=&Add";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// labelList
			// 
			this.labelList.BackColor = System.Drawing.SystemColors.Control;
			this.labelList.Cursor = System.Windows.Forms.Cursors.Default;
			this.labelList.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelList.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelList.Location = new System.Drawing.Point(15, 139);
			this.labelList.Name = "labelList";
			this.labelList.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.labelList.Size = new System.Drawing.Size(247, 18);
			this.labelList.TabIndex = 74;
			this.labelList.Text = "2003=List of detected sites:";
			// 
			// HttpscheckBox
			// 
			this.HttpscheckBox.Location = new System.Drawing.Point(13, 87);
			this.HttpscheckBox.Name = "HttpscheckBox";
			this.HttpscheckBox.Size = new System.Drawing.Size(78, 23);
			this.HttpscheckBox.TabIndex = 76;
			this.HttpscheckBox.Text = "9999=https";
			this.HttpscheckBox.CheckedChanged += new System.EventHandler(this.ConnectionModeCheckBox_CheckedChanged);
			// 
			// Portlabel
			// 
			this.Portlabel.Location = new System.Drawing.Point(97, 87);
			this.Portlabel.Name = "Portlabel";
			this.Portlabel.Size = new System.Drawing.Size(87, 23);
			this.Portlabel.TabIndex = 77;
			this.Portlabel.Text = "2007=Port";
			this.Portlabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// PortCombo
			// 
			this.PortCombo.Location = new System.Drawing.Point(188, 88);
			this.PortCombo.Name = "PortCombo";
			this.PortCombo.Size = new System.Drawing.Size(74, 21);
			this.PortCombo.TabIndex = 79;
			this.PortCombo.TextChanged += new System.EventHandler(this.PortNumberCombo_TextChanged);
			// 
			// AddSiteForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 277);
			this.Controls.Add(this.PortCombo);
			this.Controls.Add(this.labelList);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnVoIpDetect);
			this.Controls.Add(this.ListPBX);
			this.Controls.Add(this.txtIPLANAdd);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.Portlabel);
			this.Controls.Add(this.HttpscheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.helpProvider1.SetHelpKeyword(this, "sites_supervision_tab.htm");
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.Name = "AddSiteForm";
			this.helpProvider1.SetShowHelp(this, true);
			this.Text = "2005=Add Site";
			this.ResumeLayout(false);

		}

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // Nothing happens when central services are missing or no name was entered; the add
            // itself waits for the admin login to raise AdminLogged.
            if ( (null != BlfForm.m_CentralServices) && (txtIPLANAdd.Text != String.Empty) )
            {   
                OperatorPassword operatorPassword = new OperatorPassword();
                // The handler is attached before LoginAdmin, so a login that finishes inside that
                // call still reaches it.
                operatorPassword.AdminLogged +=new EventHandler(PasswordForm_AdminLogged);
                operatorPassword.LoginAdmin();
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void btnVoIpDetect_Click(object sender, System.EventArgs e)
        {
            // Only the first click resizes the form; later clicks keep the big height and simply
            // rerun detection.
            if (Height==s_SmallHeight)
            {
                Height = s_BigHeight;
                ListPBX.Visible = true;
                labelList.Visible = true;
            }
            try
            {
                detecsrvlib.FindSrv objDetect = new detecsrvlib.FindSrvClass();

                this.Cursor = Cursors.WaitCursor;
                if (objDetect.Initialize()==0)
                {
                    int iErrCode = objDetect.DiscoverSrvAddress(2);
                    if (iErrCode==0)
                    {
                        int iCount = objDetect.Discover_Count;
                        //check result
                        if (iCount>0)
                        {
                            string strAddress;
                            BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.BLF, this.ToString() + " Detected " + iCount + " site(s)");
                            // The list is cleared only when sites were found, so on zero results
                            // or an error the previous entries stay.
                            ListPBX.Items.Clear();
                            strAddress = objDetect.Discover_FirstSrvAddress;
                            ListPBX.Items.Add(strAddress);
                            // The first address comes from Discover_FirstSrvAddress and each
                            // further one from Discover_NextSrvAddress; with iCount 3 the loop
                            // runs for i = 2 and 3, giving three items.
                            if (iCount>1)
                            {
                                for(int i=2;i<=iCount;i++)
                                {
                                    strAddress = objDetect.Discover_NextSrvAddress;
                                    ListPBX.Items.Add(strAddress);
                                }
                            }
                        }
                        else
                        {
                            BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.BLF, this.ToString() + " No site detected");
                        }
                    }
                    else
                    {
                        //error while detection of VoIP Server
                        BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.BLF, this.ToString() + " Error during detection");
                    }
                }
                else
                {
                    //unable to initialize objDetect
                    BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.BLF, this.ToString() + " Unable to initialize DETECSRVLib");
                }
                this.Cursor = Cursors.Default;
            }
            catch(System.Exception E)
            {
                // The cursor is reset here too, because an exception skips the reset at the end of
                // the try.
                this.Cursor = Cursors.Default;
                BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Exception, this.ToString() + " " + E.Message);
            }	
        }

        private void ListPBX_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The text is rebuilt from every selected item, replacing anything typed, each
            // followed by ';', so selecting "a" and "b" gives "a;b;".
            txtIPLANAdd.Clear();
            foreach (int iSelectedIndex in ListPBX.SelectedIndices)
            {
                txtIPLANAdd.Text+=ListPBX.Items[iSelectedIndex].ToString() + ";";
                toolTip.SetToolTip(txtIPLANAdd, txtIPLANAdd.Text);
            }
        }



        /// <summary>
        /// add new host and parameters to list of hosts for Web Central connections 
        /// </summary>

        private void PasswordForm_AdminLogged(object sender, System.EventArgs e)
        {
			// Port, mode and names are copied before the worker starts, so the thread does not read
			// them from the controls.
			m_iPort = System.Convert.ToInt32(PortCombo.Text);
			m_bHttps = HttpscheckBox.Checked;
			m_strIPLANAdds = txtIPLANAdd.Text;

			// The handler returns at once; progress and results reach the form only through Invoke
			// calls in AddNodeThreadProc.
			Thread oThread = new Thread(new ThreadStart(AddNodeThreadProc));
			oThread.Start();
        }

		private void ConnectionModeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (HttpscheckBox.Checked)
			{
				PortCombo.Items.Clear();
				PortCombo.Items.Add(DEFAULT_CS_HTTPS_PORT);
				PortCombo.Items.Add(DEFAULT_CS_HTTPS_PORT_ALTERNATE);
			}
			else
			{
				PortCombo.Items.Clear();
				PortCombo.Items.Add(DEFAULT_CS_HTTP_PORT);
			}

			// try to keep same PortNumber
			if ((PortCombo.Text == "0") || (PortCombo.Text==DEFAULT_CS_HTTP_PORT) || (PortCombo.Text==DEFAULT_CS_HTTPS_PORT))
			{
				// The values "0", "80" and "443" count as defaults and are replaced by item 0 of
				// the new list, so unchecking with "443" gives "80" and checking with "80" gives
				// "443"; any other port is kept.
				PortCombo.SelectedIndex = 0;
			}
			else
			{
				// assume we're setting the same https port as previous CS connection
				PortCombo.SelectAll();
				// Writing the current text back as the selected text keeps a custom port such as
				// 30443 after the item list was replaced.
				PortCombo.SelectedText = PortCombo.Text;
			}
		}
        
		private void PortNumberCombo_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// trim extra characters
				int portNumber = General.GetIntFromString(PortCombo.Text);
				// The text is rewritten only when it differs from the parsed number's string, so
				// the TextChanged this assignment raises finds a match and stops there.
				if (portNumber.ToString() != PortCombo.Text)
				{
					PortCombo.Text = portNumber.ToString();
				}
			}
			catch
			{
				// use default value
				PortCombo.SelectedIndex = 0;
			}
		}

		private void InitConnectionParameters()
		{
			string strHostName;
			int iPortNumber;
			bool bHttps;
			int iStatus;

			BlfForm.m_CentralServices.GetConnectionParameters2(out strHostName, out iPortNumber, out bHttps, out iStatus);
			HttpscheckBox.Checked = bHttps;
			PortCombo.Text = System.Convert.ToString(iPortNumber);
			// Setting Checked raises CheckedChanged only when the value changes, so the call is
			// made directly to fill the port list even when HTTPS stays unchecked.
			ConnectionModeCheckBox_CheckedChanged(this, System.EventArgs.Empty);
		}


		/// <summary>
		/// Adding a site must be processed in a separate thread, because the XML Server
		/// loopback connection needs to respond to a request from the BLF Admin Web site
		/// </summary>

		private void AddNodeThreadProc()
		{
			int iErrCode = 0;
			string[] strIPLANAdds = null;
			char[] chSeparator={' ',';'};
			// Spaces and ';' both separate names, matching the ';' the list selection appends; the
			// empty pieces they leave (after the last ';' or between two separators) are skipped.
			strIPLANAdds = m_strIPLANAdds.Split(chSeparator, StringSplitOptions.RemoveEmptyEntries);
	
			// The form's controls and dialogs are used on the form's thread; AddNode stays here.
			Invoke(new MethodInvoker(delegate
			{
				// Detect, Cancel and Add are disabled while sites are added, so no second add or
				// detection can start meanwhile.
				this.Cursor = Cursors.WaitCursor;
				btnVoIpDetect.Enabled = false;
				btnCancel.Enabled = false;
				btnOk.Enabled = false;
			}));
			foreach (string strIPLANAdd in strIPLANAdds)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.BLF, this.ToString() + " Adding site " + strIPLANAdd);
				// A nonzero result is an error code; the loop stops there, names after it are not
				// tried, and names already added stay added.
				iErrCode=BlfForm.m_CentralServices.AddNode(strIPLANAdd, m_iPort, m_bHttps);
				if(iErrCode!=0)
				{
					Invoke(new MethodInvoker(delegate
					{
						Message m;
						m = new Message(cErrorMessage.GetErrorMessageFromCode(iErrCode),cLocalizeBlf.Localizer.GetString("2006=Unable to add site:")+" "+strIPLANAdd);
						// Invoke blocks the worker until the dialog is closed, so the error is
						// logged after the user dismisses it.
						m.ShowDialog();
						m.Dispose();
					}));
					BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.BLF, this.ToString() + " Unable to add site: " + strIPLANAdd);
					break;
				}
			}
			// Logout runs whether or not every add succeeded.
			BlfForm.m_CentralServices.LogoutAdmin();
			Invoke(new MethodInvoker(delegate
			{
				btnVoIpDetect.Enabled = true;
				btnCancel.Enabled = true;
				btnOk.Enabled = true;
				this.Cursor = Cursors.Default;

				// If all was added, close.
				if (iErrCode == 0)
				{
					// iErrCode is 0 when every name was added, and also when the split left no
					// names, so the form closes in both cases; after a failure it stays open with
					// the text unchanged.
					this.Close();
				}
			}));
		}
		

    }


}
