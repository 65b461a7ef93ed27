// Stand-in for the LAN server-detection interop (namespace detecsrvlib: FindSrv and its coclass
// FindSrvClass): "detects" the servers that the PBX data file lists (Stubs.PbxModel.Current).
using System.Collections.Generic;
using Stubs;

namespace detecsrvlib
{
    public interface FindSrv
    {
        /// <summary>0 = OK.</summary>
        int Initialize();
        /// <summary>Looks for the servers; 0 = OK. The argument (vellaTra passes 2) is not used.</summary>
        int DiscoverSrvAddress(int arg);
        int Discover_Count { get; }
        /// <summary>The first address found; restarts the reading.</summary>
        string Discover_FirstSrvAddress { get; }
        /// <summary>The next address on each read, "" past the last.</summary>
        string Discover_NextSrvAddress { get; }
    }

    public class FindSrvClass : FindSrv
    {
        bool m_Initialized;
        List<string> m_Found = new List<string>();
        int m_Next;

        public FindSrvClass()
        {
        }

        public int Initialize()
        {
            m_Initialized = true;
            return 0;
        }

        public int DiscoverSrvAddress(int arg)
        {
            PbxModel model = PbxModel.Current;
            if (!m_Initialized || model == null)
            {
                return 1;
            }
            lock (model.Lock)
            {
                m_Found = new List<string>(model.Servers);
            }
            m_Next = 0;
            return 0;
        }

        public int Discover_Count { get { return m_Found.Count; } }

        public string Discover_FirstSrvAddress
        {
            get
            {
                m_Next = 0;
                return Discover_NextSrvAddress;
            }
        }

        public string Discover_NextSrvAddress
        {
            get
            {
                return m_Next < m_Found.Count ? m_Found[m_Next++] : "";
            }
        }
    }
}
