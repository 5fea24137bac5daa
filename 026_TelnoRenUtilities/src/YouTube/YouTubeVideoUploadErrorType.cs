/*
 * Reasons a YouTube video upload can fail, with Unknown as the default value.
 */
namespace TelnoRen.Utilities.YouTube
{
    public enum YouTubeVideoUploadErrorType
    {
        Unknown,
        InvalidCredentials,
        CouldNotConnect,
        AlreadyUploading,
        NotAuthorizedOrYouTubeNotActivated,
    }
}
