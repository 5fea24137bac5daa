/*
 * Base for steps that map one read-only collection of sensor plate devices to another, in whatever
 * way each subclass decides.
 */
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public abstract class SensorPlateFilter
    {
        public abstract IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices);
    }
}
