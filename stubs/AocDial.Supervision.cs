// Stand-in for the telephony library's supervision part (namespace AocDial.Supervision): the
// sites (PBXs) of the network and their supervised devices, over the shared PBX model
// (Stubs.PbxModel). While connected it polls the PBX data file and applies its changes to the
// model, and it turns the model's changes into the supervision events. Written from vellaTra's
// calls only.
//
// Device state and forward in the PBX data file: the enum names below joined by '|', e.g.
// state="OFF_HOOK|INTERNAL|INCOMING" forward="BUSY|VoiceMail". Names for one meaning share a
// value, so any spelling may be used. What vellaTra's UserData makes of them:
//
//   state (DeviceStates = user part | origin | direction)
//     IN_SERVICE                          idle (lamp "Ready"); forwards below apply to it
//     OFF_HOOK|INTERNAL|INCOMING          ringing: an internal call is offered (EXTERNAL: external)
//     OFF_HOOK|INTERNAL|OUTGOING          dialling, the called party rings
//     CONNECTED|INTERNAL|INCOMING         in call (answered); OUTGOING: a call it made; EXTERNAL too
//     REMOTE (= DS_BUSY)                  out of service / unreachable (lamp "Unavailable",
//                                         no settings)
//     OUT_OF_ORDER                        out of order (no lamp)
//   forward (DeviceForwardStates = kind | destination; "None" or no attribute = not forwarded)
//     DND (= FWD_DND = DFS_DND)                      do not disturb
//     BUSY (= DFS_FORWARD_ALL)                       immediate forward ("Forward to"); with
//                                                    destination="number" the other number,
//     BUSY|VoiceMail (VoiceMail = FWD_VOICEMAIL)     ... or the voice mail
//     DEFLECT (= FWD_DEFLECT = FWD_BUSY = DFS_FORWARD_BUSY)   forward on busy
//     NOANSWER (= FWD_NOANSWER = DFS_FORWARD_NO_ANSWER)       forward on no answer
//     DEFLECT|NOANSWER                               on busy or no answer
//     EXTERNAL (= DFS_FORWARD_HOST)                  text forward, destination="the text"
//     POSTED (= Nomadic = DFS_NOMADIC)               nomadic, nomadic="number"; combines with
//                                                    the kinds above, e.g. POSTED|BUSY|VoiceMail
//     DFS_FORWARD_RETURN                             back to the other caller
//     TDM_Office2, Home, Mobile, Vmmodified          name which of the user's numbers
//                                                    destination is (office 2, home, mobile, other)
//   Why these values: UserData picks the lamp from the plain names (EXTERNAL, BUSY, DND, DEFLECT,
//   NOANSWER, POSTED: text, "Forward to", do not disturb, "On busy, forward to", "After delay,
//   forward to", nomadic) and Properties from the DFS_ names (DFS_FORWARD_ALL is its plain
//   forward, DFS_FORWARD_BUSY its busy one); so BUSY is DFS_FORWARD_ALL and DEFLECT is
//   DFS_FORWARD_BUSY, and a forward shows as the same kind on the card and in Properties. The FWD_
//   names are the DFS_FORWARD_ ones (FWD_BUSY = FWD_DEFLECT = DFS_FORWARD_BUSY, FWD_NOANSWER,
//   FWD_DND); UserData keeps the strongest of them for the card (FWD_NOANSWER > FWD_VOICEMAIL >
//   FWD_DEFLECT > FWD_DND > FWD_BUSY), and the card reads that value as the destination type:
//   FWD_VOICEMAIL = VoiceMail shows the voice mail (icon and text); any other forward shows
//   "destination" as its number (the TDM_Office2/Home/Mobile/Vmmodified icons never come through).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Stubs;

namespace AocDial.Supervision
{
    /// <summary>State of a device: one user-part value, one origin and one direction value.</summary>
    [Flags]
    public enum DeviceStates
    {
        // user part
        IN_SERVICE = 0x10,
        OFF_HOOK = 0x20,
        CONNECTED = 0x40,
        REMOTE = 0x80,
        DS_BUSY = REMOTE,
        OUT_OF_ORDER = 0x100,
        MASK_USER = 0x1F0,
        // origin of the call
        INTERNAL = 0x1000,
        EXTERNAL = 0x2000,
        MASK_ORIGIN = 0x3000,
        // direction of the call
        INCOMING = 0x10000,
        OUTGOING = 0x20000,
        MASK_DIRECTION = 0x30000,
    }

