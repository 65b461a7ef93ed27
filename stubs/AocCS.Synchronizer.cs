// Stand-in for the central-services client library (namespace AocCS): the phone-book synchroniser
// with its events, and the PBX collective speed-dial list and global phone book it reads. Written
// from vellaTra's calls; it works on the shared PBX model (Stubs.PbxModel).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Stubs;

namespace AocCS
{
    public delegate void GlobalSynchroEventHandler(object sender, GlobalSynchroEventArgs e);

    public delegate void SiteStatusEventHandler(object sender, SiteStatusEventArgs e);

    /// <summary>One site as the synchroniser sees it.</summary>
    public class CSNodeWorker
    {
        public string Guid = "";
        public string Name = "";
        /// <summary>0 out of service, 1 synchronising, 2 synchronised, 3 not synchronised.</summary>
        public int Status;
        /// <summary>Date of the site's last synchronisation, "" if never.</summary>
        public string SyncInfo = "";
    }

    public class GlobalSynchroEventArgs : EventArgs
    {
        public enum SynchroStatus { SitesRetrieved, SynchroFinished, SynchroError }

        public GlobalSynchroEventArgs(SynchroStatus status, string info, CSNodeWorker refNodeWorker, CSNodeWorker[] nodeWorkers)
        {
            Status = status;
            Info = info ?? "";
            RefNodeWorker = refNodeWorker;
            NodeWorkers = nodeWorkers ?? new CSNodeWorker[0];
        }

        public SynchroStatus Status { get; private set; }
        public string Info { get; private set; }
        /// <summary>The reference site, null when the network has none.</summary>
        public CSNodeWorker RefNodeWorker { get; private set; }
        /// <summary>The other sites.</summary>
        public CSNodeWorker[] NodeWorkers { get; private set; }
    }

    public class SiteStatusEventArgs : EventArgs
    {
        public SiteStatusEventArgs(string guid, int status, string info)
        {
            Guid = guid;
            Status = status;
            Info = info ?? "";
        }

        public string Guid { get; private set; }
        public int Status { get; private set; }
        public string Info { get; private set; }
    }

    /// <summary>
    /// Synchronises the global phone book over the sites of the network. FullSynchronization and
    /// FakeFullSynchronization run on a worker thread, so their events come from that thread.
    /// </summary>
    public class CSPhoneBookSynchronizer
    {
        /// <summary>The SyncInfo text of a synchronised node, the text vellaTra's CSAdmin.GetPhonebookSyncState compares with.</summary>
        internal const string SyncedInfo = "PIMphony has updated";

        const int StatusKO = 0, StatusSynchronising = 1, StatusOK = 2, StatusUnsynchronised = 3;
        const int PhoneBookInternal = 1;
        const int StepDelayMs = 100;

        readonly CaocCentralServices m_Services;
        readonly PbxModel m_Model;

        public event GlobalSynchroEventHandler GlobalSynchroEvent;
        public event SiteStatusEventHandler SiteStatusEvent;

        internal CSPhoneBookSynchronizer(CaocCentralServices services)
        {
            m_Services = services;
            m_Model = services.Model;
        }

        /// <summary>Reports the sites and their synchronisation state.</summary>
        public int Initialize()
        {
            ReportSites();
            return CSReturnCode.Success;
        }

        public int FullSynchronization()
        {
            StartWorker(false);
            return CSReturnCode.Success;
        }

        /// <summary>A dry run: the same reports, nothing is stamped.</summary>
        public int FakeFullSynchronization()
        {
            StartWorker(true);
            return CSReturnCode.Success;
        }

        public int GetCollectiveSpeedDial(out CSExternalSubscriber[] subscribers)
        {
            lock (m_Model.Lock)
            {
                subscribers = new CSExternalSubscriber[m_Model.SpeedDial.Count];
                for (int i = 0; i < subscribers.Length; i++)
                {
                    PbxSpeedDial s = m_Model.SpeedDial[i];
                    CSExternalSubscriber e = new CSExternalSubscriber();
                    e.speedDialingNumber = s.SpeedDialingNumber;
                    e.name = s.Name;
                    e.firstName = s.Firstname;
                    e.externalCallNumber = s.ExternalNumber;
                    int.TryParse(s.ShortNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out e.shortNumber);
                    subscribers[i] = e;
                }
            }
            return CSReturnCode.Success;
        }

