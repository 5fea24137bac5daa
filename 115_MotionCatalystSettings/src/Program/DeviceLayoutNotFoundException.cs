/*
 * Thrown by GetActiveLayout when no layout matches the active id; the three constructors only
 * forward to Exception's.
 */
namespace MotionCatalyst.Settings.Program;

public sealed class DeviceLayoutNotFoundException : Exception
{
    public DeviceLayoutNotFoundException() : base()
    {
    }

    public DeviceLayoutNotFoundException(string message) : base(message)
    {
    }

    public DeviceLayoutNotFoundException(string message, Exception inner) : base(message, inner)
    {
    }
}