    /// <summary>Forwarding of a device: kind flags and a destination type (see the file top).</summary>
    [Flags]
    public enum DeviceForwardStates
    {
        None = 0,
        DFS_INACTIVE = None,
        // kinds
        BUSY = 0x1,
        DFS_FORWARD_ALL = BUSY,
        DEFLECT = 0x2,
        FWD_DEFLECT = DEFLECT,
        FWD_BUSY = DEFLECT,
        DFS_FORWARD_BUSY = DEFLECT,
        NOANSWER = 0x4,
        FWD_NOANSWER = NOANSWER,
        DFS_FORWARD_NO_ANSWER = NOANSWER,
        DND = 0x8,
        FWD_DND = DND,
        DFS_DND = DND,
        EXTERNAL = 0x10,
        DFS_FORWARD_HOST = EXTERNAL,
        POSTED = 0x20,
        Nomadic = POSTED,
        DFS_NOMADIC = POSTED,
        DFS_FORWARD_RETURN = 0x40,
        // destination types
        TDM_Office2 = 0x100,
        Home = 0x200,
        Mobile = 0x400,
        Vmmodified = 0x800,
        VoiceMail = 0x1000,
        FWD_VOICEMAIL = VoiceMail,
    }

    public enum SiteLocation
    {
        LOCAL = 1,
        REMOTE = 2,
        RemoteOffice = 3,
    }

    public enum ConnectionStatus
    {
        DISCONNECTED = 0,
        CONNECTED_READY = 1,
        OUT_OF_SERVICE = 2,
    }

    public class SiteEventArgs : EventArgs
    {
        readonly string m_Guid;
        public SiteEventArgs(string guid) { m_Guid = guid; }
        public string GUID { get { return m_Guid; } }
    }

    public class DeviceEventArgs : EventArgs
    {
        readonly Device m_Device;
        public DeviceEventArgs(Device device) { m_Device = device; }
        public Device Device { get { return m_Device; } }
    }

    public class ConnectionStatusEventArgs : EventArgs
    {
        readonly ConnectionStatus m_Status;
        public ConnectionStatusEventArgs(ConnectionStatus status) { m_Status = status; }
        public ConnectionStatus ConnectionStatus { get { return m_Status; } }
    }

    public class ChangeEventArgs : EventArgs
    {
        readonly DeviceStates m_State;
        readonly DeviceForwardStates m_ForwardState;
        public ChangeEventArgs(DeviceStates state, DeviceForwardStates forwardState)
        {
            m_State = state;
            m_ForwardState = forwardState;
        }
        public DeviceStates State { get { return m_State; } }
        public DeviceForwardStates ForwardState { get { return m_ForwardState; } }
    }

    /// <summary>Reads and writes the '|'-joined enum names of the data file.</summary>
    internal static class StateText
    {
        public static DeviceStates ParseState(string text)
        {
            DeviceStates state = (DeviceStates)ParseFlags(typeof(DeviceStates), text);
            return (state & DeviceStates.MASK_USER) == 0 ? state | DeviceStates.IN_SERVICE : state;
        }

        public static DeviceForwardStates ParseForward(string text)
        {
            return (DeviceForwardStates)ParseFlags(typeof(DeviceForwardStates), text);
        }

        public static string FormatState(DeviceStates user, DeviceStates origin, DeviceStates direction)
        {
            string text = user.ToString();
            if (origin != 0)
            {
                text += "|" + (origin == DeviceStates.INTERNAL ? "INTERNAL" : "EXTERNAL");
            }
            if (direction != 0)
            {
                text += "|" + (direction == DeviceStates.INCOMING ? "INCOMING" : "OUTGOING");
            }
            return text;
        }

        static int ParseFlags(Type type, string text)
        {
            int value = 0;
            foreach (string part in (text ?? "").Split(new char[] { '|', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    value |= (int)Enum.Parse(type, part, false);
                }
                catch (ArgumentException)
                {
                    try
                    {
                        value |= (int)Enum.Parse(type, part, true);
                    }
                    catch (ArgumentException)
                    {
                        // an unknown name adds nothing
                    }
                }
            }
            return value;
        }
    }

