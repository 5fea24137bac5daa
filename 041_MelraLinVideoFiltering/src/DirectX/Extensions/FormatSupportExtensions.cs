using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace MelraLin.Video.Filtering.DirectX.Extensions;

/// <summary>
/// Extension methods providing validation and assertion methods for SharpDX.Direct3D11.FormatSupport.
/// </summary>
public static class FormatSupportExtensions
{
    /// <summary>
    /// Checks if a format support contains all of the specified support flags.
    /// </summary>
    /// <param name="formatSupport">The format support capabilities to check</param>
    /// <param name="types">The format support flags to check for</param>
    /// <returns>True if all specified flags are present, false otherwise</returns>
    public static bool CheckSupportsFormat(
        this FormatSupport formatSupport,
        params FormatSupport[] types)
    {
        // All over an empty array is true, so passing no flags means supported; a combined flag
        // value must have every bit present to pass HasFlag.
        return types.All(support => formatSupport.HasFlag(support));
    }

    /// <summary>
    /// Asserts that a format support contains all required support flags.
    /// Throws an exception if any flags are missing.
    /// </summary>
    /// <param name="formatSupport">The format support capabilities to check</param>
    /// <param name="types">The format support flags to assert</param>
    /// <exception cref="System.NotSupportedException">Thrown when any of the required flags are missing</exception>
    public static void AssertSupportsFormat(
        this FormatSupport formatSupport,
        params FormatSupport[] types)
    {
        // Stops at the first missing flag, so later flags are not reported.
        ArgumentNullException.ThrowIfNull(types);
        
        foreach (var type in types)
        {
            formatSupport.AssertSupportsFormat(type);
        }
    }
    
    /// <summary>
    /// Asserts that a format support contains the specified support flag.
    /// Throws an exception if the flag is not present.
    /// </summary>
    /// <param name="formatSupport">The format support capabilities to check</param>
    /// <param name="type">The format support flag to assert</param>
    /// <exception cref="System.NotSupportedException">Thrown when the required flag is missing</exception>
    public static void AssertSupportsFormat(
        this FormatSupport formatSupport,
        FormatSupport type)
    {
        // HasFlag needs every bit of type, so a combined value fails if any one bit is absent.
        if (!formatSupport.HasFlag(type))
        {
            throw new NotSupportedException($"Device does not support format as {type}")
                .AddData(type);
        }
    }
}
