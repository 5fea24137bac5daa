using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate
{
    /// <summary>
    /// See DomainModel.Collect.SensorPlate.TurfFlightFilter
    /// </summary>
    public sealed class BaseballWithPressureFilter : SensorPlateFilter
    {
        /// <summary>
        /// Only a setup of exactly two Torbetro force plates and one DomeHeadStart pressure pad is
        /// grouped; any other mix returns the input collection unchanged so later filters can try
        /// it.
        /// </summary>
        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            List<SensorPlateDeviceForcePlate> forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
            // Non-detectable pressure pads are dropped before counting, so they neither block nor
            // join the group.
            List<SensorPlateDevicePressurePad> pressurePlates = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();

            // dual force
            if (forcePlates.Count != 2 || pressurePlates.Count != 1)
            {
                return sensorPlateDevices;
            }

            foreach (SensorPlateDeviceForcePlate sensorPlateDeviceForcePlate in forcePlates)
            {
                if (sensorPlateDeviceForcePlate.Identifier.Type != ForcePlateDeviceType.Torbetro)
                {
                    return sensorPlateDevices;
                }
            }

            foreach (SensorPlateDevicePressurePad item in pressurePlates)
            {
                if (item.Identifier.Type != PressurePadDeviceType.DomeHeadStart)
                {
                    return sensorPlateDevices;
                }
            }

            // Every force plate is rebuilt with this version's ForcePlate, replacing whatever
            // version it arrived with.
            SensorPlateVersion15_BaseballWithPressure sensorPlateVersion = new SensorPlateVersion15_BaseballWithPressure();

            // sort all devices by name so they are assigned in the same order always
            List<SensorPlateDeviceForcePlate> orderForcePlates = forcePlates.OrderBy(fp => fp.Identifier.ToStringId()).Select(fp => new SensorPlateDeviceForcePlate(fp.Identifier, sensorPlateVersion.ForcePlate)).ToList();

            // The whole input collapses to one multi-plate device; any other device types in the
            // input are not carried into the result.
            return new SensorPlateDeviceMultiPlate[] { new SensorPlateDeviceMultiPlate(sensorPlateVersion, pressurePlates, orderForcePlates)
            };
        }
    }
}
