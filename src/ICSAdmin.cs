/*
 * Declares a COM-visible admin interface for setting and reading an OXO time, querying and
 * starting phonebook sync, and importing or exporting collective speed dials by file name and
 * format.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace vellaTra
{
	[System.Runtime.InteropServices.GuidAttribute("7583E97F-3DD0-408b-9A70-2FCFB605BE2B")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface ICSAdmin : IDisposable
	{
		[System.Runtime.InteropServices.DispId(1)]
		void SetOXOTime();
		[System.Runtime.InteropServices.DispId(2)]
		string GetOXOTime();
		[System.Runtime.InteropServices.DispId(3)]
		int GetPhonebookSyncState(String szSate);
		[System.Runtime.InteropServices.DispId(4)]
		void PhonebookSync();
		/// <summary>
		/// The meaning of the int results is left to the implementer.
		/// </summary>
		[System.Runtime.InteropServices.DispId(5)]
		int CollectiveSpeedDialImport(String szFilename, String szFormat);
		[System.Runtime.InteropServices.DispId(6)]
		int CollectiveSpeedDialExport(String szFilename, String szFormat);
	}
}
