/*
 * Mirrors one supervised Device as display state for a user: phone and destination state codes,
 * forwarding, a nomadic flag, call origin and direction, and capability flags. Assigning Device
 * subscribes to that device's ChangeEvent, recomputes everything at once through updateData and
 * raises this object's ChangeEvent; each later device change takes the same path after a log
 * entry. updateData works in two phases: the forward flags pick a state first, then the user part
 * of the device state may override it. The name and number properties pass straight through to the
 * device and return empty strings when none is set.
 */
using System;
using System.Windows.Forms;

using AocDial.Supervision;


namespace vellaTra
{
    [System.Runtime.InteropServices.ComVisible(false)]
	public class UserData
	{
		//Attribute
		private Device m_Device = null;
		/// <summary>
		/// Raised after every recompute, both when a device is assigned and when the device reports
		/// a change; it is not raised when Device is set to null.
		/// </summary>
		public event ChangeEventHandler ChangeEvent;
		private int m_PhoneState;
		private int m_DestinationState;
		private DeviceForwardStates m_ForwardState;
		private bool m_NomadicActivated;
		private int m_CallOrigin;
		private UserControl.eCallDirection m_CallDirection;
		private bool m_SettingsCapability;
		private bool m_CallCapability;
		private bool m_DeflectCapability;
		private bool m_PickupCapability;
		private bool m_TransferVMBCapability;

        public UserData()
        {
        }

        public Device Device 
        {
            get
            {
                return m_Device;
            }
            set 
            {
                // Assigning the same device again does nothing, so the handler is never attached
                // twice. Setting null only detaches, and the last computed state stays in place.
                if(m_Device!=value)
                {
                    if(m_Device!=null)
                        m_Device.ChangeEvent -= new Device.ChangeEventEventHandler(Device_ChangeEvent);
                    m_Device = value;
                    if(m_Device!=null)
                    {
                        m_Device.ChangeEvent += new Device.ChangeEventEventHandler(Device_ChangeEvent);
                        // Computed right away so consumers see valid state before the first device
                        // event arrives.
                        updateData(m_Device.State, m_Device.ForwardState);
                        if(ChangeEvent!=null)
                            ChangeEvent(this, new System.EventArgs());
                    }
                }
            }
        }
        
        private void Device_ChangeEvent(object sender, ChangeEventArgs e)
        {
	        BlfForm.m_GLog.Add(AocCommon.Assembly.VELLATRA,AocCommon.Severity.INFO,AocCommon.Category.Application,
		        "ChangeEvent on "+this.Edn +", State: "+e.State.ToString()+", ForwardState: "+e.ForwardState.ToString());
            updateData(e.State, e.ForwardState);
            if(ChangeEvent!=null)
                ChangeEvent(this, new System.EventArgs());
        }

