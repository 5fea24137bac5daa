/*
 * Abstract base for versions with several force plates, each described by an entry in ForcePlates
 * and placed through a set of named device layouts that subclasses define.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;


public abstract class MultiForceSensorPlateVersion : SensorPlateVersion, IMultiForceSensorPlateVersion
{
    public abstract IReadOnlyList<ForcePlateDescriptor> ForcePlates { get; }
    public abstract HashSet<DeviceLayoutWithName> LayoutDeviceIds { get; }

    /// <summary>
    /// Replaces the base count, which depends only on whether a single ForcePlate was given, with
    /// the length of the descriptor list.
    /// </summary>
    public override int NumForcePlates => ForcePlates.Count;

    protected MultiForceSensorPlateVersion(int version, string name, DateTime releaseDate,
        Length2d virtualDimensions,
        IForcePlateVersion forcePlate = null, PressurePadVersion pressurePad = null,
        bool isAvailableToUser = true, bool obsolete = false, bool hasLayout = false) :
        base(version, name, releaseDate, virtualDimensions, forcePlate, pressurePad, isAvailableToUser, obsolete, hasLayout)
    {
    }
}
