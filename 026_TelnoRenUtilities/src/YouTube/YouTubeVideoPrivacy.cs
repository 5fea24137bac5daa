/*
 * Privacy setting chosen for an uploaded YouTube video.
 */
namespace TelnoRen.Utilities.YouTube
{
    public enum YouTubeVideoPrivacy
    {
        Private,
        Unlisted,
        Public
    }
}
