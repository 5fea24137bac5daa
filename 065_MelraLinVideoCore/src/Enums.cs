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
}

public enum WhiteBalanceAutoSamplingMode
{
    Off,
    RunOnce,
    Continuous,
    Manual,
    FirstFrame,
    EveryNthFrames,
}

public enum WhiteBalanceAdaptivePreset
{
    Off,
    Conservative,
    Balanced,
    Aggressive,
    Ode,
}
