/*
 * Event data with one flag, PanelChange, set by the constructor and still writable afterwards;
 * ChangedViewEventHandler in IBlfEvents.cs passes it.
 */
using System;
using System.Runtime.InteropServices;

namespace vellaTra
{
	/// <summary>
	/// Summary description for ChangedViewEventArgs.
	/// </summary>
    [ComVisible(false)]
	public class ChangedViewEventArgs: System.EventArgs
	{
		private bool	m_bPanelChange;

		public ChangedViewEventArgs(bool bPanelChange)
		{
			m_bPanelChange = bPanelChange;
		}

		public bool	PanelChange
		{
			get	{ return m_bPanelChange;}
			set	{ m_bPanelChange = value;}
		}
	}
}
