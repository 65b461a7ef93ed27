// Stand-in for the telephony library (namespace AocDial): the session over the shared PBX model
// (Stubs.PbxModel), the user's own extension with its calls (make call, pick up, blind
// transfer, to the phone or, when asked, to its voice mail, which answers at once and leaves
// the phone as it is), and the number converter Address. Calls change the devices' states in
// the model and raise the model's DeviceChanged, which the supervision turns into
// Device.ChangeEvent.
// Written from vellaTra's calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AocDial.Supervision;
using Stubs;

namespace AocDial
{
    /// <summary>The telephony session that the host hands to vellaTra.</summary>
    public class Session
    {
        readonly ExtensionItems m_ExtensionItems;
        readonly SupervisionManager m_Supervision;

        public Session(PbxModel model)
        {
            PbxModel.Current = model;
            CallModel calls = new CallModel(model);
            m_ExtensionItems = new ExtensionItems(new ExtensionItem(model, calls));
            m_Supervision = new SupervisionManager(model);
            m_Supervision.StateSetFromFile = calls.StateSetFromFile;
        }

        public ExtensionItems ExtensionItems { get { return m_ExtensionItems; } }
        public SupervisionManager Supervision { get { return m_Supervision; } }
    }

    /// <summary>The user's extensions: here the one own extension of the data file.</summary>
    public class ExtensionItems : IEnumerable
    {
        readonly ExtensionItem m_Own;

        internal ExtensionItems(ExtensionItem own)
        {
            m_Own = own;
        }

        public int Count { get { return m_Own.Address.Length != 0 ? 1 : 0; } }

        /// <summary>The entry the user prefers; null: none, take the first.</summary>
        public object PreferredEntryID { get { return null; } }

        /// <summary>By entry id (the extension's number) or by 1-based position.</summary>
        public ExtensionItem this[object key]
        {
            get
            {
                if (Count == 1 && ((key is int && (int)key == 1) || (key is string && (string)key == m_Own.Address)))
                {
                    return m_Own;
                }
                throw new IndexOutOfRangeException("No extension " + key);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return (Count == 1 ? new ExtensionItem[] { m_Own } : new ExtensionItem[0]).GetEnumerator();
        }
    }

    /// <summary>One extension of the user.</summary>
    public class ExtensionItem
    {
        readonly PbxModel m_Model;
        readonly CallItems m_CallItems;

        internal ExtensionItem(PbxModel model, CallModel calls)
        {
            m_Model = model;
            m_CallItems = new CallItems(calls);
        }

        /// <summary>The extension's number.</summary>
        public string Address { get { return m_Model.OwnExtension ?? ""; } }

        public CallItems CallItems { get { return m_CallItems; } }
    }

    /// <summary>The calls of the own extension.</summary>
    public class CallItems : IEnumerable
    {
        readonly CallModel m_Calls;

        internal CallItems(CallModel calls)
        {
            m_Calls = calls;
        }

        /// <summary>Calls the number: its device rings, the own device is in an outgoing call.</summary>
        public void MakeCall(ref string number)
        {
            m_Calls.MakeCall(number);
        }

        /// <summary>Takes the call ringing at the number.</summary>
        public void Pickup(ref string number)
        {
            m_Calls.Pickup(number);
        }

        public int Count { get { return m_Calls.OwnCalls().Length; } }

        /// <summary>The entry id of the current call (the last answered one, else the last one),
        /// null without calls.</summary>
        public string CurrentCallEntryID
        {
            get
            {
                CallItem[] calls = m_Calls.OwnCalls();
                CallItem current = null;
                foreach (CallItem call in calls)
                {
                    if (current == null || call.State == CallItem.aocCallStates.eCallState_Active || current.State != CallItem.aocCallStates.eCallState_Active)
                    {
                        current = call;
                    }
                }
                return current != null ? current.EntryID : null;
            }
        }

        /// <summary>By entry id or by 1-based position.</summary>
        public CallItem this[object key]
        {
            get
            {
                CallItem[] calls = m_Calls.OwnCalls();
                if (key is int && (int)key >= 1 && (int)key <= calls.Length)
                {
                    return calls[(int)key - 1];
                }
                foreach (CallItem call in calls)
                {
                    if (key is string && call.EntryID == (string)key)
                    {
                        return call;
                    }
                }
                throw new IndexOutOfRangeException("No call " + key);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Calls.OwnCalls().GetEnumerator();
        }
    }

