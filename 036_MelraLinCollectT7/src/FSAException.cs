using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.T7;

/// <summary>
/// Exception raised for errors reported by the native fsa.dll file
/// </summary>
internal sealed class FSAException : Exception
{
    /// <summary>
    /// The native error code is kept in the exception data so handlers can read it without parsing
    /// the message.
    /// </summary>
    public FSAException(string message, int errorCode) : base(message)
    {
        this.AddData(errorCode);
    }
}
