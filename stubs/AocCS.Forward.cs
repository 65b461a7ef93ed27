// Stand-in for the central-services client library (namespace AocCS): how a forward or nomadic
// order in a user state changes the device's forward in the shared PBX model. The forward is
// kept as '|'-joined AocDial.Supervision.DeviceForwardStates names (see AocDial.Supervision.cs).
using System;
using System.Collections.Generic;
using DFS = AocDial.Supervision.DeviceForwardStates;

namespace AocCS
{
    internal static class ForwardFlags
    {
        internal enum Target { VoiceMail, Number, Office2, Home, Mobile, Other }

        const DFS Kinds = DFS.BUSY | DFS.DEFLECT | DFS.NOANSWER | DFS.EXTERNAL | DFS.DFS_FORWARD_RETURN;
        const DFS Destinations = DFS.TDM_Office2 | DFS.Home | DFS.Mobile | DFS.Vmmodified | DFS.VoiceMail;

        /// <summary>The flags written, in this order, each under this name.</summary>
        static readonly KeyValuePair<DFS, string>[] Names =
        {
            Pair(DFS.BUSY, "BUSY"), Pair(DFS.DEFLECT, "DEFLECT"), Pair(DFS.NOANSWER, "NOANSWER"),
            Pair(DFS.DND, "DND"), Pair(DFS.EXTERNAL, "EXTERNAL"), Pair(DFS.POSTED, "POSTED"),
            Pair(DFS.DFS_FORWARD_RETURN, "DFS_FORWARD_RETURN"), Pair(DFS.TDM_Office2, "TDM_Office2"),
            Pair(DFS.Home, "Home"), Pair(DFS.Mobile, "Mobile"), Pair(DFS.Vmmodified, "Vmmodified"),
            Pair(DFS.VoiceMail, "VoiceMail"),
        };

        static KeyValuePair<DFS, string> Pair(DFS flag, string name)
        {
            return new KeyValuePair<DFS, string>(flag, name);
        }

        static DFS Parse(string text)
        {
            DFS value = DFS.None;
            foreach (string part in (text ?? "").Split(new char[] { '|', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    value |= (DFS)Enum.Parse(typeof(DFS), part, true);
                }
                catch (ArgumentException)
                {
                    // an unknown name adds nothing
                }
            }
            return value;
        }

        static string Format(DFS value)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<DFS, string> n in Names)
            {
                if ((value & n.Key) == n.Key)
                {
                    parts.Add(n.Value);
                    value &= ~n.Key;
                }
            }
            if (value != DFS.None)
            {
                parts.Add(((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return parts.Count == 0 ? "None" : string.Join("|", parts.ToArray());
        }

        /// <summary>Whether two texts give the same flags.</summary>
        internal static bool Same(string a, string b)
        {
            return Parse(a) == Parse(b);
        }

        internal static bool IsNomadic(string forward)
        {
            return (Parse(forward) & DFS.POSTED) == DFS.POSTED;
        }

        /// <summary>No forward any more (do not disturb and nomadic stay as they are).</summary>
        internal static string Cancel(string forward)
        {
            return Format(Parse(forward) & ~(Kinds | Destinations));
        }

        /// <summary>Immediate forward, to the voice mail or a number (naming the user's number it is).</summary>
        internal static string Immediate(string forward, Target target)
        {
            DFS value = (Parse(forward) & ~(Kinds | Destinations)) | DFS.BUSY;
            switch (target)
            {
                case Target.VoiceMail: value |= DFS.VoiceMail; break;
                case Target.Office2: value |= DFS.TDM_Office2; break;
                case Target.Home: value |= DFS.Home; break;
                case Target.Mobile: value |= DFS.Mobile; break;
                case Target.Other: value |= DFS.Vmmodified; break;
            }
            return Format(value);
        }

        /// <summary>Text forward (the text is the destination).</summary>
        internal static string Text(string forward)
        {
            return Format((Parse(forward) & ~(Kinds | Destinations)) | DFS.EXTERNAL);
        }

        internal static string DoNotDisturb(string forward, bool on)
        {
            DFS value = Parse(forward);
            return Format(on ? value | DFS.DND : value & ~DFS.DND);
        }

        internal static string Nomadic(string forward, bool on)
        {
            DFS value = Parse(forward);
            return Format(on ? value | DFS.POSTED : value & ~DFS.POSTED);
        }
    }
}
