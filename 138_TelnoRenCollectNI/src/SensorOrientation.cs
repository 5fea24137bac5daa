/*
 * Sensor orientation; Unknown is the zero default, and ForcePlateSetup sets each sensor to
 * Horizontal or Vertical.
 */
namespace TelnoRen.Collect.NI
{
    internal enum SensorOrientation
    {
        Unknown,
        Horizontal,
        Vertical
    }
}
