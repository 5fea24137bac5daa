using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Helper to determine field order from video metadata or configuration.
/// </summary>
public static class YadifFieldOrderHelper
{
    /// <summary>
    /// Determines whether to use top field first based on configuration and video frame metadata.
    /// </summary>
    /// <param name="configuredFieldOrder">The configured field order from VideoDeinterlaceSettings.</param>
    /// <param name="frameInterlaceOptions">The interlace options from the video frame.</param>
    /// <returns>True if top field first should be used.</returns>
    
    public static bool ResolveIsTopFieldFirst(
        YadifFieldOrder configuredFieldOrder, 
        InterlaceOptions frameInterlaceOptions)
    {
		// If explicitly configured, use that
		if (configuredFieldOrder == YadifFieldOrder.TopFieldFirst)
		{
			return true;
		}
		if (configuredFieldOrder == YadifFieldOrder.BottomFieldFirst)
		{
			return false;
		}

        // Auto-detect from frame metadata
        return ResolveFromFrameMetadata(frameInterlaceOptions);
    }

    /// <summary>
    /// Resolves field order from frame interlace options.
    /// </summary>
    public static bool ResolveFromFrameMetadata(InterlaceOptions frameInterlaceOptions)
    {
        // Any value other than the two explicit orders is treated as top field first.
        return frameInterlaceOptions.FieldOrder switch
        {
            VideoInterlacedMode.TopFieldFirst => true,
            VideoInterlacedMode.BottomFieldFirst => false,
            // Unknown order defaults to top field first (most common)
            _ => true
        };
    }

    /// <summary>
    /// Converts VideoDeinterlaceFieldOrderEnum to YadifFieldOrder.
    /// </summary>
    public static YadifFieldOrder FromVideoDeinterlaceFieldOrder(VideoDeinterlaceFieldOrderEnum fieldOrderEnum)
    {
        return fieldOrderEnum switch
        {
            VideoDeinterlaceFieldOrderEnum.TopFieldFirst => YadifFieldOrder.TopFieldFirst,
            VideoDeinterlaceFieldOrderEnum.BottomFieldFirst => YadifFieldOrder.BottomFieldFirst,
            VideoDeinterlaceFieldOrderEnum.Auto => YadifFieldOrder.Auto,
            _ => YadifFieldOrder.Auto
        };
    }

    /// <summary>
    /// The shader reads Tff as a uint: 1 means top field first, 0 means bottom field first.
    /// </summary>
    public static uint ToShaderTffValue(bool isTopFieldFirst)
    {
        return isTopFieldFirst ? 1u : 0u;
    }
}
