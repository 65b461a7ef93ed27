// Stand-in for the central-services client library (namespace AocCS): CaocCentralServices, the
// network's directory and administration server (admin login, user profiles and states, network
// nodes, PBX clock, phone book, speed dial). Written from vellaTra's calls; it works on the shared
// PBX model (Stubs.PbxModel) that the AocDial stand-in supervises.
using System;
using System.Collections.Generic;
using System.Globalization;
using Stubs;

namespace AocCS
{
    public class CaocCentralServices
    {
        internal readonly PbxModel Model;

        const string AdminLogin = "operator";
        const int MaxFailures = 3;
        static readonly TimeSpan BlockTime = TimeSpan.FromMinutes(1);

        readonly object m_Lock = new object();
        bool m_Admin;
        int m_Failures;
        DateTime m_BlockedUntil = DateTime.MinValue;
        /// <summary>PBX clock minus this PC's clock.</summary>
        TimeSpan m_ClockOffset;
        readonly List<CSNode> m_Pending = new List<CSNode>();
        List<CSPhoneBook> m_Hits = new List<CSPhoneBook>();

        public CaocCentralServices(PbxModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            Model = model;
            lock (model.Lock)
            {
                m_ClockOffset = model.Clock - DateTime.Now;
            }
        }

        // ---------------------------------------------------------------- server and admin session

        /// <summary>The PBX that hosts central services: the local site, else the reference, else the first (call under the model's lock).</summary>
        PbxSite ServerSite()
        {
            return Model.Sites.Find(s => s.Local) ?? Model.Sites.Find(s => s.Reference)
                ?? (Model.Sites.Count > 0 ? Model.Sites[0] : null);
        }

        internal static bool InService(PbxSite site)
        {
            return site != null && site.Status == "CONNECTED_READY";
        }

        bool ServerConnected()
        {
            lock (Model.Lock)
            {
                return InService(ServerSite());
            }
        }

        bool IsAdmin
        {
            get { lock (m_Lock) { return m_Admin; } }
        }

        public int LoginAdmin(string login, string password)
        {
            if (!ServerConnected())
            {
                return CSReturnCode.ServerNotConnected;
            }
            string expected;
            lock (Model.Lock)
            {
                expected = Model.OperatorPassword ?? "";
            }
            lock (m_Lock)
            {
                DateTime now = DateTime.Now;
                if (now < m_BlockedUntil)
                {
                    return CSReturnCode.LoginIsBlocked;
                }
                if (string.Equals(login, AdminLogin, StringComparison.OrdinalIgnoreCase) && password == expected)
                {
                    m_Failures = 0;
                    m_Admin = true;
                    return CSReturnCode.Success;
                }
                m_Admin = false;
                // After MaxFailures bad passwords in a row, every login is refused for BlockTime.
                if (++m_Failures >= MaxFailures)
                {
                    m_Failures = 0;
                    m_BlockedUntil = now + BlockTime;
                }
                return CSReturnCode.BadPassword;
            }
        }

        public int LogoutAdmin()
        {
            lock (m_Lock)
            {
                m_Admin = false;
            }
            return CSReturnCode.Success;
        }

        public int GetConnectionParameters2(out string host, out int port, out bool https, out int status)
        {
            lock (Model.Lock)
            {
                PbxSite site = ServerSite();
                host = site != null ? site.IPAddress : "";
                int httpsPort = site != null ? NodeInt(site, CSNode.HttpsPort) : 0;
                https = httpsPort > 0;
                port = https ? httpsPort : (site != null ? NodeInt(site, CSNode.HttpPort) : 0);
                status = InService(site) ? 1 : 0;
            }
            return CSReturnCode.Success;
        }

