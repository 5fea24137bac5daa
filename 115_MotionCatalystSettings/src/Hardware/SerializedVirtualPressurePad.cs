using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// base class definition
/// </summary>
[Serializable()]
public class SerializedVirtualPressurePad
{
    /// <summary>
    /// version number of plate hardware
    /// </summary>
    public int PressurePadVersionNumber { get; set; }
}
