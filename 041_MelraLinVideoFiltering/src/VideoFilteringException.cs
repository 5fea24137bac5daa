/*
 * Error raised for video filtering failures, with a message and optionally the exception that
 * caused it.
 */
namespace MelraLin.Video.Filtering;

public sealed class VideoFilteringException : Exception
{
    public VideoFilteringException(string message) : base(message) { }
    public VideoFilteringException(string message, Exception inner) : base(message, inner) { }
}
