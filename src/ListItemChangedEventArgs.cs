using System;

namespace vellaTra
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ListItemChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// -1 means no index was set; handlers should not use it as a list position.
        /// </summary>
        int m_Index = -1;							// Index of the list item that changed
        /// <summary>
        /// Both texts start as String.Empty rather than null, so a handler can compare them without
        /// a null check when only one side was set.
        /// </summary>
        string m_szNewText = String.Empty;		// Text after to the change
        string m_szOldText = String.Empty;		// Text prior to the change

        public ListItemChangedEventArgs()
        {

        }

        public int Index // get - set
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public string NewText // get - set
        {
            get
            {
                return m_szNewText;
            }
            set { m_szNewText = value; }
        }

        public string OldText // get - set
        {
            get
            {
                return m_szOldText;
            }
            set { m_szOldText = value; }
        }
    }
}
