namespace MelraLin.Video.Core;

public enum ResizeAlgorithmEnum
{
    Linear,
    LinearCV2,
    Cubic,
    Area,
    Neighbor,
    Lanczos3,
    Lanczos4,
    /// <summary>
    /// Spline interpolation; FFmpeg's scaler (054) runs it as Lanczos.
    /// </summary>
    Spline,
    // Names the FFmpeg filters (054) use.
    Bilinear = Linear,
    Bicubic = Cubic,
    Point = Neighbor,
    NearestNeighbor = Neighbor,
    AREA = Area,
    Lanczos = Lanczos3,
    LanczosHQ = Lanczos3,
    LanczosUHQ = Lanczos4,
    // Names the video filters (041) use: no resizing (new), and aliases.
    None = Spline + 1,
    LinearPS = Linear, // linear in the pixel shader
    InterArea = Area,
    // New (106 PlateMaskDetectorService): linear resize down to the model input and back up to the image.
    LinearDownAndUp = None + 1,
}
