/*
 * Immutable gamma setting; 1.0, the default, is the parameterless value.
 */
namespace MelraLin.Collect.Core.Video;

public sealed record VideoGammaFilter(double Gamma = 1.0);
