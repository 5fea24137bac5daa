/*
 * Abstract base for versions with exactly two force plates, front and back. Subclasses supply each
 * plate's size and layout id, and the first read of ForcePlates combines them into a two-item
 * descriptor list that the multi-plate base then counts.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public abstract class DualForceSensorPlateVersion : MultiForceSensorPlateVersion, IDualForceSensorPlateVersion
{
    /// <summary>
    /// Deferring construction means the abstract size and id members are read at the first access
    /// of ForcePlates rather than in this constructor, and the same list is returned on every later
    /// read.
    /// </summary>
    private readonly Lazy<IReadOnlyList<ForcePlateDescriptor>> _forcePlates;
    public abstract OrientedSize FrontForcePlateSize { get; }
    public abstract OrientedSize BackForcePlateSize { get; }

    public abstract Guid LayoutBackForcePlateId { get; }
    public abstract Guid LayoutFrontForcePlateId { get; }
    public abstract Length InternalGap { get; }
    
    protected DualForceSensorPlateVersion(int version, string name, DateTime releaseDate,
        Length2d virtualDimensions,
        IForcePlateVersion forcePlate = null, 
        PressurePadVersion pressurePad = null,
        bool isAvailableToUser = true, bool obsolete = false, bool hasLayout = false) :
            base(version, name, releaseDate, virtualDimensions, forcePlate, pressurePad, isAvailableToUser, obsolete, hasLayout)
    {
        _forcePlates = new(() =>
        {
            // The order is fixed, with index 0 as Front and index 1 as Back, so this list gives
            // NumForcePlates a value of 2.
            return
            [
                new(LayoutFrontForcePlateId, "Front", FrontForcePlateSize),
                new(LayoutBackForcePlateId, "Back", BackForcePlateSize)
            ];
        });
    }

    public override IReadOnlyList<ForcePlateDescriptor> ForcePlates
    {
        get { return _forcePlates.Value; }
    }
}
