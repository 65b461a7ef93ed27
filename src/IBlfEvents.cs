/*
 * Declares the event signatures used in the program: delegates, each marked not COM-visible, and
 * IBlfEvents, a dispatch interface with a fixed GUID whose methods take the same parameters as
 * several of the delegates.
 */
using System;
using System.Runtime.InteropServices;

namespace vellaTra
{
	[ComVisible(false)]
	public delegate void ChangeEventHandler(object sender, EventArgs e);
	[ComVisible(false)]
	public delegate void ActivatedDelegate();
	/// <summary>
	/// The flag is passed by reference, so a handler can change bCloseAllowed and the caller sees
	/// the new value.
	/// </summary>
	[ComVisible(false)]
	public delegate void CanCloseDelegate(ref bool bCloseAllowed);
	[ComVisible(false)]
	public delegate void ConnectedDelegate(bool bSuccess);
	[ComVisible(false)]
	public delegate void CallTransferredDelegate(string CallerNum, string CalledNum);
    [ComVisible(false)]
    public delegate void AssistantChangingEventHandler(object sender, AssistantChangingEventArgs e);
    [ComVisible(false)]
    public delegate void ChangedViewEventHandler(object sender, ChangedViewEventArgs ve);
    [ComVisible(false)]
    public delegate void ConsultationCallEventHandler(object sender, string DestNo, string firstname, string lastname);
    [ComVisible(false)]
    public delegate void DelegateAddUserControlThreaded(AocDial.Supervision.Device CurrentDevice, string SiteGuid);
    [ComVisible(false)]
    public delegate void DelegateDeleteUserControlThreaded(AocDial.Supervision.Device CurrentDevice, string SiteGuid);
    [ComVisible(false)]
    public delegate void DelegateModifyUserControlThreaded(AocDial.Supervision.Device CurrentDevice, string SiteGuid);

	/// <summary>
	/// Clients calling through IDispatch bind these members by GUID and dispatch ID, so changing
	/// either, or a method's parameters, breaks clients built against them.
	/// </summary>
	[GuidAttribute("41063450-CAC6-41e0-8FC1-F55D6223D423"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IBlfEvents
	{
		[DispId(1)]void BlfClosing(ref bool bCloseAllowed);
		[DispId(2)]void Connected(bool bSuccess);
		[DispId(3)]void CallTransferred(string CallerNum, string CalledNum);
		[DispId(4)]void MakeConsultCall(string DestNo, string firstname, string lastname);
		[DispId(5)]void FormActivated();

	}
}
