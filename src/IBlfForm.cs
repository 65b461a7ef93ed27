/*
 * Defines the COM-visible contract of a form that exposes a session, central services, a profile
 * and its position, size and window state to COM clients. Clients connect, disconnect, select
 * groups, search users and fetch UserControl items for employees, group members or assistants. The
 * interface extends IDisposable, so implementers also provide Dispose; no call order is set here.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace vellaTra
{
	/// <summary>
	/// The fixed GUID is how registered COM clients find this interface, so changing it breaks
	/// them.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("905950C4-9AD4-4e35-AD9C-9C8C46C4C696")]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IBlfForm : IDisposable
	{
		[System.Runtime.InteropServices.DispId(1)]
		void DisplayBlf(bool bVisible);
		[System.Runtime.InteropServices.DispId(2)]
		bool Connect();
		[System.Runtime.InteropServices.DispId(3)]
		void Disconnect();
		[System.Runtime.InteropServices.DispId(4)]
		void SetPosition(int PosX, int PosY);
		[System.Runtime.InteropServices.DispId(5)]
		void SetSize(int Width, int Height);
		[System.Runtime.InteropServices.DispId(6)]
		AocDial.Session Session { get; set; }
		/// <summary>
		/// DispId 7 is skipped; late-bound callers invoke members by these numbers, so existing
		/// ones must stay fixed when members are added.
		/// </summary>
		[System.Runtime.InteropServices.DispId(8)]
		int Left { get; set; }
		[System.Runtime.InteropServices.DispId(9)]
		int Top { get; set; }
		[System.Runtime.InteropServices.DispId(10)]
		int Width { get; set; }
		[System.Runtime.InteropServices.DispId(11)]
		int Height { get; set; }
		[System.Runtime.InteropServices.DispId(12)]
		System.Windows.Forms.FormWindowState WindowState { get; set; }
		[System.Runtime.InteropServices.DispId(13)]
		AocCS.CaocCentralServices CentralServices { get; set; }
		[System.Runtime.InteropServices.DispId(14)]
		int Profile { get; set; }
		[System.Runtime.InteropServices.DispId(15)]
		void Close();
		[System.Runtime.InteropServices.DispId(16)]
		bool Attached { get; set; }
		[System.Runtime.InteropServices.DispId(18)]
		UserControl getEmployee(String szName, String szNumber);
		[System.Runtime.InteropServices.DispId(19)]
		int SelectGroup(string szGroup);
		[System.Runtime.InteropServices.DispId(20)]
		UserControl getCurrentGroupItem(int num);
		[System.Runtime.InteropServices.DispId(21)]
		UserControl getGroupAssistant(String szGroup);
		[System.Runtime.InteropServices.DispId(22)]
		void BringToFront();
		[System.Runtime.InteropServices.DispId(23)]
		bool AssistantMode { get; set; }
		[System.Runtime.InteropServices.DispId(24)]
		bool SearchUser(string szUsername);
		[System.Runtime.InteropServices.DispId(25)]
		System.IntPtr Handle { get; }
	}
}