        /// <summary>
        /// Phase one starts from the raw values: PhoneState is the int cast of the device state and
        /// ForwardState is the raw flags, and these remain wherever no later branch overrides them.
        /// DestinationState and NomadicActivated are not reset here, so a path that assigns neither
        /// keeps their previous values.
        /// </summary>
        private void updateData(DeviceStates _State, DeviceForwardStates _ForwardState)
        {
	        // Holds one FWD_ reason. Each test below overwrites the previous one, so the last
	        // match wins: NOANSWER over VOICEMAIL over DEFLECT over DND over BUSY. For example,
	        // FWD_BUSY together with FWD_NOANSWER leaves FWD_NOANSWER.
	        DeviceForwardStates _tmpForwardState = DeviceForwardStates.None;

	        PhoneState = (int)_State;
	        ForwardState = _ForwardState;
	        // The masks split the single state value into its user, call origin and call direction
	        // fields, which are matched separately further down.
	        DeviceStates  _UserStates      = (_State & (DeviceStates.MASK_USER));
	        DeviceStates  _CallOriginState = (_State & (DeviceStates.MASK_ORIGIN));
	        DeviceStates  _CallTypeState   = (_State & (DeviceStates.MASK_DIRECTION));
	        bool          _PostedEnabled  = ((_ForwardState & DeviceForwardStates.POSTED) == DeviceForwardStates.POSTED);

	        if (_ForwardState != DeviceForwardStates.None)
	        {
		        // Any forwarding clears call origin and direction; the OFF_HOOK and CONNECTED
		        // cases below set them again.
		        CallOrigin = UserControl.s_stateNone;
		        CallDirection = UserControl.eCallDirection.None;

		        if ((_ForwardState & DeviceForwardStates.FWD_BUSY) == DeviceForwardStates.FWD_BUSY)
			        _tmpForwardState = DeviceForwardStates.FWD_BUSY;

		        if ((_ForwardState & DeviceForwardStates.FWD_DND) == DeviceForwardStates.FWD_DND)
			        _tmpForwardState = DeviceForwardStates.FWD_DND;

		        if ((_ForwardState & DeviceForwardStates.FWD_DEFLECT) == DeviceForwardStates.FWD_DEFLECT)
			        _tmpForwardState = DeviceForwardStates.FWD_DEFLECT;

		        if ((_ForwardState & DeviceForwardStates.FWD_VOICEMAIL) == DeviceForwardStates.FWD_VOICEMAIL)
			        _tmpForwardState = DeviceForwardStates.FWD_VOICEMAIL;

		        if ((_ForwardState & DeviceForwardStates.FWD_NOANSWER) == DeviceForwardStates.FWD_NOANSWER)
			        _tmpForwardState = DeviceForwardStates.FWD_NOANSWER;

		        // The else-if chain gives EXTERNAL the highest priority, then BUSY, DND, DEFLECT
		        // and NOANSWER, with POSTED last. EXTERNAL, DND and POSTED clear ForwardState,
		        // while BUSY, DEFLECT and NOANSWER keep the FWD_ reason chosen above. If none of
		        // these flags is set, phase one leaves the raw values from the start of the
		        // method.
		        if ((_ForwardState & DeviceForwardStates.EXTERNAL) == DeviceForwardStates.EXTERNAL)
		        {
			        this.PhoneState = UserControl.s_phoneStateForwardText;
			        this.ForwardState = DeviceForwardStates.None;
			        this.NomadicActivated = _PostedEnabled;
			        this.DestinationState = UserControl.s_phoneStateForwardText;
		        }
		        else if ((_ForwardState & DeviceForwardStates.BUSY) == DeviceForwardStates.BUSY)
		        {
			        this.PhoneState=UserControl.s_phoneStateForwardImmediate;
			        this.ForwardState = _tmpForwardState;
			        this.NomadicActivated = _PostedEnabled;
			        this.DestinationState = UserControl.s_phoneStateForwardImmediate;
		        }
		        else if ((_ForwardState & DeviceForwardStates.DND) == DeviceForwardStates.DND)
		        {
			        this.PhoneState=UserControl.s_phoneStateDoNotDisturb;
			        this.ForwardState = DeviceForwardStates.None;
			        this.NomadicActivated = _PostedEnabled;
			        this.DestinationState = UserControl.s_phoneStateDoNotDisturb;
		        }
		        else if ((_ForwardState & DeviceForwardStates.DEFLECT) == DeviceForwardStates.DEFLECT)
		        {
			        this.PhoneState = UserControl.s_phoneStateForwardOccupied;
			        this.ForwardState = _tmpForwardState;
			        this.NomadicActivated = _PostedEnabled;
			        // For a deflect, the destination shows forward immediate unless the user part
			        // is IN_SERVICE.
			        if(_UserStates != DeviceStates.IN_SERVICE)
				        this.DestinationState = UserControl.s_phoneStateForwardImmediate;
			        else
				        this.DestinationState = UserControl.s_phoneStateForwardOccupied;
		        }
		        else if ((_ForwardState & DeviceForwardStates.NOANSWER) == DeviceForwardStates.NOANSWER)
		        {
			        this.PhoneState = UserControl.s_phoneStateForwardTemporized;
			        this.ForwardState = _tmpForwardState;
			        this.NomadicActivated = _PostedEnabled;
			        this.DestinationState = UserControl.s_phoneStateForwardTemporized;
		        }
		        else if ((_ForwardState & DeviceForwardStates.POSTED) == DeviceForwardStates.POSTED)
		        {
			        this.PhoneState = UserControl.s_phoneStateNomadic;
			        this.ForwardState = DeviceForwardStates.None;
			        this.NomadicActivated = true;
			        this.DestinationState = UserControl.s_phoneStateNomadic;
		        }
	        }
	        // True by default; only the REMOTE case turns it off.
	        SettingsCapability = true;
	        // In phase two the user state overrides parts of phase one. OUT_OF_ORDER, and any
	        // value with no case, keep the phase-one result and leave the call and capability
	        // flags as they were.
	        switch(_UserStates)
	        {
		        case DeviceStates.IN_SERVICE:
                    if(_ForwardState == DeviceForwardStates.None)
                    {
                        PhoneState = UserControl.s_phoneStateReady;
                        ForwardState = DeviceForwardStates.None;
                        NomadicActivated = _PostedEnabled;
                        DestinationState = UserControl.s_phoneStateReady;
                    }
			        // While in service, a NOANSWER or DEFLECT forward shows the destination as
			        // ready while PhoneState keeps the forward state from phase one.
			        if ((_ForwardState & DeviceForwardStates.NOANSWER ) == DeviceForwardStates.NOANSWER)
			        {
				        this.DestinationState = UserControl.s_phoneStateReady;
			        }
			        if ((_ForwardState & DeviceForwardStates.DEFLECT ) == DeviceForwardStates.DEFLECT)
			        {
				        this.DestinationState = UserControl.s_phoneStateReady;
			        }
			        // Nomadic without BUSY, EXTERNAL or DND also shows the destination as ready.
			        // Example: POSTED alone with IN_SERVICE gives PhoneState s_phoneStateNomadic
			        // from phase one and DestinationState s_phoneStateReady.
			        if ((_ForwardState & DeviceForwardStates.POSTED ) == DeviceForwardStates.POSTED)
			        {
				        if(((_ForwardState & DeviceForwardStates.BUSY) != DeviceForwardStates.BUSY) && 
					        ((_ForwardState & DeviceForwardStates.EXTERNAL) != DeviceForwardStates.EXTERNAL) && 
					        ((_ForwardState & DeviceForwardStates.DND) != DeviceForwardStates.DND))
				        {
					        DestinationState = UserControl.s_phoneStateReady;
				        }
			        }
			
			        CallOrigin = UserControl.s_stateNone;
			        CallDirection = UserControl.eCallDirection.None;
			        this.CallCapability = true;
			        this.PickupCapability = false;			
				    break;
		        case DeviceStates.OFF_HOOK:
			        // Off hook always shows ringing and clears ForwardState, whatever phase one
			        // chose. The destination follows only with no forward, NOANSWER or POSTED;
			        // otherwise it keeps the phase-one value, so BUSY, for example, leaves
			        // s_phoneStateForwardImmediate.
			        this.PhoneState = UserControl.s_phoneStateRinging;
			        this.ForwardState = DeviceForwardStates.None;
			        this.NomadicActivated = _PostedEnabled;
			        if(_ForwardState == DeviceForwardStates.None || (_ForwardState & DeviceForwardStates.NOANSWER) == DeviceForwardStates.NOANSWER ||
				        (_ForwardState & DeviceForwardStates.POSTED) == DeviceForwardStates.POSTED)
			        {
				        this.DestinationState = UserControl.s_phoneStateRinging;
			        }			        
			        
			        SetOrigin(_CallOriginState);
			        SetDirection(_CallTypeState);
			        this.CallCapability = true;
			        // Pickup is offered only for devices on the local site.
			        if (m_Device.Site.Location == SiteLocation.LOCAL)
				        this.PickupCapability = true;
			        else
				        this.PickupCapability = false;
			        break;
		        // Follows the OFF_HOOK pattern with the in-call state, but CallCapability is not
		        // assigned here and keeps its previous value.
		        case DeviceStates.CONNECTED:
			        this.PhoneState = UserControl.s_phoneStateInCall;
			        this.ForwardState = DeviceForwardStates.None;
			        this.NomadicActivated = _PostedEnabled;
			        if(_ForwardState == DeviceForwardStates.None || (_ForwardState & DeviceForwardStates.NOANSWER) == DeviceForwardStates.NOANSWER ||
				        (_ForwardState & DeviceForwardStates.POSTED) == DeviceForwardStates.POSTED)
			        {
				        this.DestinationState = UserControl.s_phoneStateInCall;
			        }
			
			        SetOrigin(_CallOriginState);
			        SetDirection(_CallTypeState);

			        this.PickupCapability = false;
			        break;
		        case DeviceStates.REMOTE:
		        {
			        SettingsCapability = false;
			        // The test is false only when both FWD_NOANSWER and BUSY are set; then the
			        // phase-one result stays, with settings still disabled. Every other remote
			        // device is shown as unavailable with all call capabilities cleared.
			        if(((_ForwardState & DeviceForwardStates.FWD_NOANSWER ) != DeviceForwardStates.FWD_NOANSWER) ||
				        ((_ForwardState & DeviceForwardStates.BUSY ) != DeviceForwardStates.BUSY))
			        {
				        this.PhoneState=UserControl.s_phoneStateUnavailable;
				        this.ForwardState = DeviceForwardStates.None;
				        this.NomadicActivated = false;
				        this.DestinationState = UserControl.s_phoneStateUnavailable;
				
				        CallOrigin = UserControl.s_stateNone;
				        CallDirection = UserControl.eCallDirection.None;
				        this.CallCapability = false;
				        this.DeflectCapability = false;
				        this.PickupCapability = false;
				        this.TransferVMBCapability = false;
			        }
                    break;		
		        }
		        case DeviceStates.OUT_OF_ORDER:
			        break;
	        }
        }