    /// <summary>One supervised device (extension) of a site.</summary>
    public class Device
    {
        internal readonly PbxDevice Model;
        readonly Site m_Site;

        public delegate void ChangeEventEventHandler(object sender, ChangeEventArgs e);
        /// <summary>State, forward, forward destination or nomadic destination changed.</summary>
        public event ChangeEventEventHandler ChangeEvent;

        // The names as this device object was given them: a rename in the data file reaches the
        // model (and so the directory of the central services) at once, and this object when the
        // caller, told by DeviceCollection.Modified, rereads the names there and sets them here.
        string m_Firstname, m_Name;

        internal Device(PbxDevice model, Site site)
        {
            Model = model;
            m_Site = site;
            m_Firstname = model.Firstname ?? "";
            m_Name = model.Name ?? "";
        }

        public string Number { get { return Model.Number ?? ""; } set { Model.Number = value ?? ""; } }
        public string Firstname { get { return m_Firstname; } set { m_Firstname = Model.Firstname = value ?? ""; } }
        public string Name { get { return m_Name; } set { m_Name = Model.Name = value ?? ""; } }
        public Site Site { get { return m_Site; } }
        public DeviceStates State { get { return StateText.ParseState(Model.State); } }
        public DeviceForwardStates ForwardState { get { return StateText.ParseForward(Model.Forward); } }
        public string Destination { get { return Model.Destination ?? ""; } }
        public string NomadDestination { get { return Model.NomadDestination ?? ""; } }

        internal void RaiseChange()
        {
            ChangeEventEventHandler handler = ChangeEvent;
            if (handler != null)
            {
                handler(this, new ChangeEventArgs(State, ForwardState));
            }
        }
    }

    /// <summary>The supervised devices of one site.</summary>
    public class DeviceCollection : IEnumerable
    {
        readonly List<Device> m_Devices = new List<Device>();

        public delegate void AddedEventHandler(object sender, DeviceEventArgs e);
        public delegate void DeletedEventHandler(object sender, DeviceEventArgs e);
        public delegate void ModifiedEventHandler(object sender, DeviceEventArgs e);
        public event AddedEventHandler Added;
        public event DeletedEventHandler Deleted;
        /// <summary>A device was renamed.</summary>
        public event ModifiedEventHandler Modified;

        internal DeviceCollection()
        {
        }

        public IEnumerator GetEnumerator()
        {
            lock (m_Devices)
            {
                return m_Devices.ToArray().GetEnumerator();
            }
        }

        internal void Add(Device d) { lock (m_Devices) { m_Devices.Add(d); } }
        internal void Remove(Device d) { lock (m_Devices) { m_Devices.Remove(d); } }
        internal Device[] ToArray() { lock (m_Devices) { return m_Devices.ToArray(); } }
        internal void Reset(Device[] devices) { lock (m_Devices) { m_Devices.Clear(); m_Devices.AddRange(devices); } }

        internal void RaiseAdded(Device d)
        {
            AddedEventHandler handler = Added;
            if (handler != null) handler(this, new DeviceEventArgs(d));
        }

        internal void RaiseDeleted(Device d)
        {
            DeletedEventHandler handler = Deleted;
            if (handler != null) handler(this, new DeviceEventArgs(d));
        }

        internal void RaiseModified(Device d)
        {
            ModifiedEventHandler handler = Modified;
            if (handler != null) handler(this, new DeviceEventArgs(d));
        }
    }

    /// <summary>One site (PBX) of the network.</summary>
    public class Site
    {
        internal readonly PbxSite Model;
        readonly DeviceCollection m_Devices = new DeviceCollection();
        /// <summary>Supervised: connected by the manager or SiteCollection.Connect, until Disconnect.</summary>
        internal bool Supervised;
        /// <summary>The status last reported, to raise the change event on a change only.</summary>
        internal ConnectionStatus LastStatus;

        public delegate void ConnectionStatusChangeEventHandlerEventHandler(object sender, ConnectionStatusEventArgs e);
        public event ConnectionStatusChangeEventHandlerEventHandler ConnectionStatusChangeEventHandler;

