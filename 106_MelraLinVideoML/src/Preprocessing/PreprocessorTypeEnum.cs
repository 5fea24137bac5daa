namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// All known implementations of IPreprocessor
/// </summary>
public enum PreprocessorTypeEnum
{
    /// <summary>
    /// Listed members are the known IPreprocessor implementations; a new one needs a value here.
    /// </summary>
    EffectChainGPU,
    /// <summary>
    /// Kept so existing values still resolve; the compiler warns wherever it is used.
    /// </summary>
    [Obsolete]
    VideoFilterChain,
    ZeroCopyGPU,
    ZeroCopyCUDA
}
