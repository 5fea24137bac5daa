/*
 * Exception that pairs a message with the exception that caused it.
 */
namespace MelraLin.Video.Halcon;

public sealed class HalconSetParamException : Exception
{
    public HalconSetParamException(string message, Exception exception) : base(message, exception) { }
}
