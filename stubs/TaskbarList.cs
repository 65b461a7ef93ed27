// Stand-in for the Windows shell taskbar interop (namespace TaskbarList: ITaskbarList and its
// coclass): there is no Windows taskbar here, so every call does nothing and succeeds.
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
        public void HrInit()
        {
        }

        public void AddTab(int hwnd)
        {
        }

        public void DeleteTab(int hwnd)
        {
        }
    }
}
