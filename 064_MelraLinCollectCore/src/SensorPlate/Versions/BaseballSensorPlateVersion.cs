/*
 * Abstract base for baseball versions with two force plates that fixes both plate footprints and
 * both layout device ids. Concrete subclasses supply the layout sets and the internal gap, and the
 * dual-plate base turns these values into the Front and Back descriptor list.
 */
using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

/// <summary>
/// Two force plates (under pitching mound and rubber).
/// </summary>
public abstract class BaseballSensorPlateVersion : DualForceSensorPlateVersion
{
    /// <summary>
    /// 130 by 100 cm, which ForcePlateVersionHelper reports in meters as 1.30 and 1.00; the back
    /// plate below gives 1.00 and 0.50.
    /// </summary>
    public override OrientedSize FrontForcePlateSize { get; } = new(Length2d.FromCentimeters(130, 100));
    public override OrientedSize BackForcePlateSize { get; } = new(Length2d.FromCentimeters(100, 50));
    
    /// <summary>
    /// Builds the Guid from the same string on every read, so the value stays equal across calls
    /// and instances.
    /// </summary>
    public override Guid LayoutFrontForcePlateId => new("8C0FCC75-E154-447E-B514-35BFF9E76BBA");

    public override Guid LayoutBackForcePlateId => new("FC2ED178-E30B-45B0-B922-E98B65F4032E");

    protected BaseballSensorPlateVersion(int version, string name, DateTime releaseDate,
        Length2d virtualDimensions,
        IForcePlateVersion forcePlate = null, 
        PressurePadVersion pressurePad = null,
        bool isAvailableToUser = true, bool obsolete = false) :
            base(version, name, releaseDate, virtualDimensions, forcePlate, pressurePad, isAvailableToUser, obsolete)
    {
    }
}
