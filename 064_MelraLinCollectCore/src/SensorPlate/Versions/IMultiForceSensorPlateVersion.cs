/*
 * Sensor plate version with a layout that lists any number of force plates as descriptors, rather
 * than a fixed front and back pair.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface IMultiForceSensorPlateVersion : ISensorPlateWithLayout
{
    IReadOnlyList<ForcePlateDescriptor> ForcePlates { get; }
}
