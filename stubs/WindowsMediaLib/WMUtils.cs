// Stand-in for WindowsMediaLib (COM interop for the Windows Media Format SDK): making a profile manager.
// The Windows Media Format runtime is not here, so no profile manager can be made.
using System.Runtime.InteropServices;

namespace WindowsMediaLib
{
    public static class WMUtils
    {
        /// <summary>REGDB_E_CLASSNOTREG: the class is not registered.</summary>
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        /// <summary>
        /// Makes a profile manager; throws the COMException the runtime gives when the Windows Media
        /// Format runtime is missing, as it is here.
        /// </summary>
        public static void WMCreateProfileManager(out IWMProfileManager ppProfileManager)
        {
            ppProfileManager = null;
            throw new COMException("The Windows Media Format runtime is not available.", ClassNotRegistered);
        }
    }
}
