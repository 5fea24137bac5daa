/*
 * Converts window placement data both ways between Vanara's User32.WINDOWPLACEMENT and the
 * settings WINDOWPLACEMENT, so a placement read through Win32 can be stored in settings and
 * applied back. Each field is copied by name. Flags and showCmd pass between uint and Vanara's
 * enums by plain casts, which keep the numeric value without checking it.
 */
using MotionCatalyst.Settings.Program;
using Vanara.PInvoke;

namespace MotionCatalyst.Present
{
    public static class WindowPlacementExtensions
    {
        /// <summary>
        /// Unqualified WINDOWPLACEMENT here is the settings type, because Vanara's is nested inside
        /// the User32 class and must be named through it.
        /// </summary>
        public static WINDOWPLACEMENT ToWINDOWPLACEMENT(this Vanara.PInvoke.User32.WINDOWPLACEMENT o)
        {
            return new WINDOWPLACEMENT
            {
                length = o.length,
                flags = (uint)o.flags,
                showCmd = (uint)o.showCmd,
                minPosition = new WINDOWPLACEMENT.POINT
                {
                    X = o.ptMinPosition.X,
                    Y = o.ptMinPosition.Y
                },
                maxPosition = new WINDOWPLACEMENT.POINT
                {
                    X = o.ptMaxPosition.X,
                    Y = o.ptMaxPosition.Y
                },
                normalPosition = new WINDOWPLACEMENT.RECT
                {
                    left = o.rcNormalPosition.left,
                    bottom = o.rcNormalPosition.bottom,
                    right = o.rcNormalPosition.right,
                    top = o.rcNormalPosition.top
                },
            };
        }

        public static Vanara.PInvoke.User32.WINDOWPLACEMENT ToWINDOWPLACEMENT(this WINDOWPLACEMENT o)
        {
            // length is copied, not recomputed, so the Win32 struct carries whatever value the
            // settings held.
            return new Vanara.PInvoke.User32.WINDOWPLACEMENT
            {
                length = o.length,
                flags = (Vanara.PInvoke.User32.WindowPlacementFlags)o.flags,
                showCmd = (Vanara.PInvoke.ShowWindowCommand)o.showCmd,
                ptMinPosition = new POINT
                {
                    X = o.minPosition.X,
                    Y = o.minPosition.Y,
                },
                ptMaxPosition = new POINT
                {
                    X = o.maxPosition.X,
                    Y = o.maxPosition.Y,
                },
                rcNormalPosition = new RECT
                {
                    left = o.normalPosition.left,
                    bottom = o.normalPosition.bottom,
                    right = o.normalPosition.right,
                    top = o.normalPosition.top,
                },
            };
        }
    }
}