        /// <summary>The directory entries of the data file and the devices of every site (each name and number once).</summary>
        public int GetGlobalPhoneBook(out CSPhoneBookEntry[] entries)
        {
            List<CSPhoneBookEntry> list = new List<CSPhoneBookEntry>();
            HashSet<string> seen = new HashSet<string>();
            lock (m_Model.Lock)
            {
                foreach (PbxPhoneBookEntry p in m_Model.PhoneBook)
                {
                    int type;
                    int.TryParse(p.Type, NumberStyles.Integer, CultureInfo.InvariantCulture, out type);
                    Add(list, seen, p.Name, p.Firstname, p.Number, type);
                }
                foreach (PbxSite site in m_Model.Sites)
                {
                    foreach (PbxDevice d in site.Devices)
                    {
                        Add(list, seen, d.Name, d.Firstname, d.Number, PhoneBookInternal);
                    }
                }
            }
            entries = list.ToArray();
            return CSReturnCode.Success;
        }

        static void Add(List<CSPhoneBookEntry> list, HashSet<string> seen, string name, string firstName, string number, int type)
        {
            if (seen.Add(name + "\n" + firstName + "\n" + number))
            {
                CSPhoneBookEntry e = new CSPhoneBookEntry();
                e.annuName = name;
                e.annuFirstName = firstName;
                e.directoryNumber = number;
                e.subscriberType = type;
                list.Add(e);
            }
        }

        // ---------------------------------------------------------------- sites and their state

        /// <summary>Workers of all sites, the reference site's first (null when none), from the model.</summary>
        CSNodeWorker[] Workers(out CSNodeWorker reference, out List<PbxSite> sites)
        {
            lock (m_Model.Lock)
            {
                sites = new List<PbxSite>(m_Model.Sites);
                // The last full synchronisation stamped every site it reached with one date.
                DateTime latest = new DateTime(0);
                foreach (PbxSite s in sites)
                {
                    DateTime d = SyncDate(s);
                    if (d > latest) latest = d;
                }
                reference = null;
                List<CSNodeWorker> others = new List<CSNodeWorker>();
                foreach (PbxSite s in sites)
                {
                    CSNodeWorker w = new CSNodeWorker();
                    w.Guid = s.Guid;
                    w.Name = s.Name != "" ? s.Name : s.IPAddress;
                    DateTime d = SyncDate(s);
                    w.SyncInfo = d.Ticks == 0 ? "" : d.ToString("g", CultureInfo.CurrentCulture);
                    if (!CaocCentralServices.InService(s))
                        w.Status = StatusKO;
                    else if (d.Ticks != 0 && d == latest && Info(s) == SyncedInfo)
                        w.Status = StatusOK;
                    else
                        w.Status = StatusUnsynchronised;
                    if (s.Reference && reference == null)
                        reference = w;
                    else
                        others.Add(w);
                }
                return others.ToArray();
            }
        }

        static DateTime SyncDate(PbxSite s)
        {
            string text;
            DateTime d;
            if (s.Node.TryGetValue(CSNode.LastSyncDate, out text)
                && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return d;
            }
            return new DateTime(0);
        }

        static string Info(PbxSite s)
        {
            string text;
            return s.Node.TryGetValue(CSNode.SyncInfo, out text) ? text : "";
        }

        static string Describe(CSNodeWorker w)
        {
            switch (w.Status)
            {
                case StatusKO: return "Site out of service";
                case StatusOK: return "Synchronized on " + w.SyncInfo;
                default: return w.SyncInfo == "" ? "Never synchronized" : "Not synchronized since " + w.SyncInfo;
            }
        }

