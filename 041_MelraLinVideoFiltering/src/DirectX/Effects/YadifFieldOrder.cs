namespace MelraLin.Video.Filtering.DirectX.Effects;

/// <summary>
/// Specifies field order for YADIF deinterlacing.
/// </summary>
public enum YadifFieldOrder
{
    /// <summary>Auto-detect field order from video metadata (defaults to TFF).</summary>
    Auto = 0,

    /// <summary>Top field first.</summary>
    TopFieldFirst = 1,

    /// <summary>Bottom field first.</summary>
    BottomFieldFirst = 2
}