        static int NodeInt(PbxSite site, string key)
        {
            string s;
            int v;
            return site.Node.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        // ---------------------------------------------------------------- PBX clock

        public void GetOXOTime(string localTime, out string oxoTime, out int ret)
        {
            if (!ServerConnected())
            {
                oxoTime = "";
                ret = CSReturnCode.ServerNotConnected;
                return;
            }
            oxoTime = PbxNow().ToString();
            ret = CSReturnCode.Success;
        }

        /// <summary>The PBX clock, which runs on from the data file's time or the last SetOXOTime.</summary>
        internal DateTime PbxNow()
        {
            lock (m_Lock)
            {
                return DateTime.Now + m_ClockOffset;
            }
        }

        public int SetOXOTime(DateTime time)
        {
            if (!ServerConnected())
            {
                return CSReturnCode.ServerNotConnected;
            }
            if (!IsAdmin)
            {
                return CSReturnCode.NotLoggedIn;
            }
            lock (m_Lock)
            {
                m_ClockOffset = time - DateTime.Now;
            }
            lock (Model.Lock)
            {
                Model.Clock = time;
            }
            return CSReturnCode.Success;
        }

        // ---------------------------------------------------------------- users

        PbxDevice FindDevice(string edn, string siteGuid)
        {
            return Model.FindDevice(edn ?? "", string.IsNullOrEmpty(siteGuid) ? null : siteGuid);
        }

        /// <summary>Refreshes the own user's data; 0 when the own extension is known.</summary>
        public int GetUserProperties()
        {
            lock (Model.Lock)
            {
                return Model.OwnDevice != null ? CSReturnCode.Success : CSReturnCode.UnknownUser;
            }
        }

        public int GetUserProfile(string edn, string pcxGuid, out CSUserProfile profile)
        {
            profile = null;
            lock (Model.Lock)
            {
                PbxDevice d = FindDevice(edn, pcxGuid);
                if (d == null)
                {
                    return CSReturnCode.UnknownUser;
                }
                Dictionary<string, string> v = new Dictionary<string, string>(d.Profile);
                v[CSUserData.USER_FIRST_NAME] = d.Firstname;
                v[CSUserData.USER_NAME] = d.Name;
                v[CSUserData.USER_EMAIL_ADDRESS] = d.Email;
                v[CSUserData.USER_TWIN_NUMBER] = d.Office2;
                v[CSUserData.USER_HOME_PHONE_NUMBER] = d.Home;
                v[CSUserData.USER_MOBILE_PHONE_NUMBER] = d.Mobile;
                v[CSUserData.USER_OTHER_PHONE_NUMBER] = d.Other;
                profile = new CSUserProfile(d.Number, d.Site.Guid, v);
            }
            return CSReturnCode.Success;
        }

        public int GetUserState(string edn, string pcxGuid, out CSUserState state)
        {
            state = null;
            lock (Model.Lock)
            {
                PbxDevice d = FindDevice(edn, pcxGuid);
                if (d == null)
                {
                    return CSReturnCode.UnknownUser;
                }
                Dictionary<string, string> v = new Dictionary<string, string>(d.UserState);
                v[CSUserData.USER_FIRST_NAME] = d.Firstname;
                v[CSUserData.USER_NAME] = d.Name;
                string pwd;
                if (d.Profile.TryGetValue(CSUserData.USER_PWD_STATUS, out pwd))
                {
                    v[CSUserData.USER_PWD_STATUS] = pwd;
                }
                v[CentralKeys.NomadicMode] = ForwardFlags.IsNomadic(d.Forward) ? "2" : "1";
                if (d.NomadDestination != "" || !v.ContainsKey(CentralKeys.NomadicHomeNumber))
                {
                    v[CentralKeys.NomadicHomeNumber] = d.NomadDestination;
                }
                state = new CSUserState(d.Number, d.Site.Guid, v);
            }
            return CSReturnCode.Success;
        }

        /// <summary>The administrator may change anyone; without the admin session a user changes only his own data.</summary>
        bool MayChange(PbxDevice d)
        {
            return IsAdmin || d == Model.OwnDevice;
        }

        public int SetUserProfile(CSUserProfile profile)
        {
            if (profile == null)
            {
                return CSReturnCode.InvalidParameter;
            }
            PbxDevice modified = null;
            lock (Model.Lock)
            {
                PbxDevice d = FindDevice(profile.Edn, profile.SiteGuid);
                if (d == null)
                {
                    return CSReturnCode.UnknownUser;
                }
                if (!MayChange(d))
                {
                    return CSReturnCode.NotLoggedIn;
                }
                foreach (KeyValuePair<string, string> kv in profile.Values)
                {
                    switch (kv.Key)
                    {
                        case CSUserData.USER_FIRST_NAME: d.Firstname = kv.Value; break;
                        case CSUserData.USER_NAME: d.Name = kv.Value; break;
                        case CSUserData.USER_EMAIL_ADDRESS: d.Email = kv.Value; break;
                        case CSUserData.USER_TWIN_NUMBER: d.Office2 = kv.Value; break;
                        case CSUserData.USER_HOME_PHONE_NUMBER: d.Home = kv.Value; break;
                        case CSUserData.USER_MOBILE_PHONE_NUMBER: d.Mobile = kv.Value; break;
                        case CSUserData.USER_OTHER_PHONE_NUMBER: d.Other = kv.Value; break;
                        default: d.Profile[kv.Key] = kv.Value; break;
                    }
                }
                // A changed name, e-mail or number is reported by the PBX as a modified device.
                if (profile.Written.Count > 0)
                {
                    modified = d;
                }
                profile.Written.Clear();
            }
            if (modified != null)
            {
                Model.OnDeviceRenamed(modified);
            }
            return CSReturnCode.Success;
        }

        public int SetUserState(CSUserState state)
        {
            if (state == null)
            {
                return CSReturnCode.InvalidParameter;
            }
            PbxDevice renamed = null, changed = null;
            lock (Model.Lock)
            {
                PbxDevice d = FindDevice(state.Edn, state.SiteGuid);
                if (d == null)
                {
                    return CSReturnCode.UnknownUser;
                }
                if (!MayChange(d))
                {
                    return CSReturnCode.NotLoggedIn;
                }
                string oldFirst = d.Firstname, oldName = d.Name;
                string oldForward = d.Forward, oldDest = d.Destination, oldNomad = d.NomadDestination;
                foreach (KeyValuePair<string, string> kv in state.Values)
                {
                    switch (kv.Key)
                    {
                        case CSUserData.USER_FIRST_NAME: d.Firstname = kv.Value; break;
                        case CSUserData.USER_NAME: d.Name = kv.Value; break;
                        case CSUserData.USER_PWD_STATUS: d.Profile[kv.Key] = kv.Value; break;
                        case CentralKeys.NomadicMode: break;
                        default: d.UserState[kv.Key] = kv.Value; break;
                    }
                }
                ApplyForward(d, state);
                ApplyNomadic(d, state);
                if (ForwardFlags.Same(oldForward, d.Forward))
                {
                    d.Forward = oldForward;
                }
                state.Written.Clear();
                if (d.Firstname != oldFirst || d.Name != oldName)
                {
                    renamed = d;
                }
                if (d.Forward != oldForward || d.Destination != oldDest || d.NomadDestination != oldNomad)
                {
                    changed = d;
                }
            }
            if (renamed != null)
            {
                Model.OnDeviceRenamed(renamed);
            }
            if (changed != null)
            {
                Model.OnDeviceChanged(changed);
            }
            return CSReturnCode.Success;
        }

        static int StateInt(CSUserState s, string key, int def)
        {
            int v, err;
            return s.ReadPropertyInt(key, out v, out err) == 0 && s.Get(key) != "" ? v : def;
        }

        /// <summary>A written forward order (forwardType 0 set, 1 cancel; forwardTargetType 3 voice mail, 1 number, 2 text) changes the device's forward.</summary>
        static void ApplyForward(PbxDevice d, CSUserState s)
        {
            bool forwardWritten = s.Written.Contains(CentralKeys.ForwardType) || s.Written.Contains(CentralKeys.ForwardTargetType)
                || s.Written.Contains(CentralKeys.ForwardTargetNumber);
            if (forwardWritten)
            {
                int type = StateInt(s, CentralKeys.ForwardType, 1);
                int target = StateInt(s, CentralKeys.ForwardTargetType, 0);
                string number = s.Get(CentralKeys.ForwardTargetNumber) ?? "";
                if (type == 1 || target == 0)
                {
                    d.Forward = ForwardFlags.Cancel(d.Forward);
                    d.Destination = "";
                }
                else if (target == 3)
                {
                    d.Forward = ForwardFlags.Immediate(d.Forward, ForwardFlags.Target.VoiceMail);
                    d.Destination = "";
                }
                else if (target == 1)
                {
                    ForwardFlags.Target kind = ForwardFlags.Target.Number;
                    if (number != "" && number == d.Office2) kind = ForwardFlags.Target.Office2;
                    else if (number != "" && number == d.Home) kind = ForwardFlags.Target.Home;
                    else if (number != "" && number == d.Mobile) kind = ForwardFlags.Target.Mobile;
                    else if (number != "" && number == d.Other) kind = ForwardFlags.Target.Other;
                    d.Forward = ForwardFlags.Immediate(d.Forward, kind);
                    d.Destination = number;
                }
                else if (target == 2)
                {
                    d.Forward = ForwardFlags.Text(d.Forward);
                    d.Destination = number;
                }
            }
            if (s.Written.Contains(CentralKeys.DoNotDisturb))
            {
                d.Forward = ForwardFlags.DoNotDisturb(d.Forward, StateInt(s, CentralKeys.DoNotDisturb, 0) != 0);
            }
        }

        /// <summary>NomadicMode 2 makes the device nomadic at NomadicHomeNumber; 1 ends it.</summary>
        static void ApplyNomadic(PbxDevice d, CSUserState s)
        {
            if (!s.Written.Contains(CentralKeys.NomadicMode) && !s.Written.Contains(CentralKeys.NomadicHomeNumber))
            {
                return;
            }
            int mode = StateInt(s, CentralKeys.NomadicMode, ForwardFlags.IsNomadic(d.Forward) ? 2 : 1);
            if (mode == 2)
            {
                d.Forward = ForwardFlags.Nomadic(d.Forward, true);
                d.NomadDestination = s.Get(CentralKeys.NomadicHomeNumber) ?? "";
            }
            else if (mode == 1)
            {
                d.Forward = ForwardFlags.Nomadic(d.Forward, false);
                d.NomadDestination = "";
            }
        }

        // ---------------------------------------------------------------- network

        public int GetNetworkGlobalProperties(out CSNetwork network)
        {
            return ReadNetwork(false, out network);
        }

        /// <summary>The same read for non-administrator profiles: the nodes are read-only.</summary>
        public int GetNetworkGlobalProperties(bool readOnly, out CSNetwork network)
        {
            return ReadNetwork(readOnly, out network);
        }

        int ReadNetwork(bool readOnly, out CSNetwork network)
        {
            network = null;
            lock (Model.Lock)
            {
                if (!InService(ServerSite()))
                {
                    return CSReturnCode.ServerNotConnected;
                }
                CSNode[] nodes = new CSNode[Model.Sites.Count];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = new CSNode(this, Model.Sites[i].Guid, readOnly);
                }
                network = new CSNetwork(nodes);
            }
            return CSReturnCode.Success;
        }

