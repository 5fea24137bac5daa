/*
 * Builds the Direct3D 11 texture description that the format converters create their textures
 * from.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Shared helpers of the format converters.
/// </summary>
public static class EffectConvert
{
    public static Texture2DDescription CreateDescription(Format format, int width, int height,
        BindFlags bindFlags = BindFlags.ShaderResource)
    {
        // A single mip level and array slice with no multisampling, default GPU usage and no CPU
        // access; only format, size and bind flags vary per call.
        return new Texture2DDescription
        {
            BindFlags = bindFlags,
            Format = format,
            Width = width,
            Height = height,
            MipLevels = 1,
            SampleDescription = new SampleDescription(1, 0),
            Usage = ResourceUsage.Default,
            OptionFlags = ResourceOptionFlags.None,
            CpuAccessFlags = CpuAccessFlags.None,
            ArraySize = 1
        };
    }
}
