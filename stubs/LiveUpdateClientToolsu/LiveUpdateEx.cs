// Stand-in for the maker's LiveUpdate client (LiveUpdateClientToolsu.dll), which is not available:
// it keeps App's calls and window-message numbers working and never finds an update.
using System;

namespace Avanquest.Tools
{
    public class LiveUpdateEx
    {
        // Private window messages (WM_USER is 0x0400); App's message hook compares against them.
        public static readonly int wm_LiveUpdateInstall = 0x0400 + 0x101;
        public static readonly int wm_LUFullSilentFinish = 0x0400 + 0x102;

        public LiveUpdateEx(string registryKey, IntPtr windowHandle)
        {
        }

        /// <summary>The automatic check at start: there is no update service, so nothing is found.</summary>
        public bool OnLiveUpdateAuto()
        {
            return false;
        }

        /// <summary>Asked to install a found update: none was found, so nothing is installed.</summary>
        public bool OnLiveUpdateInstall()
        {
            return false;
        }

        /// <summary>The end of a silent update: there is none to finish.</summary>
        public void OnLUFullSilentFinish(IntPtr wParam, IntPtr lParam)
        {
        }
    }
}