    /// <summary>One call of the own extension.</summary>
    public class CallItem
    {
        public enum aocCallStates
        {
            eCallState_Idle = 0,
            /// <summary>An incoming call rings at the own extension.</summary>
            eCallState_Notified = 1,
            /// <summary>An incoming call waits while the own extension is in another call.</summary>
            eCallState_Waiting = 2,
            /// <summary>An outgoing call rings at the called party.</summary>
            eCallState_Ringback = 3,
            eCallState_Active = 4,
        }

        readonly CallModel m_Calls;
        internal readonly string Id;
        // The two parties: A called B. B rings until Answered.
        internal Party A, B;
        internal bool Answered;

        internal CallItem(CallModel calls, string id)
        {
            m_Calls = calls;
            Id = id;
        }

        public string EntryID { get { return Id; } }

        public aocCallStates State { get { return m_Calls.StateOf(this); } }

        /// <summary>Hands the call on to dest and leaves it: the other party stays and dest rings
        /// (a call still ringing at the called party: dest waits for it instead). With bAsk, dest's
        /// voice mail takes the call at once. bAsk is left as it is.</summary>
        public void BlindTransfer(ref string dest, ref bool bAsk)
        {
            m_Calls.BlindTransfer(this, dest, bAsk);
        }
    }

    /// <summary>One party of a call: a device of the model, or a number outside it.</summary>
    internal class Party
    {
        public PbxDevice Device;
        public string Number = "";
        public bool Internal;
    }

    /// <summary>
    /// The calls that the own extension made or took. A device's state follows its calls: the
    /// caller, or a party of an answered call, is CONNECTED (OUTGOING for the caller, INCOMING for
    /// the called party); a called party not yet answering is OFF_HOOK|INCOMING (ringing); the
    /// origin is INTERNAL when the other party is a device of the network. A device left without
    /// calls is IN_SERVICE. A device that is not idle, or forwarded (do not disturb, immediate,
    /// text, nomadic), does not ring: its voice mail or forward takes the call at once (answered,
    /// the device's state unchanged).
    /// </summary>
    internal class CallModel
    {
        readonly PbxModel m_Model;
        readonly List<CallItem> m_Calls = new List<CallItem>();
        int m_NextId = 1;

        public CallModel(PbxModel model)
        {
            m_Model = model;
        }

        object Lock { get { return m_Model.Lock; } }

        PbxDevice Own { get { return m_Model.OwnDevice; } }

        Party OwnParty(PbxDevice own)
        {
            Party p = new Party();
            p.Device = own;
            p.Number = m_Model.OwnExtension ?? "";
            p.Internal = true;
            return p;
        }

        bool IsOwn(CallItem c, PbxDevice own)
        {
            return IsOwn(c.A, own) || IsOwn(c.B, own);
        }

        bool IsOwn(Party p, PbxDevice own)
        {
            return own != null ? p.Device == own : p.Device == null && p.Number == (m_Model.OwnExtension ?? "") && p.Number.Length != 0;
        }

        public CallItem[] OwnCalls()
        {
            lock (Lock)
            {
                PbxDevice own = Own;
                return m_Calls.FindAll(c => IsOwn(c, own)).ToArray();
            }
        }

        public CallItem.aocCallStates StateOf(CallItem call)
        {
            lock (Lock)
            {
                PbxDevice own = Own;
                if (!m_Calls.Contains(call) || !IsOwn(call, own))
                {
                    return CallItem.aocCallStates.eCallState_Idle;
                }
                if (call.Answered)
                {
                    return CallItem.aocCallStates.eCallState_Active;
                }
                if (IsOwn(call.A, own))
                {
                    return CallItem.aocCallStates.eCallState_Ringback;
                }
                bool busy = m_Calls.Exists(c => c != call && c.Answered && IsOwn(c, own));
                return busy ? CallItem.aocCallStates.eCallState_Waiting : CallItem.aocCallStates.eCallState_Notified;
            }
        }

        public void MakeCall(string number)
        {
            List<PbxDevice> changed = new List<PbxDevice>();
            lock (Lock)
            {
                PbxDevice own = Own;
                Party callee = Resolve(number);
                if (callee == null || (callee.Device != null && callee.Device == own) || callee.Number == m_Model.OwnExtension)
                {
                    return;
                }
                CallItem call = new CallItem(this, "CALL-" + m_NextId++);
                call.A = OwnParty(own);
                call.B = callee;
                call.Answered = !Rings(callee);
                if (call.Answered)
                {
                    callee.Device = null;
                }
                m_Calls.Add(call);
                Update(changed, own, callee.Device);
            }
            Raise(changed);
        }

