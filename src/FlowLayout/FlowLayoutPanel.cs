namespace FlowLayout
{
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Places child controls left to right and wraps to a new row, but only when LayoutStyle is
	/// FlowLayout.
	/// </summary>
	[ComVisible(false)]
	public class FlowLayoutPanel : System.Windows.Forms.Panel
	{
    private LayoutStyle myLayoutStyle;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FlowLayoutPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

    public LayoutStyle LayoutStyle
    {
      get { return myLayoutStyle; }
      set { myLayoutStyle = value; }
    }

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

    protected override void OnLayout(LayoutEventArgs levent)
    {
      if (LayoutStyle == FlowLayout.LayoutStyle.FlowLayout)
      {
        int iTop  = 0;
        int iLeft = 0;
        int iMaxHeight = 0;
        int iMaxWidth = 0;
        int iMaxLeftPos;
        
        if (Parent != null)
        {
          // The wrap limit is the parent's width when there is a parent, otherwise the panel's own
          // width.
          iMaxLeftPos = Parent.Width;
        }
        else
        {
          iMaxLeftPos = Width;
        }

        foreach (Control ctrl in Controls)
        {
          ctrl.Top = iTop;
          ctrl.Left = iLeft;
          if (ctrl.Height > iMaxHeight)
            iMaxHeight = ctrl.Height;
          if (ctrl.Width > iMaxWidth)
            iMaxWidth = ctrl.Width;
          // The control is placed first; the check only decides where the next one goes. With
          // width 100 and limit 250, the second control sits at 100, and 100+100+100=300 sends the
          // third to a new row. Rows advance by the tallest control seen so far.
          if ((iLeft + ctrl.Width + iMaxWidth) >= iMaxLeftPos)
          {
            iTop += iMaxHeight;
            iLeft = 0;
          }
          else
          {
            iLeft += ctrl.Width;
          }
        }
        // Positions are computed from the origin, so scrolling is reset to match.
        AutoScrollPosition = new Point(0,0);
      }
      base.OnLayout(levent);
    }
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
