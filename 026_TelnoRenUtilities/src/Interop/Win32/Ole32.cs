using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.Interop.Win32
{
    /// <summary>
    /// P/Invoke declarations of ole32.dll: COM apartment of the calling thread.
    /// </summary>
    public static class Ole32
    {
        /// <summary>
        /// The apartment kind CoGetApartmentType reports.
        /// </summary>
        public enum AptType
        {
            Current = -1,
            STA = 0,
            MTA = 1,
            NA = 2,
            MainSTA = 3
        }

        /// <summary>
        /// The qualifier CoGetApartmentType reports with the apartment kind.
        /// </summary>
        public enum AptTypeQualifier
        {
            None = 0,
            ImplicitMTA = 1,
            NA_OnMTA = 2,
            NA_OnSTA = 3,
            NA_OnImplicitMTA = 4,
            NA_OnMainSTA = 5,
            ApplicationSTA = 6
        }

        /// <summary>
        /// The concurrency model CoInitializeEx enters.
        /// </summary>
        [Flags]
        public enum CoInit : uint
        {
            Multithreaded = 0x0,
            ApartmentThreaded = 0x2,
            DisableOle1Dde = 0x4,
            SpeedOverMemory = 0x8
        }

        [DllImport("ole32.dll")]
        public static extern int CoGetApartmentType(ref AptType aptType, ref AptTypeQualifier aptQualifier);

        [DllImport("ole32.dll")]
        public static extern int CoInitializeEx(IntPtr reserved, CoInit coInit);
    }
}