        // Update functions

        public string FirstName
        {
            // With no device, this reads as an empty name and a write is dropped; LastName works
            // the same way on Device.Name.
            get 
            { 
                if(Device!=null) 
                    return Device.Firstname; 
                else
                    return String.Empty;
            }
            set 
            {
                if(Device!=null)
                    Device.Firstname = value; 
            }
        }

        public string LastName
        {
            get 
            { 
                if(Device!=null) 
                    return Device.Name; 
                else
                    return String.Empty;
            }
            set 
            {
                if(Device!=null)
                    Device.Name = value; 
            }
        }
        public string Edn 
        {
            get 
            {
                if (m_Device != null)
                    return m_Device.Number;
                else
                    return string.Empty;
            }
            // Unlike the name setters, this one requires Device to be assigned first.
            set 
            {          
                m_Device.Number = value;
            }
        }

        /// <summary>
        /// Usually a UserControl state code, but where no branch of updateData assigns one it holds
        /// the int cast of the raw device state.
        /// </summary>
        public int PhoneState 
        {
            get { return m_PhoneState; }
            set { m_PhoneState = value; }
        }
        
        public int DestinationState 
        {
            get { return m_DestinationState; }
            set { m_DestinationState = value; }
        }

        public DeviceForwardStates ForwardState 
        {
            get { return m_ForwardState; }
            set { m_ForwardState = value; }
        }

