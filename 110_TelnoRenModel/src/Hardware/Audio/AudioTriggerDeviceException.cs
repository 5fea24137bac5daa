/*
 * A sealed exception that carries its own message and wraps the exception that caused it.
 */
using System;

namespace TelnoRen.Model.Hardware.Audio
{
    public sealed class AudioTriggerDeviceException(string message, Exception exception) : Exception(message, exception)
    {
    }
}