        internal Site(PbxSite model)
        {
            Model = model;
        }

        public string GUID { get { return Model.Guid ?? ""; } }
        public string Name { get { return Model.Name ?? ""; } set { Model.Name = value ?? ""; } }
        public string IPAddress { get { return Model.IPAddress ?? ""; } }
        public bool Reference { get { return Model.Reference; } }
        public DeviceCollection Devices { get { return m_Devices; } }

        public SiteLocation Location
        {
            get
            {
                string location = (Model.Location ?? "").ToUpperInvariant();
                if (Model.Local || location == "LOCAL" || location == "ST_LOCAL")
                {
                    return SiteLocation.LOCAL;
                }
                return location == "REMOTEOFFICE" || location == "REMOTE_OFFICE" ? SiteLocation.RemoteOffice : SiteLocation.REMOTE;
            }
        }

        public ConnectionStatus ConnectionStatus
        {
            get
            {
                if (!Supervised)
                {
                    return ConnectionStatus.DISCONNECTED;
                }
                string status = (Model.Status ?? "").Trim();
                if (status.Length == 0 || status.Equals("CONNECTED_READY", StringComparison.OrdinalIgnoreCase))
                {
                    return ConnectionStatus.CONNECTED_READY;
                }
                return status.Equals("DISCONNECTED", StringComparison.OrdinalIgnoreCase) ? ConnectionStatus.DISCONNECTED : ConnectionStatus.OUT_OF_SERVICE;
            }
        }

        public string[] AvailableLanguages
        {
            get { return Model.Languages == null ? new string[0] : (string[])Model.Languages.Clone(); }
        }

        /// <summary>Stops supervising this site: its device events stop, its status reads DISCONNECTED.</summary>
        public void Disconnect()
        {
            Supervised = false;
            RaiseStatusIfChanged();
        }

        internal void RaiseStatusIfChanged()
        {
            ConnectionStatus status = ConnectionStatus;
            if (status != LastStatus)
            {
                LastStatus = status;
                ConnectionStatusChangeEventHandlerEventHandler handler = ConnectionStatusChangeEventHandler;
                if (handler != null)
                {
                    handler(this, new ConnectionStatusEventArgs(status));
                }
            }
        }
    }

    /// <summary>The sites of the network that the supervision follows.</summary>
    public class SiteCollection : IEnumerable
    {
        readonly List<Site> m_Sites = new List<Site>();

        public delegate void AddedEventHandler(object sender, SiteEventArgs e);
        public delegate void DeletedEventHandler(object sender, SiteEventArgs e);
        public delegate void ModifiedEventHandler(object sender, SiteEventArgs e);
        public event AddedEventHandler Added;
        public event DeletedEventHandler Deleted;
        public event ModifiedEventHandler Modified;

        internal SiteCollection()
        {
        }

        public IEnumerator GetEnumerator()
        {
            lock (m_Sites)
            {
                return m_Sites.ToArray().GetEnumerator();
            }
        }

        /// <summary>The site of that GUID, or null.</summary>
        public Site GetSiteFromGuid(string guid)
        {
            lock (m_Sites)
            {
                return m_Sites.Find(s => s.GUID == guid);
            }
        }

        /// <summary>Supervises the site of that GUID (a site added while connected).</summary>
        public void Connect(string guid)
        {
            Site site = GetSiteFromGuid(guid);
            if (site != null)
            {
                site.Supervised = true;
                site.RaiseStatusIfChanged();
            }
        }

        internal void Add(Site s) { lock (m_Sites) { if (!m_Sites.Contains(s)) m_Sites.Add(s); } }
        internal void Remove(Site s) { lock (m_Sites) { m_Sites.Remove(s); } }
        internal Site[] ToArray() { lock (m_Sites) { return m_Sites.ToArray(); } }
        internal void Clear() { lock (m_Sites) { m_Sites.Clear(); } }

        internal void RaiseAdded(string guid)
        {
            AddedEventHandler handler = Added;
            if (handler != null) handler(this, new SiteEventArgs(guid));
        }

        internal void RaiseDeleted(string guid)
        {
            DeletedEventHandler handler = Deleted;
            if (handler != null) handler(this, new SiteEventArgs(guid));
        }

