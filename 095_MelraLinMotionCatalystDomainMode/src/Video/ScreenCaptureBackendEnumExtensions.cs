/*
 * Converts the screen capture backend enum to and from lowercase wire strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Video;

public static class ScreenCaptureBackendEnumExtensions
{
    public static ScreenCaptureBackendEnum? TryParse(string? wireValue)
    {
        // Lowercasing makes matching case-insensitive: null, empty or "auto" give Auto, "WGC"
        // gives Wgc, and unknown text such as "dxgi" gives null.
        return wireValue?.ToLowerInvariant() switch
        {
            null or "" or "auto" => ScreenCaptureBackendEnum.Auto,
            "wgc" => ScreenCaptureBackendEnum.Wgc,
            "ddapi" => ScreenCaptureBackendEnum.Ddapi,
            _ => null
        };
    }

    public static string ToWireString(this ScreenCaptureBackendEnum value)
    {
        return value switch
        {
            ScreenCaptureBackendEnum.Auto => "auto",
            ScreenCaptureBackendEnum.Wgc => "wgc",
            ScreenCaptureBackendEnum.Ddapi => "ddapi",
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
    }
}
