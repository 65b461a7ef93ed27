/*
 * Event data with a group name, empty by default, and a ChangeAllowed flag that starts true;
 * AssistantChangingEventHandler in IBlfEvents.cs passes it to handlers.
 */
using System;
using System.Runtime.InteropServices;

namespace vellaTra
{
	/// <summary>
	/// Summary description for AssistantChangingEventArgs.
	/// </summary>
    [ComVisible(false)]
	public class AssistantChangingEventArgs: EventArgs
	{
		string m_szGroup = string.Empty;
		bool m_bChangeAllowed = true;
		public AssistantChangingEventArgs()
		{

		}

		public string Group
		{
			get
			{
				return m_szGroup;
			}
			set
			{
				m_szGroup = value;
			}
		}

		public bool ChangeAllowed
		{
			get
			{
				return m_bChangeAllowed;
			}
			set
			{
				m_bChangeAllowed = value;
			}
		}


	}
}
