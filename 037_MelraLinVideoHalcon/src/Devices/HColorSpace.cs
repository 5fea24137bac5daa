/*
 * Color space names matching the color_space setting's allowed values, in another order.
 */
namespace MelraLin.Video.Halcon.Devices;

public enum HColorSpace
{
    raw,
    gray,
    rgb,
    yuv
}
