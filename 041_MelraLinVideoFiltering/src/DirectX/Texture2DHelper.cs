/*
 * Compares two Direct3D 11 texture descriptions value by value, telling callers whether one
 * texture layout can stand in for another.
 */
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX;

public static class Texture2DHelper
{
    public static bool Texture2DDescriptionEquals(Texture2DDescription a, Texture2DDescription b)
    {
        // SampleDescription is compared by its Count and Quality; true needs all eleven compared
        // values to match, and any differing flag makes it false.
        return a.Width == b.Width
               && a.Height == b.Height
               && a.MipLevels == b.MipLevels
               && a.ArraySize == b.ArraySize
               && a.Format == b.Format
               && a.Usage == b.Usage
               && a.BindFlags == b.BindFlags
               && a.CpuAccessFlags == b.CpuAccessFlags
               && a.OptionFlags == b.OptionFlags
               && a.SampleDescription.Count == b.SampleDescription.Count
               && a.SampleDescription.Quality == b.SampleDescription.Quality;
    }
}
