/*
 * Defines the COM contract for a contact item. IUserControlEvents is a dispatch-only event
 * interface signalling changes of state text and numeric state. IUserControl exposes read-only
 * contact fields, copying into another UserControl and unsubscribing by event name. The matching
 * delegate types follow, kept out of COM export.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
 
namespace vellaTra
{
    /// <summary>
    /// Dispatch-only, so COM event sinks are called by DispId; keeping 1 and 2 stable keeps
    /// existing sinks working.
    /// </summary>
    [Guid("A1E45577-242B-4c4f-9CF6-660532882A62"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUserControlEvents
    {
        [DispId(1)]
        void StateTextChangedEvent(string strStateText);
        [DispId(2)]
        void StateChangedEvent(int State);        
    }

	[ComVisible(true), Guid("9BE5E94A-1C3B-45bf-91A2-0B3553B798C1")]
	public interface IUserControl : IDisposable
	{
		[System.Runtime.InteropServices.DispId(1)]
        string Edn { get;}
		[System.Runtime.InteropServices.DispId(2)]
        string FirstName { get; }
		[System.Runtime.InteropServices.DispId(3)]
        string LastName { get; }
		[System.Runtime.InteropServices.DispId(4)]
        string OfficePhone { get; }
		[System.Runtime.InteropServices.DispId(5)]
		String HomePhone { get; }
		[System.Runtime.InteropServices.DispId(6)]
        string Mail { get;}		
		[System.Runtime.InteropServices.DispId(7)]
        string Group { get;}
		[System.Runtime.InteropServices.DispId(8)]
        void Copy(UserControl Dest);
        [System.Runtime.InteropServices.DispId(9)]
        string MobilePhone { get;}
        [System.Runtime.InteropServices.DispId(10)] 
		string CurrentPhoneSetStateText { get;}
        /// <summary>
        /// This DispId applies to Unsubscribe despite the blank line, since an attribute attaches
        /// to the next member.
        /// </summary>
        [System.Runtime.InteropServices.DispId(11)] 

        void Unsubscribe(String strEventName);
	}

    // delegate types: ( must be outside classes for this interop export to run )
    [ComVisibleAttribute(false)]
    public delegate void StateTextChangedEventHandler(String strStateText);
    [ComVisibleAttribute(false)]
    public delegate void StateChangedEventHandler(int State);
    [ComVisibleAttribute(false)]
    public delegate void ListFilterMouseEventHandler(object sender, MouseEventArgs e);
    [ComVisibleAttribute(false)]
    public delegate void ListItemChangedEventHandler(object sender, ListItemChangedEventArgs e);

}
