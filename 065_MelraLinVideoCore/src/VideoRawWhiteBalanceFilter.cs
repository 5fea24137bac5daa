/*
 * Immutable white-balance settings: a mode, red, green and blue gains that default to 1.0, and
 * further tuning values, all fixed once initialized.
 */
namespace MelraLin.Video.Core;

public sealed record VideoRawWhiteBalanceFilter
{
    public WhiteBalanceMode Mode { get; init; } = WhiteBalanceMode.Auto_ShadesOfGray;
    public float GainR { get; init; } = 1.0f;
    public float GainG { get; init; } = 1.0f;
    public float GainB { get; init; } = 1.0f;

    public float Shoulder { get; init; } = 0.8f;

    public float Strength { get; init; } = 1.0f;


    public int MinkowskiP { get; init; } = 6;
    public double WhitePatchPercent { get; init; } = 0.1;
}