        internal void RaiseModified(string guid)
        {
            ModifiedEventHandler handler = Modified;
            if (handler != null) handler(this, new SiteEventArgs(guid));
        }
    }

    /// <summary>
    /// The supervision of the session: Connect fills PbxList from the model (every site, or the
    /// local site only), and while connected the data file is polled and the model's changes are
    /// raised as the sites' and devices' events. One Site/Device object per model object.
    /// </summary>
    public class SupervisionManager
    {
        const int PollMilliseconds = 300;

        readonly PbxModel m_Model;
        readonly SiteCollection m_PbxList = new SiteCollection();
        readonly Dictionary<PbxSite, Site> m_Sites = new Dictionary<PbxSite, Site>();
        readonly Dictionary<PbxDevice, Device> m_Devices = new Dictionary<PbxDevice, Device>();
        readonly object m_Sync = new object();
        volatile bool m_Connected;
        bool m_LocalOnly;
        bool m_Subscribed;

        // the data file as last read, and what it said then
        PbxModel m_Baseline;
        string m_BaselineText;
        Timer m_Timer;
        int m_Polling;

        /// <summary>Called with a device whose state the data file changed (the session ends its
        /// calls when the file puts it back in service).</summary>
        internal Action<PbxDevice> StateSetFromFile;

        internal SupervisionManager(PbxModel model)
        {
            m_Model = model;
            ReadBaseline();
        }

        public SiteCollection PbxList { get { return m_PbxList; } }

        /// <summary>Supervises every site of the network.</summary>
        public bool Connect()
        {
            return Connect(false);
        }

        /// <summary>Supervises the sites; with localOnly, PbxList holds the local site only.</summary>
        public bool Connect(bool localOnly)
        {
            Poll();
            List<Site> sites = new List<Site>();
            foreach (PbxSite ps in ModelSites())
            {
                if (!localOnly || ps.Local)
                {
                    sites.Add(Wrap(ps));
                }
            }
            lock (m_Sync)
            {
                m_LocalOnly = localOnly;
                if (!m_Subscribed)
                {
                    m_Model.DeviceChanged += Model_DeviceChanged;
                    m_Model.DeviceAdded += Model_DeviceAdded;
                    m_Model.DeviceRemoved += Model_DeviceRemoved;
                    m_Model.DeviceRenamed += Model_DeviceRenamed;
                    m_Model.SiteAdded += Model_SiteAdded;
                    m_Model.SiteRemoved += Model_SiteRemoved;
                    m_Model.SiteChanged += Model_SiteChanged;
                    m_Subscribed = true;
                }
                m_PbxList.Clear();
                foreach (Site site in sites)
                {
                    site.Supervised = true;
                    site.LastStatus = site.ConnectionStatus;
                    m_PbxList.Add(site);
                }
                m_Connected = true;
                if (m_Timer == null && !string.IsNullOrEmpty(m_Model.Path))
                {
                    m_Timer = new Timer(delegate { Poll(); }, null, PollMilliseconds, PollMilliseconds);
                }
            }
            return true;
        }

        /// <summary>Stops the supervision: no more events, the data file is no longer watched.</summary>
        public void Disconnect()
        {
            lock (m_Sync)
            {
                m_Connected = false;
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                foreach (Site site in m_PbxList.ToArray())
                {
                    site.Supervised = false;
                    site.LastStatus = ConnectionStatus.DISCONNECTED;
                }
            }
        }

        PbxSite[] ModelSites()
        {
            lock (m_Model.Lock)
            {
                return m_Model.Sites.ToArray();
            }
        }

        /// <summary>The one Site object of a model site, its devices as the model has them now.</summary>
        Site Wrap(PbxSite ps)
        {
            PbxDevice[] devices;
            lock (m_Model.Lock)
            {
                devices = ps.Devices.ToArray();
            }
            lock (m_Sync)
            {
                Site site;
                if (!m_Sites.TryGetValue(ps, out site))
                {
                    site = new Site(ps);
                    m_Sites[ps] = site;
                }
                site.Devices.Reset(Array.ConvertAll(devices, pd => DeviceOf(pd, site)));
                return site;
            }
        }

