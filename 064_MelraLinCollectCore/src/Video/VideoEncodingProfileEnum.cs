/*
 * Encoding profiles ordered from Fast to HighQuality, implicitly numbered 0 to 3.
 */
namespace MelraLin.Collect.Core.Video;

public enum VideoEncodingProfileEnum
{
    Fast,
    Balanced,
    Good,
    HighQuality
}
