/*
 * Exception that wraps an underlying failure together with a message.
 */
namespace MelraLin.Video.Halcon;

public sealed class HalconGetParamException : Exception
{
    public HalconGetParamException(string message, Exception exception) : base(message, exception) { }
}
