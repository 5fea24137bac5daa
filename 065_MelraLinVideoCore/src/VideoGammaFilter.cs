namespace MelraLin.Video.Core;

/// <summary>
/// Change gamma luminosity continuously right in Video frame by video decoding pipeline.
/// </summary>
public sealed record VideoGammaFilter(GammaTransferMode TransferMode = GammaTransferMode.Srgb, double Gamma = 2.2);
