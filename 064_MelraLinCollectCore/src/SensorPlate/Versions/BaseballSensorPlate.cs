/*
 * Base for sensor plate versions that carry two force plates, a front one and a back one, with
 * default sizes of 130 by 100 cm and 100 by 50 cm that subclasses may override. The constructor
 * passes every argument unchanged to SensorPlateVersion, and both the force plate and the pressure
 * pad default to null.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Extensions;
using System;
using UnitsNet;
using UnitsNet.Extensions.NumberToLength;

namespace MelraLin.Collect.Core.SensorPlate.Versions
{
    public abstract class BaseballSensorPlate : SensorPlateVersion
    {
        public virtual OrientedSize FrontForcePlateSize { get; } = new OrientedSize(Length2d.FromCentimeters(130,   100));
        public virtual OrientedSize BackForcePlateSize  { get; } = new OrientedSize(Length2d.FromCentimeters(100, 50));

        protected BaseballSensorPlate(int version, string name, DateTime releaseDate,
            IForcePlateVersion forcePlate = null, PressurePadVersion pressurePad = null,
            bool isAvailableToUser = true, bool obsolete = false, Length2d virtualDimensions = default)
            : base(version, name, releaseDate, forcePlate, pressurePad, isAvailableToUser, obsolete, virtualDimensions)
        {
        }

        public override int NumForcePlates { get { return 2; } }
    }
}