        public void Pickup(string number)
        {
            List<PbxDevice> changed = new List<PbxDevice>();
            lock (Lock)
            {
                PbxDevice own = Own;
                Party ringing = Resolve(number);
                PbxDevice device = ringing != null ? ringing.Device : null;
                if (device == null || device == own)
                {
                    return;
                }
                CallItem call = m_Calls.FindLast(c => c.B.Device == device && !c.Answered);
                if (call != null)
                {
                    if (IsOwn(call.A, own))
                    {
                        return;
                    }
                    call.B = OwnParty(own);
                    call.Answered = true;
                    Update(changed, device, own, call.A.Device);
                }
                else
                {
                    // A call ringing there that the data file set: the caller is not known.
                    DeviceStates state = StateText.ParseState(device.State);
                    if ((state & DeviceStates.MASK_USER) != DeviceStates.OFF_HOOK || (state & DeviceStates.MASK_DIRECTION) != DeviceStates.INCOMING)
                    {
                        return;
                    }
                    call = new CallItem(this, "CALL-" + m_NextId++);
                    call.A = new Party();
                    call.A.Internal = (state & DeviceStates.MASK_ORIGIN) != DeviceStates.EXTERNAL;
                    call.B = OwnParty(own);
                    call.Answered = true;
                    m_Calls.Add(call);
                    Update(changed, device, own);
                }
            }
            Raise(changed);
        }

        public void BlindTransfer(CallItem call, string dest, bool bVoiceMail)
        {
            List<PbxDevice> changed = new List<PbxDevice>();
            lock (Lock)
            {
                PbxDevice own = Own;
                Party target = Resolve(dest);
                if (target == null || !m_Calls.Contains(call) || !IsOwn(call, own) || IsOwn(target, own) || target.Number == m_Model.OwnExtension)
                {
                    return;
                }
                Party other = IsOwn(call.A, own) ? call.B : call.A;
                if (target.Device != null && target.Device == other.Device)
                {
                    return;
                }
                if (bVoiceMail)
                {
                    // The destination's voice mail, not its phone: its device is left as it is.
                    target.Device = null;
                }
                if (!call.Answered && IsOwn(call.A, own))
                {
                    // The called party still rings: the destination waits for it in our place.
                    call.A = target;
                }
                else
                {
                    // The other party stays in the call, and the destination rings.
                    call.A = other;
                    call.B = target;
                    call.Answered = !Rings(target);
                    if (call.Answered)
                    {
                        target.Device = null;
                    }
                }
                Update(changed, own, other.Device, target.Device);
            }
            Raise(changed);
        }

        /// <summary>The data file changed a device's state: back in service, it has hung up.</summary>
        public void StateSetFromFile(PbxDevice device)
        {
            List<PbxDevice> changed = new List<PbxDevice>();
            lock (Lock)
            {
                if ((StateText.ParseState(device.State) & DeviceStates.MASK_USER) != DeviceStates.IN_SERVICE)
                {
                    return;
                }
                foreach (CallItem call in m_Calls.FindAll(c => c.A.Device == device || c.B.Device == device))
                {
                    m_Calls.Remove(call);
                    Update(changed, call.A.Device, call.B.Device);
                }
            }
            Raise(changed);
        }

        /// <summary>A device rings when it is idle and takes its calls itself (no do not disturb,
        /// immediate, text or nomadic forward); else its voice mail or forward takes the call at once.</summary>
        static bool Rings(Party party)
        {
            const DeviceForwardStates away = DeviceForwardStates.DND | DeviceForwardStates.BUSY | DeviceForwardStates.EXTERNAL | DeviceForwardStates.POSTED;
            return party.Device != null
                && (StateText.ParseState(party.Device.State) & DeviceStates.MASK_USER) == DeviceStates.IN_SERVICE
                && (StateText.ParseForward(party.Device.Forward) & away) == 0;
        }

