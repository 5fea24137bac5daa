/*
 * Immutable choice of Bayer demosaic algorithm, with one shared preset instance per algorithm;
 * both the property default and the Default preset select RCD.
 */
namespace MelraLin.Video.Core;

/// <summary>
/// Bayer mosaic reconstruction settings, selecting the demosaic algorithm.
/// </summary>
public sealed record VideoDemosaicFilter
{
    public DemosaicAlgorithmEnum Algorithm { get; init; } = DemosaicAlgorithmEnum.RCD;

    /// <summary>
    /// Default and RCD are separate instances but compare equal through record value equality,
    /// since both hold the same algorithm.
    /// </summary>
    public static VideoDemosaicFilter Default { get; } = new() { Algorithm = DemosaicAlgorithmEnum.RCD };
    public static VideoDemosaicFilter VNG { get; } = new() { Algorithm = DemosaicAlgorithmEnum.VNG };
    public static VideoDemosaicFilter AHD { get; } = new() { Algorithm = DemosaicAlgorithmEnum.AHD };
    public static VideoDemosaicFilter MHC { get; } = new() { Algorithm = DemosaicAlgorithmEnum.MHC };
    public static VideoDemosaicFilter RCD { get; } = new() { Algorithm = DemosaicAlgorithmEnum.RCD };
    public static VideoDemosaicFilter RCD_VNG { get; } = new() { Algorithm = DemosaicAlgorithmEnum.RCD_VNG };
}
