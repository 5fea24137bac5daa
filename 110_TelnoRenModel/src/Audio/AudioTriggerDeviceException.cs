/*
 * Exception that carries a message and the inner exception that caused it, with no members of its
 * own.
 */
using System;

namespace TelnoRen.Model.Audio
{
    public sealed class AudioTriggerDeviceException :Exception
    {
        public AudioTriggerDeviceException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