        /// <summary>The party a number reaches: a device's number (on the local site first), a
        /// phone-book number of a device's user, or a number outside the network.</summary>
        Party Resolve(string number)
        {
            Address address = new Address();
            address.SetNumber(Address.aocAddressCallOrigin.eOrigin_DTMF, number ?? "");
            string dialled = address.DialableNumber;
            if (dialled.Length == 0)
            {
                return null;
            }
            Party party = new Party();
            party.Number = dialled;
            PbxSite local = m_Model.Sites.Find(s => s.Local);
            party.Device = (local != null ? local.FindDevice(dialled) : null) ?? m_Model.FindDevice(dialled, null);
            if (party.Device == null)
            {
                foreach (PbxPhoneBookEntry entry in m_Model.PhoneBook)
                {
                    Address book = new Address();
                    book.SetNumber(Address.aocAddressCallOrigin.eOrigin_PBXDisplay, entry.Number);
                    if (book.DialableNumber == dialled)
                    {
                        foreach (PbxSite site in m_Model.Sites)
                        {
                            party.Device = party.Device ?? site.Devices.Find(d => d.Name == entry.Name && d.Firstname == entry.Firstname);
                        }
                    }
                }
            }
            party.Internal = party.Device != null;
            return party;
        }

        /// <summary>Sets each device's state from its calls; the devices that changed are added to changed.</summary>
        void Update(List<PbxDevice> changed, params PbxDevice[] devices)
        {
            foreach (PbxDevice device in devices)
            {
                if (device == null || changed.Contains(device))
                {
                    continue;
                }
                string state = "IN_SERVICE";
                bool connected = false;
                foreach (CallItem call in m_Calls)
                {
                    bool caller = call.A.Device == device;
                    if (!caller && call.B.Device != device)
                    {
                        continue;
                    }
                    Party other = caller ? call.B : call.A;
                    DeviceStates origin = other.Internal ? DeviceStates.INTERNAL : DeviceStates.EXTERNAL;
                    if (caller || call.Answered)
                    {
                        state = StateText.FormatState(DeviceStates.CONNECTED, origin, caller ? DeviceStates.OUTGOING : DeviceStates.INCOMING);
                        connected = true;
                    }
                    else if (!connected)
                    {
                        state = StateText.FormatState(DeviceStates.OFF_HOOK, origin, DeviceStates.INCOMING);
                    }
                }
                if (StateText.ParseState(device.State) != StateText.ParseState(state))
                {
                    device.State = state;
                    changed.Add(device);
                }
            }
        }

        void Raise(List<PbxDevice> changed)
        {
            foreach (PbxDevice device in changed)
            {
                PbxDevice d = device;
                SupervisionManager.Safe(() => m_Model.OnDeviceChanged(d));
            }
        }
    }

    /// <summary>Turns a number into its dialable and its network (canonical) form: separators
    /// (spaces, dots, dashes, brackets, slashes) go; the network form writes the international
    /// prefix as "+", the dialable form as "00". Text that is not a number gives "".</summary>
    public class Address
    {
        /// <summary>Where the number comes from: typed by the user (eOrigin_DTMF) or shown by
        /// the network (eOrigin_PBXDisplay).</summary>
        public enum aocAddressCallOrigin
        {
            eOrigin_DTMF = 0,
            eOrigin_PBXDisplay = 1,
        }

        string m_Dialable = "";
        string m_Network = "";

        public Address()
        {
        }

        public void Empty()
        {
            m_Dialable = "";
            m_Network = "";
        }

        public void SetNumber(aocAddressCallOrigin origin, string number)
        {
            Empty();
            StringBuilder digits = new StringBuilder();
            foreach (char c in (number ?? "").Trim())
            {
                if (char.IsDigit(c) || c == '*' || c == '#' || (c == '+' && digits.Length == 0))
                {
                    digits.Append(c);
                }
                else if (" .-()/".IndexOf(c) < 0)
                {
                    return;
                }
            }
            string n = digits.ToString();
            if (n.Length == 0 || n == "+")
            {
                return;
            }
            if (n.StartsWith("+"))
            {
                m_Network = n;
                m_Dialable = "00" + n.Substring(1);
            }
            else if (n.StartsWith("00") && n.Length > 2)
            {
                m_Network = "+" + n.Substring(2);
                m_Dialable = n;
            }
            else
            {
                m_Network = n;
                m_Dialable = n;
            }
        }

        public string DialableNumber { get { return m_Dialable; } }
        public string NetworkNumber { get { return m_Network; } }
    }
}
