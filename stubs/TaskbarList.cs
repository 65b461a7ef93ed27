// Stand-in for the Windows shell taskbar interop (namespace TaskbarList: ITaskbarList and its
// coclass): there is no Windows taskbar here. It keeps which windows had their taskbar button
// deleted, as the shell does, so that HasTab tells whether a window shows one.
using System.Collections.Generic;

namespace TaskbarList
{
    public interface ITaskbarList
    {
        void HrInit();
        void AddTab(int hwnd);
        void DeleteTab(int hwnd);
    }

    public class TaskbarListClass : ITaskbarList
    {
        static readonly HashSet<int> s_deleted = new HashSet<int>();

        /// <summary>True unless the window's button was deleted and not added back.</summary>
        public static bool HasTab(int hwnd)
        {
            lock (s_deleted)
            {
                return !s_deleted.Contains(hwnd);
            }
        }

        public void HrInit()
        {
        }

        public void AddTab(int hwnd)
        {
            lock (s_deleted)
            {
                s_deleted.Remove(hwnd);
            }
        }

        public void DeleteTab(int hwnd)
        {
            lock (s_deleted)
            {
                s_deleted.Add(hwnd);
            }
        }
    }
}
