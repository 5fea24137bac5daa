using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using Matrix = SharpDX.Matrix;

namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Colour matrices between normalized YUV and RGB for the YUV colour spaces the converters support.
/// The matrices are used with row vectors: [Y U V 1] * M = [R G B 1] and [R G B 1] * M = [Y U V 1].
/// </summary>
public static class YuvColorMatrix
{
    /// <summary>
    /// The colour spaces a matrix can be built for.
    /// </summary>
    public static readonly ColorSpace[] SupportedColorSpaces =
    [
        ColorSpace.BT709, ColorSpace.BT470BG, ColorSpace.SMPTE170M, ColorSpace.SMPTE240M, ColorSpace.FCC, ColorSpace.BT2020_NCL
    ];

    /// <summary>
    /// Everything a YUV to RGB matrix depends on; equal inputs give equal matrices.
    /// </summary>
    public readonly record struct Input(
        ImagePixelFormatEnum PixelFormat,
        ColorSpace ColorSpace,
        ColorRange ColorRange,
        float Contrast,
        float Black);

    /// <summary>
    /// YUV to RGB; the result is contrast * rgb + black.
    /// </summary>
    public static Matrix CalculateYuvToRgbMatrix(Input input)
    {
        var (kr, kb) = GetCoefficients(input.ColorSpace);
        var kg = 1f - kr - kb;
        var (yScale, yOffset, cScale, cOffset) = GetRange(input.ColorRange);

        // Expanded YUV: y' = (Y - yOffset) / yScale, u' = (U - cOffset) / cScale, v' likewise.
        var ey = 1f / yScale;
        var ec = 1f / cScale;

        var rV = 2f * (1f - kr) * ec;
        var gU = -2f * kb * (1f - kb) / kg * ec;
        var gV = -2f * kr * (1f - kr) / kg * ec;
        var bU = 2f * (1f - kb) * ec;

        var c = input.Contrast;
        var m = new Matrix
        {
            M11 = ey * c, M12 = ey * c, M13 = ey * c,
            M21 = 0f, M22 = gU * c, M23 = bU * c,
            M31 = rV * c, M32 = gV * c, M33 = 0f,
            M44 = 1f,
        };
        m.M41 = -(yOffset * ey + cOffset * rV) * c + input.Black;
        m.M42 = -(yOffset * ey + cOffset * (gU + gV)) * c + input.Black;
        m.M43 = -(yOffset * ey + cOffset * bU) * c + input.Black;
        return m;
    }

    /// <summary>
    /// RGB to YUV of the pixel format's range; the RGB input is taken as scale * rgb + offset.
    /// </summary>
    public static Matrix CalculateRgbToYuvMatrix(ImagePixelFormatEnum pixelFormat, ColorSpace colorSpace,
        ColorRange colorRange, float scale = 1f, float offset = 0f)
    {
        var (kr, kb) = GetCoefficients(colorSpace);
        var kg = 1f - kr - kb;
        var (yScale, yOffset, cScale, cOffset) = GetRange(colorRange);

        float[] y = [kr * yScale, kg * yScale, kb * yScale];
        float[] u = [-kr / (2f * (1f - kb)) * cScale, -kg / (2f * (1f - kb)) * cScale, 0.5f * cScale];
        float[] v = [0.5f * cScale, -kg / (2f * (1f - kr)) * cScale, -kb / (2f * (1f - kr)) * cScale];

        return new Matrix
        {
            M11 = y[0] * scale, M12 = u[0] * scale, M13 = v[0] * scale,
            M21 = y[1] * scale, M22 = u[1] * scale, M23 = v[1] * scale,
            M31 = y[2] * scale, M32 = u[2] * scale, M33 = v[2] * scale,
            M41 = yOffset + offset * (y[0] + y[1] + y[2]),
            M42 = cOffset + offset * (u[0] + u[1] + u[2]),
            M43 = cOffset + offset * (v[0] + v[1] + v[2]),
            M44 = 1f,
        };
    }

    /// <summary>
    /// Luma weights of red and blue; green is what is left.
    /// </summary>
    private static (float Kr, float Kb) GetCoefficients(ColorSpace colorSpace) => colorSpace switch
    {
        ColorSpace.BT709 => (0.2126f, 0.0722f),
        ColorSpace.BT470BG or ColorSpace.SMPTE170M => (0.299f, 0.114f),
        ColorSpace.SMPTE240M => (0.212f, 0.087f),
        ColorSpace.FCC => (0.30f, 0.11f),
        ColorSpace.BT2020_NCL => (0.2627f, 0.0593f),
        _ => throw new ArgumentOutOfRangeException(nameof(colorSpace), colorSpace, "No YUV matrix for this colour space"),
    };

    /// <summary>
    /// Normalized code range: limited (MPEG) luma 16..235 and chroma 16..240 of 255, full (JPEG) 0..255;
    /// chroma is centred on 128 of 255.
    /// </summary>
    private static (float YScale, float YOffset, float CScale, float COffset) GetRange(ColorRange colorRange) => colorRange switch
    {
        ColorRange.Full => (1f, 0f, 1f, 128f / 255f),
        _ => (219f / 255f, 16f / 255f, 224f / 255f, 128f / 255f),
    };
}