        /// <summary>Raises SitesRetrieved, then one SiteStatusEvent per site; returns the sites, reference first.</summary>
        List<CSNodeWorker> ReportSites()
        {
            CSNodeWorker reference;
            List<PbxSite> sites;
            CSNodeWorker[] others = Workers(out reference, out sites);
            RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus.SitesRetrieved,
                sites.Count.ToString(CultureInfo.InvariantCulture) + " site(s) found", reference, others);
            List<CSNodeWorker> all = new List<CSNodeWorker>();
            if (reference != null)
            {
                all.Add(reference);
            }
            all.AddRange(others);
            foreach (CSNodeWorker w in all)
            {
                RaiseSite(w.Guid, w.Status, Describe(w));
            }
            return all;
        }

        void StartWorker(bool dryRun)
        {
            Thread t = new Thread(() => Synchronize(dryRun));
            t.IsBackground = true;
            t.Name = "CSPhoneBookSynchronizer";
            t.Start();
        }

        void Synchronize(bool dryRun)
        {
            try
            {
                List<CSNodeWorker> workers = ReportSites();
                bool hasReference;
                lock (m_Model.Lock)
                {
                    hasReference = m_Model.Sites.Exists(s => s.Reference);
                }
                if (!hasReference)
                {
                    RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus.SynchroError, "Synchronization failed: the network has no reference site", null, null);
                    return;
                }
                CSPhoneBookEntry[] book;
                GetGlobalPhoneBook(out book);
                DateTime stamp = m_Services.PbxNow();
                // One date for every node, to the second, so that all nodes compare equal.
                stamp = new DateTime(stamp.Ticks - stamp.Ticks % TimeSpan.TicksPerSecond);
                List<string> failed = new List<string>();
                int done = 0;
                foreach (CSNodeWorker w in workers)
                {
                    RaiseSite(w.Guid, StatusSynchronising, "Synchronizing " + book.Length.ToString(CultureInfo.InvariantCulture) + " phone book entries");
                    Thread.Sleep(StepDelayMs);
                    PbxSite site;
                    bool ok;
                    lock (m_Model.Lock)
                    {
                        site = m_Model.FindSite(w.Guid);
                        ok = CaocCentralServices.InService(site);
                        if (ok && !dryRun)
                        {
                            site.Node[CSNode.LastSyncDate] = CSPropertyBag.FormatDate(stamp);
                            site.Node[CSNode.SyncInfo] = SyncedInfo;
                        }
                    }
                    if (ok)
                    {
                        done++;
                        RaiseSite(w.Guid, StatusOK, dryRun ? "Dry run: nothing written" : "Synchronized on " + stamp.ToString("g", CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        failed.Add(w.Name);
                        RaiseSite(w.Guid, StatusKO, site == null ? "Site removed from the network" : "Site out of service");
                    }
                }
                string summary = done.ToString(CultureInfo.InvariantCulture) + " of " + workers.Count.ToString(CultureInfo.InvariantCulture)
                    + " site(s) synchronized, " + book.Length.ToString(CultureInfo.InvariantCulture) + " phone book entries"
                    + (dryRun ? " (dry run)" : "");
                if (failed.Count > 0)
                {
                    RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus.SynchroError,
                        "Synchronization failed: " + summary + "; not reached: " + string.Join(", ", failed.ToArray()), null, null);
                }
                else
                {
                    RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus.SynchroFinished, "Synchronization finished: " + summary, null, null);
                }
            }
            catch (Exception e)
            {
                RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus.SynchroError, "Synchronization failed: " + e.Message, null, null);
            }
        }

        void RaiseGlobal(GlobalSynchroEventArgs.SynchroStatus status, string info, CSNodeWorker reference, CSNodeWorker[] others)
        {
            GlobalSynchroEventHandler h = GlobalSynchroEvent;
            if (h != null)
            {
                h(this, new GlobalSynchroEventArgs(status, info, reference, others));
            }
        }

        void RaiseSite(string guid, int status, string info)
        {
            SiteStatusEventHandler h = SiteStatusEvent;
            if (h != null)
            {
                h(this, new SiteStatusEventArgs(guid, status, info));
            }
        }
    }
}
