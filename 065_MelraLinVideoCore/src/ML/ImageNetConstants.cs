/*
 * Exposes one shared opaque gray color with equal red, green and blue channels.
 */
using System.Drawing;
namespace MelraLin.Video.Core.ML;
public static class ImageNetConstants
{
    public static Color GrayBackground = Color.FromArgb(255, 114, 114, 114);
}