        internal void AddPending(CSNode node)
        {
            lock (m_Lock)
            {
                if (!m_Pending.Contains(node))
                {
                    m_Pending.Add(node);
                }
            }
        }

        /// <summary>Applies the pending node writes to the model (administrator session needed when there are any).</summary>
        public int CommitNetworkGlobalProperties()
        {
            List<CSNode> pending;
            lock (m_Lock)
            {
                if (m_Pending.Count == 0)
                {
                    return CSReturnCode.Success;
                }
                if (!m_Admin)
                {
                    return CSReturnCode.NotLoggedIn;
                }
                pending = new List<CSNode>(m_Pending);
                m_Pending.Clear();
            }
            int ret = CSReturnCode.Success;
            List<PbxSite> changed = new List<PbxSite>();
            lock (Model.Lock)
            {
                foreach (CSNode node in pending)
                {
                    PbxSite site = Model.FindSite(node.SiteGuid);
                    if (site == null)
                    {
                        node.Pending.Clear();
                        ret = CSReturnCode.UnknownNode;
                        continue;
                    }
                    foreach (KeyValuePair<string, string> kv in node.Pending)
                    {
                        switch (kv.Key)
                        {
                            case CSNode.Name:
                                if (site.Name != kv.Value) { site.Name = kv.Value; AddOnce(changed, site); }
                                break;
                            case CSNode.IPaddress:
                                if (site.IPAddress != kv.Value) { site.IPAddress = kv.Value; AddOnce(changed, site); }
                                break;
                            case CSNode.SiteType:
                                bool reference = (int.Parse(kv.Value, CultureInfo.InvariantCulture) & 2) == 2;
                                if (reference && !site.Reference)
                                {
                                    // One reference site in the network.
                                    foreach (PbxSite other in Model.Sites)
                                    {
                                        if (other.Reference) { other.Reference = false; AddOnce(changed, other); }
                                    }
                                }
                                if (site.Reference != reference) { site.Reference = reference; AddOnce(changed, site); }
                                break;
                            default:
                                site.Node[kv.Key] = kv.Value.Trim();
                                break;
                        }
                    }
                    node.Pending.Clear();
                }
            }
            foreach (PbxSite site in changed)
            {
                Model.OnSiteChanged(site);
            }
            return ret;
        }

