/*
 * Returns width divided by height as a double for three size types, for example 1920×1080 gives
 * about 1.778. A zero height gives infinity or NaN, not an exception.
 */
using System.Drawing;

namespace MelraLin.Video.ML.Extensions;
public static class SizeExtensions
{
    public static double AspectRatio(this Size size) => (double)size.Width / size.Height;
    public static double AspectRatio(this SizeF size) => (double)size.Width / size.Height;
    public static double AspectRatio(this MelraLin.Utils.Types.Size size) => (double)size.Width / size.Height;
}
