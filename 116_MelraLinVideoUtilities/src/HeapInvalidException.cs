/*
 * A sealed exception type with only a parameterless constructor and no message.
 */
using Microsoft.Extensions.Logging;
using Vanara.PInvoke;

namespace MelraLin.Video.Utilities;

public sealed class HeapInvalidException : Exception
{
    public HeapInvalidException() { }
}