        static void AddOnce(List<PbxSite> list, PbxSite site)
        {
            if (!list.Contains(site))
            {
                list.Add(site);
            }
        }

        /// <summary>The global (phone-book) properties: nothing of them is written by the client, so nothing is pending.</summary>
        public int CommitGlobalProperties()
        {
            return CSReturnCode.Success;
        }

        /// <summary>Adds the PBX at that address to the network as a remote site (administrator session needed);
        /// an address that is not one of the data file's servers is an unknown site.</summary>
        public int AddNode(string hostOrIp, int port, bool https)
        {
            if (!IsAdmin)
            {
                return CSReturnCode.NotLoggedIn;
            }
            string host = (hostOrIp ?? "").Trim();
            if (host == "" || port <= 0 || port > 65535)
            {
                return CSReturnCode.InvalidParameter;
            }
            PbxSite site;
            lock (Model.Lock)
            {
                if (Model.Sites.Exists(s => string.Equals(s.IPAddress, host, StringComparison.OrdinalIgnoreCase)))
                {
                    return CSReturnCode.NodeExists;
                }
                // No PBX answers at an address that no server of the data file has.
                if (!Model.Servers.Exists(s => string.Equals(s, host, StringComparison.OrdinalIgnoreCase)))
                {
                    return CSReturnCode.UnknownNode;
                }
                site = new PbxSite();
                site.Guid = Guid.NewGuid().ToString().ToUpperInvariant();
                site.IPAddress = host;
                site.Local = false;
                site.Reference = false;
                site.Status = "CONNECTED_READY";
                // The PBX found at that address, as the data file describes it: its name,
                // languages, node data and devices join the network with it.
                PbxSite described = Model.ServerSites.Find(s => string.Equals(s.IPAddress, host, StringComparison.OrdinalIgnoreCase));
                if (described != null)
                {
                    site.Name = described.Name;
                    site.Languages = (string[])described.Languages.Clone();
                    site.Node = new Dictionary<string, string>(described.Node);
                    foreach (PbxDevice d in described.Devices)
                    {
                        site.Devices.Add(d.CopyTo(site));
                    }
                }
                site.Node[CSNode.HttpsPort] = (https ? port : -1).ToString(CultureInfo.InvariantCulture);
                site.Node[CSNode.HttpPort] = (https ? 0 : port).ToString(CultureInfo.InvariantCulture);
                Model.Sites.Add(site);
            }
            Model.OnSiteAdded(site);
            return CSReturnCode.Success;
        }

