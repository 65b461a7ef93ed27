/*
 * Contract for a filter list whose items are added or removed either as a UserControl or as a
 * string, with a selected item, a default item, a FilterChanged event, and title, sorting and
 * local-site settings.
 */
using System;
using System.Runtime.InteropServices;

namespace vellaTra
{
    /// <summary>
    /// Summary description for IBlfFilter.
    /// </summary>
    [ComVisible(false)]
    public interface IBlfFilter
    {
        void AddToList(UserControl User);
        void AddToList(string szNewTeam);
        void AddToList(string szNewTeam, bool bSelectRequest);
        void RemoveFromList(string szItem);
        void RemoveFromList(UserControl User);
        void ApplyFilter();
        void SelectDefaultItem();
        bool IsDefaultItem();
        bool IsSameFilterValue(UserControl user1, UserControl user2);
        string SelectedItem{get; set;}
        event EventHandler FilterChanged;
        string LocalSite { get; set; }
        TitleMode CurrentTitleMode { get; set; }
        SortingMode CurrentSortingMode { get; set; }
    }

}
