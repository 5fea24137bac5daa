/*
 * Pairs an upload failure with a YouTubeVideoUploadErrorType and turns that type into two
 * user-facing texts. The two extension methods switch over the same four error types and fall back
 * to generic wording for any other value, so they are meant to be shown together.
 */
using System;

namespace TelnoRen.Utilities.YouTube;

/// <summary>
/// Raised when a video upload is refused or fails; ErrorType tells why.
/// </summary>
public sealed class YouTubeVideoUploadException : Exception
{
	/// <summary>
	/// The inner exception is optional and goes to the base exception with the message.
	/// </summary>
	public YouTubeVideoUploadException(YouTubeVideoUploadErrorType errorType, string message, Exception innerException = null)
		: base(message, innerException)
	{
		ErrorType = errorType;
	}

	/// <summary>
	/// Set only by the constructor, so it cannot change after the exception is thrown.
	/// </summary>
	public YouTubeVideoUploadErrorType ErrorType { get; }
}

/// <summary>
/// User-facing texts for an upload error: a headline and a hint on what to do.
/// </summary>
public static class YouTubeVideoUploadErrorTypeExtensions
{
	/// <summary>
	/// For example, CouldNotConnect gives "Could not connect to YouTube."; any unlisted value gets
	/// the generic headline.
	/// </summary>
	public static string GetFriendlyExplanation(this YouTubeVideoUploadErrorType errorType) => errorType switch
	{
		YouTubeVideoUploadErrorType.InvalidCredentials => "Your YouTube login is no longer valid.",
		YouTubeVideoUploadErrorType.CouldNotConnect => "Could not connect to YouTube.",
		YouTubeVideoUploadErrorType.AlreadyUploading => "This video is already being uploaded.",
		YouTubeVideoUploadErrorType.NotAuthorizedOrYouTubeNotActivated => "Your account is not allowed to upload to YouTube.",
		_ => "The video could not be uploaded to YouTube.",
	};

	/// <summary>
	/// Its cases must stay in step with GetFriendlyExplanation so each headline gets its matching
	/// hint.
	/// </summary>
	public static string GetFriendlyExplanation2(this YouTubeVideoUploadErrorType errorType) => errorType switch
	{
		YouTubeVideoUploadErrorType.InvalidCredentials => "Log in to your Google account again in the settings, then retry.",
		YouTubeVideoUploadErrorType.CouldNotConnect => "Check your internet connection, then retry.",
		YouTubeVideoUploadErrorType.AlreadyUploading => "Wait for the current upload to finish.",
		YouTubeVideoUploadErrorType.NotAuthorizedOrYouTubeNotActivated => "Make sure a YouTube channel is created for your Google account, then retry.",
		_ => "Please try again later.",
	};
}