        Device DeviceOf(PbxDevice pd, Site site)
        {
            lock (m_Sync)
            {
                Device device;
                if (!m_Devices.TryGetValue(pd, out device))
                {
                    device = new Device(pd, site);
                    m_Devices[pd] = device;
                }
                return device;
            }
        }

        /// <summary>The supervised site of a model site, or null.</summary>
        Site Supervised(PbxSite ps)
        {
            if (!m_Connected || ps == null)
            {
                return null;
            }
            lock (m_Sync)
            {
                Site site;
                return m_Sites.TryGetValue(ps, out site) && site.Supervised && m_PbxList.GetSiteFromGuid(site.GUID) == site ? site : null;
            }
        }

        Device Existing(PbxDevice pd)
        {
            lock (m_Sync)
            {
                Device device;
                return m_Devices.TryGetValue(pd, out device) ? device : null;
            }
        }

        void Model_DeviceChanged(PbxDevice pd)
        {
            Device device = Supervised(pd.Site) != null ? Existing(pd) : null;
            if (device != null)
            {
                device.RaiseChange();
            }
        }

        void Model_DeviceAdded(PbxDevice pd)
        {
            Site site = Supervised(pd.Site);
            if (site != null && Existing(pd) == null)
            {
                Device device = DeviceOf(pd, site);
                site.Devices.Add(device);
                site.Devices.RaiseAdded(device);
            }
        }

        void Model_DeviceRemoved(PbxDevice pd)
        {
            Site site = Supervised(pd.Site);
            Device device = Existing(pd);
            if (device != null)
            {
                device.Site.Devices.Remove(device);
                lock (m_Sync)
                {
                    m_Devices.Remove(pd);
                }
                if (site != null)
                {
                    site.Devices.RaiseDeleted(device);
                }
            }
        }

        void Model_DeviceRenamed(PbxDevice pd)
        {
            Site site = Supervised(pd.Site);
            Device device = Existing(pd);
            if (site != null && device != null)
            {
                site.Devices.RaiseModified(device);
            }
        }

        void Model_SiteAdded(PbxSite ps)
        {
            if (!m_Connected || (m_LocalOnly && !ps.Local) || m_PbxList.GetSiteFromGuid(ps.Guid) != null)
            {
                return;
            }
            Site site = Wrap(ps);
            lock (m_Sync)
            {
                site.Supervised = true;
                site.LastStatus = site.ConnectionStatus;
                m_PbxList.Add(site);
            }
            m_PbxList.RaiseAdded(site.GUID);
        }

        void Model_SiteRemoved(PbxSite ps)
        {
            Site site;
            lock (m_Sync)
            {
                if (!m_Sites.TryGetValue(ps, out site))
                {
                    return;
                }
            }
            bool listed = m_PbxList.GetSiteFromGuid(site.GUID) == site;
            // Raised while the site is still listed, so that handlers can find it by its GUID.
            if (m_Connected && listed)
            {
                m_PbxList.RaiseDeleted(site.GUID);
            }
            lock (m_Sync)
            {
                m_PbxList.Remove(site);
                m_Sites.Remove(ps);
                foreach (Device device in site.Devices.ToArray())
                {
                    m_Devices.Remove(device.Model);
                }
                site.Supervised = false;
            }
        }

        void Model_SiteChanged(PbxSite ps)
        {
            Site site = Supervised(ps);
            if (site != null)
            {
                site.RaiseStatusIfChanged();
                m_PbxList.RaiseModified(site.GUID);
            }
        }

        // ---- the data file ----

        void ReadBaseline()
        {
            if (string.IsNullOrEmpty(m_Model.Path))
            {
                return;
            }
            try
            {
                m_BaselineText = File.ReadAllText(m_Model.Path);
                m_Baseline = PbxModel.Parse(m_Model.Path);
            }
            catch (Exception)
            {
                m_Baseline = null;
                m_BaselineText = null;
            }
        }

