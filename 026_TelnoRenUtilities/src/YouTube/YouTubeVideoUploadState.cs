/*
 * Outcome of a YouTube upload: rejected, failed or succeeded.
 */
namespace TelnoRen.Utilities.YouTube
{
    public enum YouTubeVideoUploadState
    {
        Rejected,
        Failed,
        Success
    }
}
