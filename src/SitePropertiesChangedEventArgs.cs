using System;

namespace vellaTra
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SitePropertiesChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both names start as String.Empty rather than null, so handlers that read a property
        /// which was never set get an empty string.
        /// </summary>
        string m_szNewName = String.Empty;		// The new SiteDisplayName
        string m_szOldName = String.Empty;		// The name previous to the change
        /// <summary>
        /// Both flags default to false, so a site counts as neither reference nor local unless the
        /// raiser sets them.
        /// </summary>
        bool m_bReference = false;							// Indicates whether or not the site is the reference for the Live List or Condensed List
        bool m_bLocal = false;							// Indicates whether or not the site is the local site(i.e. Username and IP display defaults)

        public SitePropertiesChangedEventArgs()
        {

        }

        public string NewName
        {
            get { return m_szNewName; }
            set { m_szNewName = value; }
        }

        public string OldName
        {
            get { return m_szOldName; }
            set { m_szOldName = value; }
        }

        public bool LocalSite
        {
            get { return m_bLocal; }
            set { m_bLocal = value; }
        }
        public bool ReferenceSite
        {
            get { return m_bReference; }
            set { m_bReference = value; }
        }
    }
}
