namespace MelraLin.Video.Core;

public enum ResizeAlgorithmEnum
{
    Linear,
    LinearCV2,
    Cubic,
    Area,
    Neighbor,
    Lanczos3,
    Lanczos4
}
