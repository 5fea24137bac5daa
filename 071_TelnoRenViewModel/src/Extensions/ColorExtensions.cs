/*
 * Converts colors between the motion-capture RgbColor, System.Drawing.Color and WPF's Media Color
 * by copying alpha, red, green and blue unchanged. No channel is scaled or reordered, and RgbColor
 * converts only into the WPF type.
 */
using System.Drawing;
using MC = MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Extensions;

public static class ColorExtensions
{
    public static System.Windows.Media.Color Adapt(this MC.RgbColor color)
    {
        return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
    public static System.Windows.Media.Color Adapt(this Color color)
    {
        return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
    public static Color Adapt(this System.Windows.Media.Color color)
    {
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
