namespace MelraLin.Video.Core;

/// <summary>
/// Off is the first member, so a default-initialized value disables white balance.
/// </summary>
public enum WhiteBalanceMode
{
    Off,
    ManualGains,
    ManualKelvinTint,
    Auto_GrayWorld,
    Auto_ShadesOfGray,
    Auto_WhitePatchPercent,
    Auto,
    AutoRgb,
    AutoKelvin,
    WarmCool,
    MatrixBradford, // Bradford chromatic adaptation matrix (041 colour grade)
    AutoOnce,
    AutoContinuous,
    // Names the video filters (041) use for the automatic algorithms above.
    GrayWorld = Auto_GrayWorld,
    ShadesOfGray = Auto_ShadesOfGray,
    WhitePatchPercentile = Auto_WhitePatchPercent,
}

public enum WhiteBalanceAutoSamplingMode
{
    Off,
    RunOnce,
    Continuous,
    Manual,
    FirstFrame,
    EveryNthFrames,
    // Names the video filters' white balance analyzer (041) uses.
    Disabled = Off,
    Once = RunOnce,
}

public enum WhiteBalanceAdaptivePreset
{
    Off,
    Conservative,
    Balanced,
    Aggressive,
    Ode,
}
