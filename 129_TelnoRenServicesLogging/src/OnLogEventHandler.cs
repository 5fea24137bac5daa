using System;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// Raised with the prefixed message; the exception is null when the message was logged
    /// without one.
    /// </summary>
    public delegate void OnLogEventHandler(string message, Exception e);
}
