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
    Auto_WhitePatchPercent
}

public enum WhiteBalanceAutoSamplingMode
{
    Off,
    RunOnce,
    Continuous
}

public enum WhiteBalanceAdaptivePreset
{
    Off,
    Conservative,
    Balanced,
    Aggressive
}
