/*
 * Lists the two install modes, full and demo, with fixed values 0 and 1.
 */
using System.Windows;

namespace NGPR.Controls
{
    public enum InstallMode
    {
        Full = 0,
        Demo = 1
    }
}
