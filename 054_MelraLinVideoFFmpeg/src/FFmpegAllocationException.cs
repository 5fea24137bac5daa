/*
 * Exception for a failed allocation that stores the failing function's name both as a property and
 * in the exception data.
 */
namespace MelraLin.Video.FFmpeg;

using MelraLin.Utils.Extensions;

public sealed class FFmpegAllocationException : Exception
{
    public FFmpegAllocationException(string function)
        : base("Failed to allocate")
    {
        Function = function;
        this.AddData(function, "function");
    }

    public string Function { get; }
}
