// Stand-in for the central-services client library (namespace AocCS): its return codes and error
// texts, the property bags (user profile, user state, network node), the network, and the
// phone-book and speed-dial records. Written from vellaTra's calls; the data is the shared PBX
// model (Stubs.PbxModel).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AocCS
{
    /// <summary>Return codes of the stand-in (0 = success). 2, 3 and 4 are the numbers of vellaTra's ReturnsCode.</summary>
    public static class CSReturnCode
    {
        public const int Success = 0;
        public const int BadPassword = 2;
        public const int LoginIsBlocked = 3;
        public const int ServerNotConnected = 4;
        public const int NotLoggedIn = 5;
        public const int UnknownUser = 6;
        public const int UnknownNode = 7;
        public const int UnknownProperty = 8;
        public const int ReadOnly = 9;
        public const int InvalidParameter = 10;
        public const int NodeExists = 11;
        public const int BadPropertyType = 12;
        public const int IndexOutOfRange = 13;
    }

    /// <summary>Error texts for the return codes.</summary>
    public static class AlcError
    {
        public static string GetMessageFromError(int code)
        {
            switch (code)
            {
                case CSReturnCode.Success: return "Success";
                case CSReturnCode.BadPassword: return "Bad password";
                case CSReturnCode.LoginIsBlocked: return "Login is blocked after repeated failures; try again later";
                case CSReturnCode.ServerNotConnected: return "Central services server not connected";
                case CSReturnCode.NotLoggedIn: return "An administrator session is needed";
                case CSReturnCode.UnknownUser: return "Unknown user";
                case CSReturnCode.UnknownNode: return "Unknown site";
                case CSReturnCode.UnknownProperty: return "Unknown property";
                case CSReturnCode.ReadOnly: return "Property is read-only";
                case CSReturnCode.InvalidParameter: return "Invalid parameter";
                case CSReturnCode.NodeExists: return "The site is already in the network";
                case CSReturnCode.BadPropertyType: return "Property value has the wrong type";
                case CSReturnCode.IndexOutOfRange: return "Index out of range";
                default: return "Central services error " + code.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>Property keys of the user profile and user state (also the attribute names of the data file).</summary>
    public static class CSUserData
    {
        public const string USER_NAME = "User_name";
        public const string USER_FIRST_NAME = "User_firstName";
        public const string USER_PWD_STATUS = "User_pwdStatus";
        public const string USER_EMAIL_ADDRESS = "User_email";
        public const string USER_TWIN_NUMBER = "User_office2";
        public const string USER_HOME_PHONE_NUMBER = "User_home";
        public const string USER_MOBILE_PHONE_NUMBER = "User_mobile";
        public const string USER_OTHER_PHONE_NUMBER = "User_other";
        public const string USER_NOMADIC_RIGHT = "User_nomadicRight";
        public const string USER_SET_TYPE = "User_setType";
        public const string PIMPHONY_PROFIL = "Client_profile";
        public const string PIMPHONY_TYPE = "Client_type";
        public const string ONLINE_UPDATE_TOBEUPDATED = "OnlineUpdate_toBeUpdated";

        /// <summary>Client profile: Basic, Pro, Team, Operator.</summary>
        public enum ePimphonyProfil { Ped = 0, Pro = 1, Tea = 2, Ope = 3 }
    }

    /// <summary>A bag of properties read and written by key; values are kept as text.</summary>
    public abstract class CSPropertyBag
    {
        internal CSPropertyBag()
        {
        }

        /// <summary>The value of a key, or null when the bag has no such key.</summary>
        internal abstract string Get(string key);

        /// <summary>Stores a value (already checked for its type); returns a code.</summary>
        internal abstract int Set(string key, string value);

        /// <summary>Whether a key holds an integer (writes of other text are refused).</summary>
        internal virtual bool IsIntKey(string key)
        {
            return false;
        }

        public int ReadPropertyString(string key, out string value, out int err)
        {
            string s = Get(key);
            value = s ?? "";
            err = s == null ? CSReturnCode.UnknownProperty : CSReturnCode.Success;
            return err;
        }

        public int ReadPropertyInt(string key, out int value, out int err)
        {
            string s = Get(key);
            value = 0;
            if (s == null)
            {
                err = CSReturnCode.UnknownProperty;
            }
            else if (s.Trim().Length == 0 || int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                err = CSReturnCode.Success;
            }
            else
            {
                err = CSReturnCode.BadPropertyType;
            }
            return err;
        }

        public int ReadPropertyDateTime(string key, out DateTime value, out int err)
        {
            string s = Get(key);
            value = new DateTime(0);
            if (s == null)
            {
                err = CSReturnCode.UnknownProperty;
            }
            else if (s.Trim().Length == 0 || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                err = CSReturnCode.Success;
            }
            else
            {
                err = CSReturnCode.BadPropertyType;
            }
            return err;
        }

        public int WritePropertyString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return CSReturnCode.InvalidParameter;
            }
            int dummy;
            value = value ?? "";
            if (IsIntKey(key) && !int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out dummy))
            {
                return CSReturnCode.BadPropertyType;
            }
            return Set(key, value);
        }

        public int WritePropertyInt(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return CSReturnCode.InvalidParameter;
            }
            return Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        internal static string FormatDate(DateTime d)
        {
            return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A user's property bag, a copy taken when read; SetUserProfile/SetUserState store it back.</summary>
    public abstract class CSUserBag : CSPropertyBag
    {
        internal readonly string Edn;
        internal readonly string SiteGuid;
        internal readonly Dictionary<string, string> Values;
        /// <summary>Keys written since the bag was read.</summary>
        internal readonly HashSet<string> Written = new HashSet<string>();

        internal CSUserBag(string edn, string siteGuid, Dictionary<string, string> values)
        {
            Edn = edn;
            SiteGuid = siteGuid;
            Values = values;
        }

        internal override string Get(string key)
        {
            string s;
            return key != null && Values.TryGetValue(key, out s) ? s : null;
        }

        internal override int Set(string key, string value)
        {
            Values[key] = value;
            Written.Add(key);
            return CSReturnCode.Success;
        }
    }

    /// <summary>A user's profile (names, e-mail, numbers, rights).</summary>
    public class CSUserProfile : CSUserBag
    {
        internal CSUserProfile(string edn, string siteGuid, Dictionary<string, string> values)
            : base(edn, siteGuid, values)
        {
        }

        internal override bool IsIntKey(string key)
        {
            return key == CSUserData.USER_PWD_STATUS || key == CSUserData.USER_NOMADIC_RIGHT
                || key == CSUserData.PIMPHONY_PROFIL || key == CSUserData.PIMPHONY_TYPE;
        }
    }

    /// <summary>A user's state (language, forward, nomadic mode, barring, client state).</summary>
    public class CSUserState : CSUserBag
    {
        internal CSUserState(string edn, string siteGuid, Dictionary<string, string> values)
            : base(edn, siteGuid, values)
        {
        }

        internal override bool IsIntKey(string key)
        {
            switch (key)
            {
                case CSUserData.USER_PWD_STATUS:
                case CSUserData.ONLINE_UPDATE_TOBEUPDATED:
                case CentralKeys.ForwardType:
                case CentralKeys.ForwardTargetType:
                case CentralKeys.DoNotDisturb:
                case CentralKeys.NomadicMode:
                case "Barring":
                case "PMIphony_state":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>State keys that change the device in the model.</summary>
    internal static class CentralKeys
    {
        public const string ForwardType = "forwardType";
        public const string ForwardTargetType = "forwardTargetType";
        public const string ForwardTargetNumber = "forwardTargetNumber";
        public const string DoNotDisturb = "doNotDisturbActivated";
        public const string NomadicMode = "NomadicMode";
        public const string NomadicHomeNumber = "NomadicHomeNumber";
    }

    /// <summary>One site of the network as a property bag. Reads are live; writes wait for CommitNetworkGlobalProperties.</summary>
    public class CSNode : CSPropertyBag
    {
        internal const string Guid = "Guid", Name = "Name", IPaddress = "IPaddress", SiteType = "SiteType",
            HttpsPort = "HttpsPort", HttpPort = "HttpPort", LastSyncDate = "LastSyncDate", SyncInfo = "SyncInfo",
            OXO_release = "OXO_release", API_version = "API_version";

        readonly CaocCentralServices m_Services;
        readonly bool m_ReadOnly;
        internal readonly string SiteGuid;
        /// <summary>Writes not committed yet.</summary>
        internal readonly Dictionary<string, string> Pending = new Dictionary<string, string>();

        internal CSNode(CaocCentralServices services, string siteGuid, bool readOnly)
        {
            m_Services = services;
            SiteGuid = siteGuid;
            m_ReadOnly = readOnly;
        }

        internal override bool IsIntKey(string key)
        {
            return key == SiteType || key == HttpsPort || key == HttpPort;
        }

        internal override string Get(string key)
        {
            lock (m_Services.Model.Lock)
            {
                string s;
                if (key != null && Pending.TryGetValue(key, out s))
                {
                    return s;
                }
                Stubs.PbxSite site = m_Services.Model.FindSite(SiteGuid);
                return site == null || key == null ? null : ReadSite(m_Services.Model, site, key);
            }
        }

        /// <summary>A node property of a site from the model (call under the model's lock).</summary>
        internal static string ReadSite(Stubs.PbxModel model, Stubs.PbxSite site, string key)
        {
            string s;
            switch (key)
            {
                case Guid: return site.Guid;
                case Name: return site.Name;
                case IPaddress: return site.IPAddress;
                case SiteType:
                    int type = 0;
                    if (model.Sites.Count == 1) type |= 1;
                    if (site.Reference) type |= 2;
                    if (model.Sites.Count > 1 && !site.Reference) type |= 4;
                    if (site.Local) type |= 8;
                    return type.ToString(CultureInfo.InvariantCulture);
                case HttpsPort:
                case HttpPort:
                case LastSyncDate:
                case SyncInfo:
                case OXO_release:
                case API_version:
                    // A property the data file leaves out reads as empty (0, never synchronised).
                    return site.Node.TryGetValue(key, out s) ? s : "";
                default:
                    return site.Node.TryGetValue(key, out s) ? s : null;
            }
        }

        internal override int Set(string key, string value)
        {
            if (m_ReadOnly)
            {
                return CSReturnCode.ReadOnly;
            }
            switch (key)
            {
                case Name:
                case IPaddress:
                case SiteType:
                case HttpsPort:
                case HttpPort:
                    break;
                case Guid:
                case LastSyncDate:
                case SyncInfo:
                case OXO_release:
                case API_version:
                    return CSReturnCode.ReadOnly;
                default:
                    return CSReturnCode.UnknownProperty;
            }
            lock (m_Services.Model.Lock)
            {
                if (m_Services.Model.FindSite(SiteGuid) == null)
                {
                    return CSReturnCode.UnknownNode;
                }
                Pending[key] = value;
            }
            m_Services.AddPending(this);
            return CSReturnCode.Success;
        }
    }

    /// <summary>The network: one node per site, as it was when read.</summary>
    public class CSNetwork
    {
        readonly CSNode[] m_Nodes;

        internal CSNetwork(CSNode[] nodes)
        {
            m_Nodes = nodes;
        }

        public int getNodes(out CSNode[] nodes)
        {
            nodes = (CSNode[])m_Nodes.Clone();
            return CSReturnCode.Success;
        }
    }

    /// <summary>One hit of a phone-book search.</summary>
    public class CSPhoneBook
    {
        public string FirstName = "";
        public string DirNumber = "";
    }

    /// <summary>One entry of the global phone book.</summary>
    public class CSPhoneBookEntry
    {
        public string annuName = "";
        public string annuFirstName = "";
        public string directoryNumber = "";
        /// <summary>Type from the data file for directory entries; devices are internal subscribers.</summary>
        public int subscriberType;
    }

    /// <summary>One entry of the collective speed-dial list.</summary>
    public class CSExternalSubscriber
    {
        public string speedDialingNumber = "";
        public string name = "";
        public string firstName = "";
        public string externalCallNumber = "";
        public int shortNumber;
    }
}
