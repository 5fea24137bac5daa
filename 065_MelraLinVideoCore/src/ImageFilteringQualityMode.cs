namespace MelraLin.Video.Core;

/// <summary>
/// Global quality setting for image filtering/scaling algorithms.
/// </summary>
public static class ImageFilteringQualityMode
{
    /// <summary>
    /// Gets or sets the global image filtering quality setting.
    /// </summary>
    public static ResizeAlgorithmEnum ImageFilteringQuality { get; set; }
}
