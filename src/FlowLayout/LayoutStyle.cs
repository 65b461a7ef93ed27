/*
 * Two layout modes with fixed values: grid is 0 and flow is 1.
 */
using System.Runtime.InteropServices;

namespace FlowLayout
{
    [ComVisible(false)]
    public enum LayoutStyle
    {
        GridLayout = 0,
        FlowLayout = 1
    }
}
