using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// base class definition
/// </summary>
[Serializable()]
public class SerializedVirtualTorbetroAmp
{
    /// <summary>
    /// serial number of the amplifier
    /// </summary>
    public string Serial { get; set; }

    /// <summary>
    /// model of the amplifier
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    /// width of the name plate on the device
    /// </summary>
    public double NameplateWidthMm { get; set; }

    /// <summary>
    /// height of the name plate on the device
    /// </summary>
    public double NameplateHeightMm { get; set; }
}
