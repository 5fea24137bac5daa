using System;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// base class definition
/// </summary>
[Serializable()]
public class SerializedVirtualForcePlate
{
    /// <summary>
    /// version number of plate hardware
    /// </summary>
    public int ForcePlateVersionNumber  { get; set; }
}