        public bool NomadicActivated 
        {
            get { return m_NomadicActivated; }
            set { m_NomadicActivated = value; }
        }

        public int CallOrigin 
        {
            get { return m_CallOrigin; }
            set { m_CallOrigin = value; }
        }

        public UserControl.eCallDirection CallDirection 
        {
            get { return m_CallDirection; }
            set { m_CallDirection = value; }
        }

        /// <summary>
        /// Matches the masked origin field exactly; any other value, including no origin bits,
        /// yields s_stateNone. SetDirection maps the direction field to eCallDirection in the same
        /// way.
        /// </summary>
        private void SetOrigin(DeviceStates Origin)
        {
	        switch (Origin)
	        {
		        case DeviceStates.INTERNAL :
			        this.CallOrigin = UserControl.s_stateCallInternal;
			        break;
		        case DeviceStates.EXTERNAL :
			        this.CallOrigin = UserControl.s_stateCallExternal;
			        break;
		        default :
			        this.CallOrigin = UserControl.s_stateNone;
			        break;
	        }
        }

        private void SetDirection(DeviceStates Direction)
        {
	        switch (Direction)
	        {
		        case DeviceStates.INCOMING:
			        this.CallDirection = UserControl.eCallDirection.Incoming;
			        break;
		        case DeviceStates.OUTGOING:
			        this.CallDirection = UserControl.eCallDirection.Outgoing;
                    break;
		        default:
			        this.CallDirection = UserControl.eCallDirection.None;
			        break;
	        }
        }

        public bool SettingsCapability 
        {
            get { return m_SettingsCapability; }
            set { m_SettingsCapability = value; }
        }
        
        public bool CallCapability 
        {
            get { return  m_CallCapability; }
            set { m_CallCapability = value; }
        }

        /// <summary>
        /// Within this class only the REMOTE branch of updateData writes DeflectCapability and
        /// TransferVMBCapability, always to false; otherwise they keep their default or a value set
        /// from outside.
        /// </summary>
        public bool DeflectCapability 
        {
            get { return  m_DeflectCapability; }
            set { m_DeflectCapability = value; }
        }

        public bool PickupCapability 
        {
            get { return  m_PickupCapability; }
            set { m_PickupCapability = value; }
        }

        public bool TransferVMBCapability 
        {
            get { return  m_TransferVMBCapability; }
            set { m_TransferVMBCapability = value; }
        }
	}
}
