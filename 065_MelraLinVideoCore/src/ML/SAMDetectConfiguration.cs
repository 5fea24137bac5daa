/*
 * Init-only settings record holding a single integer, MaxDiagonalFraction, which defaults to
 * three.
 */
using MelraLin.Utils.Types.Extensions;
using MelraLin.Utils;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MelraLin.Video.Core.ML;

public sealed record SAMDetectConfiguration
{
    public int MaxDiagonalFraction { get; init; } = 3;
}
