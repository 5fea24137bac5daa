/*
 * Immutable settings records for temporal denoising and tone mapping, with init-only properties
 * and their defaults, plus nested enums for tone-map presets and curve modes. Being records, two
 * filters with equal settings compare equal. A `with` expression yields a changed copy and leaves
 * the original untouched.
 */
namespace MelraLin.Video.Core;

public sealed record VideoTemporalDenoiseFilter
{
    public VideoTemporalDenoiseProfileEnum Profile { get; init; } = VideoTemporalDenoiseProfileEnum.Balanced;
    public float Strength { get; init; } = 0.90f;
    public float SigmaMotion { get; init; } = 0.08f;
    /// <summary>
    /// The defaults keep MinBlend (0.04) below MaxBlend (0.80). No check here enforces that order
    /// for other values.
    /// </summary>
    public float MinBlend { get; init; } = 0.04f;
    public float MaxBlend { get; init; } = 0.80f;
    public float ClampK { get; init; } = 0.015f;
    public float EdgeStop { get; init; } = 0.24f;
    public bool UseFilteredHistory { get; init; } = true;
    public VideoTemporalDenoiseDebugModeEnum DebugMode { get; init; } = VideoTemporalDenoiseDebugModeEnum.Off;
}

public sealed record VideoToneMapFilter
{


    public ToneMapMode Mode { get; init; } = ToneMapMode.ACES;
    public float Exposure { get; init; } = 1.0f;
    public float WhitePoint { get; init; } = 4.0f;
    public float K { get; init; } = 1.0f;
    public bool LumaPreserve { get; init; } = true;
    public float HighlightDesatStart { get; init; } = 0.88f;
    public float HighlightDesatStrength { get; init; } = 0.35f;
    public float HighlightCompress { get; init; } = 0.12f;
    public float ShadowBoost { get; init; } = 0.35f;
    public float ShadowDesatStart { get; init; } = 0.12f;
    public float ShadowDesatStrength { get; init; } = 0.35f;
    public float GlobalContrast { get; init; } = 1.00f;
    public float GlobalPivot { get; init; } = 0.50f;
    /// <summary>
    /// These defaults are the Rec. 709 luma weights. 0.2126 + 0.7152 + 0.0722 sums to 1.0, so grey
    /// input keeps its luma.
    /// </summary>
    public System.Numerics.Vector3 LumaCoeffs { get; init; } = new(0.2126f, 0.7152f, 0.0722f);

    public enum ToneMapPreset
    {
        Custom,
        BalancedIndoor,
        PunchyHDR,
        VividPop,
        StudioGolf,
        GarageMixed,
        SoftDaylight,
        CinematicMatte,
        Preset60fps,
    }

    public enum ToneMapMode
    {
        Disabled,
        Reinhard,
        ReinhardWhitePoint,
        HableUncharted2,
        ACES,
        Exponential,
        Logarithmic,
        // Curves the video filters' colour grade (041) also offers, then its names for the ones above.
        NeutWallClip,
        BakingLab,
        /// <summary>
        /// The aliases share their targets' underlying values, so Off equals Disabled. Converting
        /// such a value to a string may give either name.
        /// </summary>
        Off = Disabled,
        AcesFitted = ACES,
        ReinhardLwhiteLuma = ReinhardWhitePoint,
    }
}
