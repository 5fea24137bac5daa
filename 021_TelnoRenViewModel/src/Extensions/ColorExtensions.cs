/*
 * Converts colors between the System.Drawing and WPF media color types in both directions, copying
 * the alpha, red, green and blue channels unchanged.
 */
namespace TelnoRen.ViewModel.Extensions {
    public static class ColorExtensions {
        public static System.Windows.Media.Color Adapt(this System.Drawing.Color color) {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color Adapt(this System.Windows.Media.Color color) {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
