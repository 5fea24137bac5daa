/*
 * Converts between the settings library's Color and WPF's Color by copying the alpha, red, green
 * and blue channels unchanged.
 */
namespace TelnoRen.ViewModel;

public static class ColorExtensions
{
    public static MotionCatalyst.Settings.Color FromWindowsColor(this System.Windows.Media.Color  arg) =>
        MotionCatalyst.Settings.Color.FromArgb(arg.A, arg.R, arg.G, arg.B);

    public static System.Windows.Media.Color ToWindowsColor(this MotionCatalyst.Settings.Color arg) =>
        System.Windows.Media.Color.FromArgb(arg.A, arg.R, arg.G, arg.B);

    /// <summary>
    /// The alpha argument replaces the source alpha and is cast to byte, so it expects 0 to 255 and
    /// drops the fraction: 127.9 gives 127.
    /// </summary>
    public static System.Windows.Media.Color ToWindowsColorWithAlpha(this MotionCatalyst.Settings.Color arg, float alpha) =>
        System.Windows.Media.Color.FromArgb((byte) alpha, arg.R, arg.G, arg.B);
}
