// Stand-in data: the PBX network that the AocDial and AocCS stand-ins share, loaded from the
// PBX data file (XML, sample in example/pbx.xml). It is not part of any outside library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Stubs
{
    /// <summary>One device (extension) of a site, with its profile and state property bags.</summary>
    public class PbxDevice
    {
        public string Number = "";
        public string Firstname = "";
        public string Name = "";
        public string State = "IN_SERVICE";
        public string Forward = "None";
        public string Destination = "";
        public string NomadDestination = "";
        public string Email = "";
        public string Office2 = "";
        public string Home = "";
        public string Mobile = "";
        public string Other = "";
        public Dictionary<string, string> Profile = new Dictionary<string, string>();
        public Dictionary<string, string> UserState = new Dictionary<string, string>();
        public PbxSite Site;

        /// <summary>A copy of this device on another site.</summary>
        public PbxDevice CopyTo(PbxSite site)
        {
            PbxDevice copy = (PbxDevice)MemberwiseClone();
            copy.Profile = new Dictionary<string, string>(Profile);
            copy.UserState = new Dictionary<string, string>(UserState);
            copy.Site = site;
            return copy;
        }
    }

    /// <summary>One site (PBX, network node) of the network.</summary>
    public class PbxSite
    {
        public string Guid = "";
        public string Name = "";
        public string IPAddress = "";
        public bool Local;
        /// <summary>The location as the data file spells it (LOCAL, REMOTE, RemoteOffice...).</summary>
        public string Location = "";
        public bool Reference;
        public string Status = "CONNECTED_READY";
        public string[] Languages = new string[0];
        /// <summary>Node properties beside Guid, Name and IPaddress (ports, release, LastSyncDate, SyncInfo...).</summary>
        public Dictionary<string, string> Node = new Dictionary<string, string>();
        public List<PbxDevice> Devices = new List<PbxDevice>();

        public PbxDevice FindDevice(string number)
        {
            return Devices.Find(d => d.Number == number);
        }
    }

    public class PbxPhoneBookEntry
    {
        public string Name = "", Firstname = "", Number = "", Type = "0";
    }

    public class PbxSpeedDial
    {
        public string ShortNumber = "", SpeedDialingNumber = "", Name = "", Firstname = "", ExternalNumber = "";
    }

    /// <summary>The whole network, as the data file describes it.</summary>
    public class PbxModel
    {
        public string Path;
        public string OwnExtension = "";
        public string OperatorPassword = "";
        public DateTime Clock = DateTime.Now;
        public List<PbxSite> Sites = new List<PbxSite>();
        public List<PbxPhoneBookEntry> PhoneBook = new List<PbxPhoneBookEntry>();
        public List<PbxSpeedDial> SpeedDial = new List<PbxSpeedDial>();
        public List<string> Servers = new List<string>();
        /// <summary>The PBXs that detectable servers describe (a site element inside a server):
        /// not in the network until AddNode adds the one at that address.</summary>
        public List<PbxSite> ServerSites = new List<PbxSite>();
        /// <summary>Guards the model: the stand-ins' events and watcher may run on other threads.</summary>
        public readonly object Lock = new object();

        // Changes of the model, whoever makes them (the data file, a call, central services),
        // so that the AocDial stand-in raises its supervision events from one place.
        public event Action<PbxDevice> DeviceChanged;
        public event Action<PbxDevice> DeviceAdded;
        public event Action<PbxDevice> DeviceRemoved;
        public event Action<PbxDevice> DeviceRenamed;
        public event Action<PbxSite> SiteAdded;
        public event Action<PbxSite> SiteRemoved;
        public event Action<PbxSite> SiteChanged;

        public void OnDeviceChanged(PbxDevice d) { Raise(DeviceChanged, d); }
        public void OnDeviceAdded(PbxDevice d) { Raise(DeviceAdded, d); }
        public void OnDeviceRemoved(PbxDevice d) { Raise(DeviceRemoved, d); }
        public void OnDeviceRenamed(PbxDevice d) { Raise(DeviceRenamed, d); }
        public void OnSiteAdded(PbxSite s) { Raise(SiteAdded, s); }
        public void OnSiteRemoved(PbxSite s) { Raise(SiteRemoved, s); }
        /// <summary>A site's status or name changed.</summary>
        public void OnSiteChanged(PbxSite s) { Raise(SiteChanged, s); }

        static void Raise<T>(Action<T> handler, T arg)
        {
            if (handler != null)
            {
                handler(arg);
            }
        }

        /// <summary>The model last loaded (or handed to a session): the stand-ins built without
        /// one (detecsrvlib.FindSrvClass) use it.</summary>
        public static PbxModel Current;

        public static PbxModel Load(string path)
        {
            PbxModel model = Parse(path);
            model.Path = path;
            Current = model;
            return model;
        }

        public static PbxModel Parse(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            PbxModel model = new PbxModel();
            model.OwnExtension = Attr(root, "extension");
            model.OperatorPassword = Attr(root, "operatorPassword");
            if (Attr(root, "clock") != "")
            {
                model.Clock = DateTime.Parse(Attr(root, "clock"), CultureInfo.InvariantCulture);
            }
            foreach (XmlElement xs in root.SelectNodes("site | servers/server/site"))
            {
                PbxSite site = new PbxSite();
                site.Guid = Attr(xs, "guid");
                site.Name = Attr(xs, "name");
                site.IPAddress = Attr(xs, "ip");
                site.Location = Attr(xs, "location");
                site.Local = site.Location.ToUpperInvariant() == "LOCAL";
                site.Reference = Attr(xs, "reference") == "true";
                if (Attr(xs, "status") != "")
                {
                    site.Status = Attr(xs, "status");
                }
                site.Languages = Attr(xs, "languages").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                XmlElement node = (XmlElement)xs.SelectSingleNode("node");
                if (node != null)
                {
                    foreach (XmlAttribute a in node.Attributes)
                    {
                        site.Node[a.Name] = a.Value;
                    }
                }
                foreach (XmlElement xd in xs.SelectNodes("device"))
                {
                    PbxDevice dev = new PbxDevice();
                    dev.Site = site;
                    dev.Number = Attr(xd, "number");
                    dev.Firstname = Attr(xd, "firstname");
                    dev.Name = Attr(xd, "name");
                    if (Attr(xd, "state") != "")
                    {
                        dev.State = Attr(xd, "state");
                    }
                    if (Attr(xd, "forward") != "")
                    {
                        dev.Forward = Attr(xd, "forward");
                    }
                    dev.Destination = Attr(xd, "destination");
                    dev.NomadDestination = Attr(xd, "nomadic");
                    dev.Email = Attr(xd, "email");
                    dev.Office2 = Attr(xd, "office2");
                    dev.Home = Attr(xd, "home");
                    dev.Mobile = Attr(xd, "mobile");
                    dev.Other = Attr(xd, "other");
                    ReadBag(xd, "profile", dev.Profile);
                    ReadBag(xd, "state", dev.UserState);
                    site.Devices.Add(dev);
                }
                if (xs.ParentNode.Name == "server")
                {
                    site.IPAddress = ((XmlElement)xs.ParentNode).GetAttribute("address");
                    model.ServerSites.Add(site);
                }
                else
                {
                    model.Sites.Add(site);
                }
            }
            foreach (XmlElement xe in root.SelectNodes("phonebook/entry"))
            {
                PbxPhoneBookEntry e = new PbxPhoneBookEntry();
                e.Name = Attr(xe, "name");
                e.Firstname = Attr(xe, "firstname");
                e.Number = Attr(xe, "number");
                if (Attr(xe, "type") != "")
                {
                    e.Type = Attr(xe, "type");
                }
                model.PhoneBook.Add(e);
            }
            foreach (XmlElement xe in root.SelectNodes("speeddial/entry"))
            {
                PbxSpeedDial e = new PbxSpeedDial();
                e.ShortNumber = Attr(xe, "short");
                e.SpeedDialingNumber = Attr(xe, "speedDialingNumber");
                e.Name = Attr(xe, "name");
                e.Firstname = Attr(xe, "firstname");
                e.ExternalNumber = Attr(xe, "externalNumber");
                model.SpeedDial.Add(e);
            }
            foreach (XmlElement xe in root.SelectNodes("servers/server"))
            {
                model.Servers.Add(Attr(xe, "address"));
            }
            return model;
        }

        public PbxSite FindSite(string guid)
        {
            return Sites.Find(s => s.Guid == guid);
        }

        /// <summary>The device of that number on the site of that guid, or on any site when guid is null.</summary>
        public PbxDevice FindDevice(string number, string guid)
        {
            foreach (PbxSite site in Sites)
            {
                if (guid == null || site.Guid == guid)
                {
                    PbxDevice d = site.FindDevice(number);
                    if (d != null)
                    {
                        return d;
                    }
                }
            }
            return null;
        }

        /// <summary>The own extension: on the local site first.</summary>
        public PbxDevice OwnDevice
        {
            get
            {
                PbxSite local = Sites.Find(s => s.Local);
                PbxDevice d = local != null ? local.FindDevice(OwnExtension) : null;
                return d ?? FindDevice(OwnExtension, null);
            }
        }

        static void ReadBag(XmlElement parent, string name, Dictionary<string, string> bag)
        {
            XmlElement e = (XmlElement)parent.SelectSingleNode(name);
            if (e != null)
            {
                foreach (XmlAttribute a in e.Attributes)
                {
                    bag[a.Name] = a.Value;
                }
            }
        }

        static string Attr(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : "";
        }
    }
}
