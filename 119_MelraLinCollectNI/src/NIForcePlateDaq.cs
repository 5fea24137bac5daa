/*
 * Distinguishes the vertical and horizontal NI force plate DAQ devices.
 */
namespace MelraLin.Collect.NI;

public enum NiForcePlateDaq
{
    Vertical,
    Horizontal
}
