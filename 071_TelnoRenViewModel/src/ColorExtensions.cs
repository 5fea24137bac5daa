/*
 * Converts colours between the settings Color type and WPF's Color by copying the alpha, red,
 * green and blue channels.
 */
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel {
    public static class ColorExtensions {
        public static Color FromWindowsColor(this System.Windows.Media.Color arg) => Color.FromArgb(arg.A, arg.R, arg.G, arg.B);
        public static System.Windows.Media.Color ToWindowsColor(this Color arg) => System.Windows.Media.Color.FromArgb(arg.A, arg.R, arg.G, arg.B);
        /// <summary>
        /// The float alpha is truncated to a byte, so it is on the 0–255 scale; 127.9 becomes 127.
        /// </summary>
        public static System.Windows.Media.Color ToWindowsColorWithAlpha(this Color arg, float alpha) => System.Windows.Media.Color.FromArgb((byte)alpha, arg.R, arg.G, arg.B);
    }
}