        /// <summary>Reads the data file; when it changed, applies the changes to the model.</summary>
        void Poll()
        {
            if (string.IsNullOrEmpty(m_Model.Path) || Interlocked.Exchange(ref m_Polling, 1) == 1)
            {
                return;
            }
            try
            {
                string text = File.ReadAllText(m_Model.Path);
                if (text != m_BaselineText)
                {
                    // A file caught half written does not parse: it is read again next time.
                    PbxModel now = PbxModel.Parse(m_Model.Path);
                    PbxModel before = m_Baseline;
                    m_Baseline = now;
                    m_BaselineText = text;
                    if (before != null)
                    {
                        Apply(before, now);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Interlocked.Exchange(ref m_Polling, 0);
            }
        }

        /// <summary>Applies what changed in the file between two readings to the live model, then
        /// raises the model's events. Only what the file changed is touched, so the changes made
        /// meanwhile by calls or central services stay.</summary>
        void Apply(PbxModel before, PbxModel now)
        {
            List<Action> events = new List<Action>();
            PbxModel model = m_Model;
            lock (model.Lock)
            {
                foreach (PbxSite ns in now.Sites)
                {
                    PbxSite os = before.FindSite(ns.Guid);
                    PbxSite live = model.FindSite(ns.Guid);
                    if (os == null)
                    {
                        if (live == null)
                        {
                            PbxSite added = CopySite(ns);
                            model.Sites.Add(added);
                            events.Add(() => model.OnSiteAdded(added));
                        }
                        continue;
                    }
                    if (live == null)
                    {
                        continue;
                    }
                    bool changed = false;
                    if (Takes(os.Status, ns.Status, live.Status)) { live.Status = ns.Status; changed = true; }
                    if (Takes(os.Name, ns.Name, live.Name)) { live.Name = ns.Name; changed = true; }
                    if (Takes(os.IPAddress, ns.IPAddress, live.IPAddress)) { live.IPAddress = ns.IPAddress; changed = true; }
                    if (Takes(os.Location, ns.Location, live.Location)) { live.Location = ns.Location; live.Local = ns.Local; changed = true; }
                    if (os.Reference != ns.Reference && live.Reference != ns.Reference) { live.Reference = ns.Reference; changed = true; }
                    if (Takes(string.Join(",", os.Languages), string.Join(",", ns.Languages), string.Join(",", live.Languages))) { live.Languages = ns.Languages; changed = true; }
                    CopyChanged(os.Node, ns.Node, live.Node);
                    if (changed)
                    {
                        events.Add(() => model.OnSiteChanged(live));
                    }

                    foreach (PbxDevice nd in ns.Devices)
                    {
                        PbxDevice od = os.FindDevice(nd.Number);
                        PbxDevice ld = live.FindDevice(nd.Number);
                        if (od == null)
                        {
                            if (ld == null)
                            {
                                PbxDevice added = CopyDevice(nd, live);
                                live.Devices.Add(added);
                                events.Add(() => model.OnDeviceAdded(added));
                            }
                            continue;
                        }
                        if (ld == null)
                        {
                            continue;
                        }
                        if (Takes(od.Firstname, nd.Firstname, ld.Firstname) | Takes(od.Name, nd.Name, ld.Name))
                        {
                            ld.Firstname = nd.Firstname;
                            ld.Name = nd.Name;
                            events.Add(() => model.OnDeviceRenamed(ld));
                        }
                        bool stateChanged = Takes(od.State, nd.State, ld.State);
                        bool deviceChanged = stateChanged;
                        if (stateChanged) { ld.State = nd.State; }
                        if (Takes(od.Forward, nd.Forward, ld.Forward)) { ld.Forward = nd.Forward; deviceChanged = true; }
                        if (Takes(od.Destination, nd.Destination, ld.Destination)) { ld.Destination = nd.Destination; deviceChanged = true; }
                        if (Takes(od.NomadDestination, nd.NomadDestination, ld.NomadDestination)) { ld.NomadDestination = nd.NomadDestination; deviceChanged = true; }
                        if (od.Email != nd.Email) ld.Email = nd.Email;
                        if (od.Office2 != nd.Office2) ld.Office2 = nd.Office2;
                        if (od.Home != nd.Home) ld.Home = nd.Home;
                        if (od.Mobile != nd.Mobile) ld.Mobile = nd.Mobile;
                        if (od.Other != nd.Other) ld.Other = nd.Other;
                        CopyChanged(od.Profile, nd.Profile, ld.Profile);
                        CopyChanged(od.UserState, nd.UserState, ld.UserState);
                        if (deviceChanged)
                        {
                            events.Add(() => model.OnDeviceChanged(ld));
                        }
                        if (stateChanged && StateSetFromFile != null)
                        {
                            Action<PbxDevice> hook = StateSetFromFile;
                            events.Add(() => hook(ld));
                        }
                    }
                    foreach (PbxDevice od in os.Devices)
                    {
                        PbxDevice ld = ns.FindDevice(od.Number) == null ? live.FindDevice(od.Number) : null;
                        if (ld != null)
                        {
                            live.Devices.Remove(ld);
                            events.Add(() => model.OnDeviceRemoved(ld));
                        }
                    }
                }
                foreach (PbxSite os in before.Sites)
                {
                    PbxSite live = now.FindSite(os.Guid) == null ? model.FindSite(os.Guid) : null;
                    if (live != null)
                    {
                        model.Sites.Remove(live);
                        events.Add(() => model.OnSiteRemoved(live));
                    }
                }
                if (now.OwnExtension != before.OwnExtension) model.OwnExtension = now.OwnExtension;
                if (now.OperatorPassword != before.OperatorPassword) model.OperatorPassword = now.OperatorPassword;
                if (now.Clock != before.Clock) model.Clock = now.Clock;
                if (string.Join("\n", now.Servers) != string.Join("\n", before.Servers)) model.Servers = new List<string>(now.Servers);
                if (PhoneBookText(now) != PhoneBookText(before)) model.PhoneBook = now.PhoneBook;
            }
            foreach (Action raise in events)
            {
                Safe(raise);
            }
        }

        /// <summary>The file changed this value, and the live model does not have the new one yet
        /// (another session watching the same model may have applied it).</summary>
        static bool Takes(string before, string now, string live)
        {
            return before != now && live != now;
        }

        /// <summary>Runs a handler; what it throws is logged, so the other events still go out.</summary>
        internal static void Safe(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                new AocCommon.Log().Add(AocCommon.Assembly.VELLATRA, AocCommon.Severity.ERROR, AocCommon.Category.SUPERVISION,
                    "Supervision event handler failed: " + e);
            }
        }

        static string PhoneBookText(PbxModel m)
        {
            List<string> lines = m.PhoneBook.ConvertAll(e => e.Name + "\t" + e.Firstname + "\t" + e.Number + "\t" + e.Type);
            return string.Join("\n", lines);
        }

        static void CopyChanged(Dictionary<string, string> before, Dictionary<string, string> now, Dictionary<string, string> live)
        {
            foreach (KeyValuePair<string, string> kv in now)
            {
                string old;
                if (!before.TryGetValue(kv.Key, out old) || old != kv.Value)
                {
                    live[kv.Key] = kv.Value;
                }
            }
        }

        static PbxSite CopySite(PbxSite s)
        {
            PbxSite copy = new PbxSite();
            copy.Guid = s.Guid;
            copy.Name = s.Name;
            copy.IPAddress = s.IPAddress;
            copy.Location = s.Location;
            copy.Local = s.Local;
            copy.Reference = s.Reference;
            copy.Status = s.Status;
            copy.Languages = (string[])s.Languages.Clone();
            copy.Node = new Dictionary<string, string>(s.Node);
            foreach (PbxDevice d in s.Devices)
            {
                copy.Devices.Add(CopyDevice(d, copy));
            }
            return copy;
        }

        static PbxDevice CopyDevice(PbxDevice d, PbxSite site)
        {
            PbxDevice copy = new PbxDevice();
            copy.Number = d.Number;
            copy.Firstname = d.Firstname;
            copy.Name = d.Name;
            copy.State = d.State;
            copy.Forward = d.Forward;
            copy.Destination = d.Destination;
            copy.NomadDestination = d.NomadDestination;
            copy.Email = d.Email;
            copy.Office2 = d.Office2;
            copy.Home = d.Home;
            copy.Mobile = d.Mobile;
            copy.Other = d.Other;
            copy.Profile = new Dictionary<string, string>(d.Profile);
            copy.UserState = new Dictionary<string, string>(d.UserState);
            copy.Site = site;
            return copy;
        }
    }
}
