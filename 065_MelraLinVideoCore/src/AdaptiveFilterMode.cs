/*
 * Names three adaptive filter modes; ABF is the zero default.
 */
namespace MelraLin.Video.Core;

public enum AdaptiveFilterMode
{
    ABF,
    AGF,
    Gaussian,
}
