/*
 * Maps the resize setting to an OpenCV interpolation flag: None becomes nearest-neighbour, Lanczos
 * becomes Lanczos4, and any other value throws ArgumentOutOfRangeException.
 */
using Emgu.CV.CvEnum;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.CV;

public static class ResizeAlgorithmEnumExtensions
{
    public static Inter GetOpenCVAlgorithm(this ResizeAlgorithmEnum resizeAlgorithm) =>
        resizeAlgorithm switch
        {
            ResizeAlgorithmEnum.None          => Inter.Nearest,
            ResizeAlgorithmEnum.Linear        => Inter.Linear,
            ResizeAlgorithmEnum.Cubic         => Inter.Cubic,
            ResizeAlgorithmEnum.Area          => Inter.Area,
            ResizeAlgorithmEnum.Lanczos       => Inter.Lanczos4,
            _                                 => throw new ArgumentOutOfRangeException(nameof(resizeAlgorithm), resizeAlgorithm, null)
        };
}
