/*
 * Defines sensor plate versions: numbered hardware combinations of an optional single force plate
 * and an optional pressure pad, each with a name, release date, virtual dimensions and
 * availability flags. The abstract base stores these values once in its constructor, derives the
 * plate and pad counts from which parts are present, and treats two instances as equal when their
 * Version numbers match. Each sealed class below fixes one combination through constructor
 * arguments. The two baseball classes go through the dual-force-plate chain instead, which
 * supplies two force plate descriptors and their layout sets.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet.NumberExtensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public abstract class SensorPlateVersion : ISensorPlateVersion
{
    /// <summary>
    /// The optional parts default to null, so a version can have only a force plate, only a
    /// pressure pad, or both; isAvailableToUser, obsolete and hasLayout default to true, false and
    /// false.
    /// </summary>
    protected SensorPlateVersion(int version, string name, DateTime releaseDate, Length2d virtualDimensions,
        IForcePlateVersion forcePlate = null, PressurePadVersion pressurePad = null,
        bool isAvailableToUser = true, bool obsolete = false, bool hasLayout = false)
    {
        Version = version;
        HasLayout = hasLayout;
        VirtualDimensions = virtualDimensions;
        Name = name;
        ReleaseDate = releaseDate;
        ForcePlate = forcePlate;
        PressurePad = pressurePad;
        IsAvailableToUser = isAvailableToUser;
        Obsolete = obsolete;
        // Each instance gets its own empty set, and none of the constructors here add entries, so
        // it stays empty unless a caller fills it.
        UnsupportedActivities = [];
    }

    public int Version { get; }

    public IForcePlateVersion ForcePlate { get; }

    /// <summary>
    /// Returns 1 when a single ForcePlate is set and 0 otherwise; the multi-plate base overrides
    /// this with its descriptor count.
    /// </summary>
    public virtual int NumForcePlates
    {
        get { return ForcePlate != null ? 1 : 0; }
    }

    public PressurePadVersion PressurePad { get; }

    /// <summary>
    /// Returns 1 when a PressurePad is set and 0 otherwise; no class here overrides it.
    /// </summary>
    public virtual int NumPressurePads
    {
        get { return PressurePad != null ? 1 : 0; }
    }

    public bool IsAvailableToUser { get; }
    public Length2d VirtualDimensions { get; }

    public string Name { get; }
    /// <summary>
    /// Defaults to the display name, so renaming a version changes this seed unless a subclass
    /// overrides it.
    /// </summary>
    public virtual string LayoutIdSeed => Name;
    public DateTime ReleaseDate { get; }

    public bool Obsolete { get; }

    /// <summary>
    /// Set by the versions whose plates are placed through a device layout.
    /// </summary>
    public bool HasLayout { get; }

    public HashSet<ActivityEnum> UnsupportedActivities { get; }

    /// <summary>
    /// False by default, and no class here overrides it.
    /// </summary>
    public virtual bool HasIndependentDeviceClocks => false;

    public bool Equals(ISensorPlateVersion other)
    {
        // other?.Version yields a nullable int, so a null other compares as null and the method
        // returns false. Unlike Equals(object), this overload ignores the runtime type, so any two
        // versions with the same number are equal through this interface.
        return Version.Equals(other?.Version);
    }

    public override string ToString()
    {
        return Name ?? "";
    }

    protected bool Equals(SensorPlateVersion other)
    {
        return Version == other.Version;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires the exact same runtime type, so an instance of another class with the same
        // Version is not equal through this overload.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((SensorPlateVersion)obj);
    }

    public override int GetHashCode()
    {
        // The version number itself is the hash, which matches the Version-based equality above.
        return Version;
    }
}

/// <summary>
/// Versions 1 to 3 carry the Obsolete attribute and are built with isAvailableToUser false and
/// obsolete true, so they can still be constructed but are flagged wherever they are referenced.
/// </summary>
[Obsolete("Generally do not use this, only kept for backwards compatibility of old recordings. This hardware combination was a prototype and is no longer used and no customers are actively using it.")]
public sealed class SensorPlateVersion01_MotionPlate1 : SensorPlateVersion
{
    public SensorPlateVersion01_MotionPlate1() : base(1, "Motion Plate 1", new DateTime(2009, 1, 28),
        Length2d.FromCentimeters(98, 50), new ForcePlateVersion01_MelraLin_850By500(),
        new PressurePadVersion01_Tactilus_Mat_850By500(), isAvailableToUser: false, obsolete: true)
    {
    }
}

[Obsolete("Generally do not use this, only kept for backwards compatibility of old recordings. This hardware combination was a prototype and is no longer used and no customers are actively using it.")]
public sealed class SensorPlateVersion02_MotionPlate2 : SensorPlateVersion
{
    public SensorPlateVersion02_MotionPlate2() : base(2, "Motion Plate 2", new DateTime(2010, 1, 28),
        Length2d.FromCentimeters(98, 50), new ForcePlateVersion01_MelraLin_850By500(),
        new PressurePadVersion02_BrisaVo11_Mat_850By500(), isAvailableToUser: false, obsolete: true)
    {
    }
}

[Obsolete("Generally do not use this, only kept for backwards compatibility of old recordings. This hardware combination was a prototype and is no longer used and no customers are actively using it.")]
public sealed class SensorPlateVersion03_MotionPlate3 : SensorPlateVersion
{
    public SensorPlateVersion03_MotionPlate3() : base(3, "Motion Plate 3", new DateTime(2011, 1, 28),
        Length2d.FromCentimeters(98, 50), new ForcePlateVersion02_MelraLin_980By500(),
        new PressurePadVersion03_BrisaVo10_TwoPads_980By500(), isAvailableToUser: false, obsolete: true)
    {
    }
}

public sealed class SensorPlateVersion04_MotionPlate4 : SensorPlateVersion
{
    /// <summary>
    /// The force plate and the pressure pad are both passed positionally, so this version reports
    /// one of each; the other flags keep their defaults.
    /// </summary>
    public SensorPlateVersion04_MotionPlate4() : base(4, "Motion Plate 4", new DateTime(2011, 1, 28), Length2d.FromCentimeters(98, 50),
        new ForcePlateVersion02_MelraLin_980By500(),
        new PressurePadVersion04_BrisaVo12_TwoPads_980By500())
    {
    }
}

public sealed class SensorPlateVersion05_BalancePlate1 : SensorPlateVersion
{
    /// <summary>
    /// Only a pressure pad is given, so NumForcePlates is 0 and ForcePlateVersionHelper returns
    /// false with a warning for this version.
    /// </summary>
    public SensorPlateVersion05_BalancePlate1() : base(5, "Balance Plate 1", new DateTime(2012, 1, 28),
        Length2d.FromCentimeters(93.9, 55.8), pressurePad: new PressurePadVersion05_ZebrisFDMGP_1024By558())
    {
    }
}

public sealed class SensorPlateVersion06_BalancePlate2 : SensorPlateVersion
{
    public SensorPlateVersion06_BalancePlate2() : base(6, "Balance Plate 2", new DateTime(2012, 8, 1), Length2d.FromCentimeters(98, 50),
        pressurePad: new PressurePadVersion06_SensorEdge_BalancePlate2_980By500())
    {
    }
}

public sealed class SensorPlateVersion07_BalancePlate1_1 : SensorPlateVersion
{
    public SensorPlateVersion07_BalancePlate1_1() : base(7, "Balance Plate 1.1", new DateTime(2010, 1, 1),
        Length2d.FromCentimeters(86, 51), pressurePad: new PressurePadVersion07_ZebrisFdmgs_SAMBalanceLab_860By510())
    {
    }
}

public sealed class SensorPlateVersion08_MotionPlate5 : SensorPlateVersion
{
    public SensorPlateVersion08_MotionPlate5() : base(8, "Motion Plate 5", new DateTime(2013, 11, 1),
        Length2d.FromCentimeters(98, 50), new ForcePlateVersion03_Torbetro_980By500(),
        new PressurePadVersion06_SensorEdge_BalancePlate2_980By500())
    {
    }
}

public sealed class SensorPlateVersion11_TorbetroForcePlate4060 : SensorPlateVersion
{
    /// <summary>
    /// Force plate only, so NumPressurePads is 0 and PressurePadVersionHelper returns false with a
    /// warning.
    /// </summary>
    public SensorPlateVersion11_TorbetroForcePlate4060() : base(11, "Torbetro Force Plate FP4060", new DateTime(2015, 11, 4),
        Length2d.FromCentimeters(60, 40), new ForcePlateVersion04_Torbetro_400By600())
    {
    }
}

public sealed class SensorPlateVersion12_TorbetroForcePlate6090 : SensorPlateVersion
{
    public SensorPlateVersion12_TorbetroForcePlate6090() : base(12, "Torbetro Force Plate FP6090", new DateTime(2016, 1, 7),
        Length2d.FromCentimeters(90, 60), new ForcePlateVersion05_Torbetro_600By900())
    {
    }
}

public sealed class SensorPlateVersion13_BalancePlate3 : SensorPlateVersion
{
    public SensorPlateVersion13_BalancePlate3() : base(13, "Balance Plate 3", new DateTime(2017, 1, 25),
        Length2d.FromCentimeters(98.6, 50.5), pressurePad: new PressurePadVersion10_SensorEdge_BalancePlate3_986By505())
    {
    }
}

public sealed class SensorPlateVersion14_MotionPlate6 : SensorPlateVersion
{
    public SensorPlateVersion14_MotionPlate6() : base(14, "Motion Plate 6", new DateTime(2017, 1, 25),
        Length2d.FromCentimeters(98.6, 50.5), new ForcePlateVersion03_Torbetro_980By500(),
        new PressurePadVersion10_SensorEdge_BalancePlate3_986By505())
    {
    }
}

/// <summary>
/// Adds a pressure pad, with its own layout id, to the two-plate baseball layout.
/// </summary>
public sealed class SensorPlateVersion15_BaseballWithPressure : BaseballSensorPlateVersion, ISensorPlateWithPressure
{
    public Guid LayoutPressurePadId => new("bb470c0d-49ee-4103-9825-508b20dd5504");

    /// <summary>
    /// Holds four named layouts, each with an id distinct from the ids of version 18; the set is
    /// created per instance.
    /// </summary>
    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new("Batting", new("a3a9f98b-2eab-4a52-8797-641cd94ad0c9")),
        new("Pitching", new("72d6b8b8-5e4e-4e0a-8350-7fbb26eae8ed")),
        new("SoftballPitching", new("c8d3f2a1-7b5e-4c9d-a1f8-3e6b9d2c4a7f")),
        new("SoftballPitchingWide", new("f7a8b9c0-1d2e-4f3a-b5c6-d7e8f9a0b1c2")),
    };

    /// <summary>
    /// Internal gap of 1 cm, which the dual-plate base requires as an abstract member.
    /// </summary>
    public override UnitsNet.Length InternalGap { get; } = UnitsNet.Length.FromCentimeters(1);

    /// <summary>
    /// The single force plate argument is stored, but NumForcePlates and ForcePlateVersionHelper
    /// use the two descriptors from the dual-plate base instead; the pressure pad gives
    /// NumPressurePads a value of 1.
    /// </summary>
    public SensorPlateVersion15_BaseballWithPressure() : base(15, "Baseball - Classic w/Pressure", new DateTime(2017, 2, 6),
        Length2d.FromCentimeters(100, 180), new ForcePlateVersion05_Torbetro_600By900(),
        new PressurePadVersion10_SensorEdge_BalancePlate3_986By505())
    {
    }
    
    /// <summary>
    /// Reuses the back plate footprint of 100 by 50 cm as the pressure pad size.
    /// </summary>
    public OrientedSize PressurePadSize => BackForcePlateSize;
}

public sealed class SensorPlateVersion16_TorbetroForcePlate5098 : SensorPlateVersion
{
    public SensorPlateVersion16_TorbetroForcePlate5098() : base(16, "Torbetro Force Plate FP5098", new DateTime(2017, 11, 28),
        Length2d.FromCentimeters(98, 50), new ForcePlateVersion03_Torbetro_980By500())
    {
    }
}

public sealed class SensorPlateVersion17_TorbetroForcePlate5098_skijumphack : SensorPlateVersion
{
    /// <summary>
    /// Hidden from users through isAvailableToUser false but, unlike versions 1 to 3, not marked
    /// obsolete.
    /// </summary>
    public SensorPlateVersion17_TorbetroForcePlate5098_skijumphack() : base(17,
        "Torbetro Force Plate FP5098 (skijump 4.5 cm heel offset hack)",
        new DateTime(2017, 11, 28), Length2d.FromCentimeters(98, 50),
        new ForcePlateVersion03_Torbetro_980By500(), isAvailableToUser: false)
    {
    }
}

public sealed class SensorPlateVersion18_Baseball : BaseballSensorPlateVersion
{

    public override HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; } = new()
    {
        new("Batting", new("ED7D899D-AA27-48B8-B2A0-508BC707A37F")),
        new("Pitching", new("9B1ADEBB-3D58-42A9-BCFA-AC5F2A74E6D8")),
        new("SoftballPitching", new("a5e2d1b3-9c4f-4a8e-b7d6-2f5c8a3e1b9d")),
        new("SoftballPitchingWide", new("b2c3d4e5-6f7a-4b8c-9d0e-1f2a3b4c5d6e")),
    };

    public override UnitsNet.Length InternalGap { get; } = UnitsNet.Length.FromCentimeters(1);

    /// <summary>
    /// Same two-plate geometry and gap as version 15 but without a pressure pad, so NumPressurePads
    /// is 0.
    /// </summary>
    public SensorPlateVersion18_Baseball() : base(18, "Baseball - Classic", new DateTime(2018, 4, 26), 
        Length2d.FromCentimeters(100, 180), new ForcePlateVersion05_Torbetro_600By900())
    {
    }
    
}

public sealed class SensorPlateVersion19_BalancePlate3s : SensorPlateVersion
{
    public SensorPlateVersion19_BalancePlate3s() : base(19, "Balance Plate 3s", new DateTime(2019, 11, 19),
        Length2d.FromCentimeters(98.6, 50.5), pressurePad: new PressurePadVersion11_SensorEdge_BalancePlate3s())
    {
    }
}

public sealed class SensorPlateVersion20_MotionPlate6s : SensorPlateVersion
{
    public SensorPlateVersion20_MotionPlate6s() : base(20, "Motion Plate 6s", new DateTime(2019, 11, 20),
        Length2d.FromCentimeters(98.6, 50.5), new ForcePlateVersion03_Torbetro_980By500(),
        new PressurePadVersion11_SensorEdge_BalancePlate3s())
    {
    }
}

public sealed class SensorPlateVersion21_BalancePlate3XL : SensorPlateVersion
{
    /// <summary>
    /// The dimensions are given in inches: 29 by 22 in is about 73.66 by 55.88 cm.
    /// </summary>
    public SensorPlateVersion21_BalancePlate3XL() : base(21, "Balance Plate 3 XL", new DateTime(2020, 2, 6),
        new Length2d(29.Inches(), 22.Inches()),
        pressurePad: new PressurePadVersion12_SensorEdge_BalancePlate3XL())
    {
    }
}
