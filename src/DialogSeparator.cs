/*
 * A user control that shows a left-docked title followed by an etched rule made of a dark
 * one-pixel label directly above a light one. ResizeLine moves both line labels to start after the
 * title text and stretch to the control's right edge, whenever the title or the control size
 * changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace vellaTra
{
	[ComVisibleAttribute(false)]	
	public class DialogSeparator : System.Windows.Forms.UserControl
	{
		private Label lblTitle;
		private Label labelLineDark;
		private Label labelLineLight;
		private System.ComponentModel.Container components = null;

		public DialogSeparator()
		{
			InitializeComponent();
		}			

		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing );
		}		

		void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.labelLineDark = new System.Windows.Forms.Label();
			this.labelLineLight = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblTitle.Location = new System.Drawing.Point(0, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(437, 21);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "Title";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.lblTitle.TextChanged += new System.EventHandler(this.lblTitle_TextChanged);
			// 
			// labelLineDark
			// 
			this.labelLineDark.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.labelLineDark.Location = new System.Drawing.Point(75, 11);
			this.labelLineDark.Name = "labelLineDark";
			this.labelLineDark.Size = new System.Drawing.Size(362, 1);
			this.labelLineDark.TabIndex = 2;
			// 
			// labelLineLight
			// 
			this.labelLineLight.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.labelLineLight.Location = new System.Drawing.Point(75, 12);
			this.labelLineLight.Name = "labelLineLight";
			this.labelLineLight.Size = new System.Drawing.Size(362, 1);
			this.labelLineLight.TabIndex = 3;
			// 
			// DialogSeparator
			// 
			this.Controls.Add(this.labelLineLight);
			this.Controls.Add(this.labelLineDark);
			this.Controls.Add(this.lblTitle);
			this.Name = "DialogSeparator";
			this.Size = new System.Drawing.Size(437, 24);
			this.SizeChanged += new EventHandler(DialogSeparator_SizeChanged);
			this.ResumeLayout(false);
		}

		public string Title
		{
			get { return this.lblTitle.Text; }
			set 
			{ 
				this.lblTitle.Text = value;
				ResizeLine();
			}
		}
		
		/// <summary>
		/// Measures the title plus a trailing space so the rule starts a small gap after the text.
		/// For example, text measuring 70 px at Left 0 on a 437-wide control gives lines from x=70
		/// that are 367 px wide.
		/// </summary>
		private void ResizeLine()
		{
			SizeF theSize = new SizeF();
			Graphics g = this.lblTitle.CreateGraphics();
			theSize = g.MeasureString(this.lblTitle.Text + " ",this.lblTitle.Font); 
			g.Dispose();
			this.labelLineDark.Left = this.lblTitle.Left + 
				(int)theSize.Width;
			this.labelLineDark.Width = this.Width - this.labelLineDark.Left;
			
			this.labelLineLight.Left = this.lblTitle.Left + 
				(int)theSize.Width;
			this.labelLineLight.Width = this.Width - this.labelLineLight.Left;
			
		}

		void DialogSeparator_SizeChanged(object sender, EventArgs e)
		{
			ResizeLine();
		}

		void lblTitle_TextChanged(object sender, System.EventArgs e)
		{
			ResizeLine();
		}
	}
}