        /// <summary>Removes a site from the network (administrator session needed).</summary>
        public int DeleteNode(string siteGuid)
        {
            if (!IsAdmin)
            {
                return CSReturnCode.NotLoggedIn;
            }
            PbxSite site;
            lock (Model.Lock)
            {
                site = Model.FindSite(siteGuid);
                if (site == null)
                {
                    return CSReturnCode.UnknownNode;
                }
                Model.Sites.Remove(site);
            }
            lock (m_Lock)
            {
                m_Pending.RemoveAll(n => n.SiteGuid == site.Guid);
            }
            Model.OnSiteRemoved(site);
            return CSReturnCode.Success;
        }

        // ---------------------------------------------------------------- phone book and speed dial

        /// <summary>Searches the phone book by last name (case and surrounding blanks ignored); ReadPhoneBookAt reads the hits.</summary>
        public int GetPhoneBookByName(string name, out int count)
        {
            string wanted = (name ?? "").Trim();
            List<CSPhoneBook> hits = new List<CSPhoneBook>();
            lock (Model.Lock)
            {
                foreach (PbxPhoneBookEntry e in Model.PhoneBook)
                {
                    if (wanted != "" && string.Equals(e.Name.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        CSPhoneBook hit = new CSPhoneBook();
                        hit.FirstName = e.Firstname;
                        hit.DirNumber = e.Number;
                        hits.Add(hit);
                    }
                }
            }
            lock (m_Lock)
            {
                m_Hits = hits;
            }
            count = hits.Count;
            return CSReturnCode.Success;
        }

        public int ReadPhoneBookAt(int index, out CSPhoneBook entry)
        {
            lock (m_Lock)
            {
                if (index < 0 || index >= m_Hits.Count)
                {
                    entry = null;
                    return CSReturnCode.IndexOutOfRange;
                }
                entry = m_Hits[index];
            }
            return CSReturnCode.Success;
        }

        /// <summary>A new synchroniser on each call.</summary>
        public int GetPhoneBookSynchronizer(out CSPhoneBookSynchronizer synchronizer)
        {
            synchronizer = new CSPhoneBookSynchronizer(this);
            return CSReturnCode.Success;
        }

        /// <summary>Replaces the PBX collective speed-dial list (used by the speed-dial import).</summary>
        public int SetCollectiveSpeedDial(CSExternalSubscriber[] entries)
        {
            if (entries == null)
            {
                return CSReturnCode.InvalidParameter;
            }
            List<PbxSpeedDial> list = new List<PbxSpeedDial>();
            foreach (CSExternalSubscriber e in entries)
            {
                if (e == null)
                {
                    return CSReturnCode.InvalidParameter;
                }
                PbxSpeedDial s = new PbxSpeedDial();
                s.ShortNumber = e.shortNumber.ToString(CultureInfo.InvariantCulture);
                s.SpeedDialingNumber = e.speedDialingNumber ?? "";
                s.Name = e.name ?? "";
                s.Firstname = e.firstName ?? "";
                s.ExternalNumber = e.externalCallNumber ?? "";
                list.Add(s);
            }
            lock (Model.Lock)
            {
                Model.SpeedDial.Clear();
                Model.SpeedDial.AddRange(list);
            }
            return CSReturnCode.Success;
        }
    }
}
