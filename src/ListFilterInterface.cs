/*
 * Declares two event-handler delegates for site info text and site property changes, and two
 * enums, all kept out of COM export.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace vellaTra
{
    [ComVisibleAttribute(false)]
    public delegate void SiteInfoTextEventHandler(object sender, SiteInfoTextEventArgs e);
    [ComVisibleAttribute(false)] 
    public delegate void SitePropertiesChangedEventHandler(object sender, SitePropertiesChangedEventArgs e);
    /// <summary>
    /// SortingMode uses 4 and 8 while TitleMode uses 1 and 2, so no value is shared.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum SortingMode { Ascending = 4, Descending = 8 };
    [ComVisibleAttribute(false)]
    public enum TitleMode { Name = 1, Phone = 2 };
}
