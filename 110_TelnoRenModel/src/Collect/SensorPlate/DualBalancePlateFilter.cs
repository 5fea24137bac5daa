/*
 * Base for filters that turn one detected pressure pad into a versioned dual balance plate device.
 * A subclass passes in the version to assign and the balance plate enum it accepts. Process needs
 * exactly one detectable pad and no force plates. The pad's version is then detected, and only an
 * exact match to that enum wraps the pad.
 */
using MelraLin.Collect;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate
{
    using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;
    /// <summary>
    /// See DomainModel.Collect.SensorPlate.TurfFlightFilter
    /// </summary>
    public abstract class DualBalancePlateFilter : SensorPlateFilter
    {
        private readonly BalancePlateVersionEnum _balancePlateVersionEnum;
        /// <summary>
        /// This is handed to every device the filter returns.
        /// </summary>
        private readonly MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateWithPressure _sensorPlateWithPressure;

        public DualBalancePlateFilter(MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateWithPressure sensorPlateWithPressure, BalancePlateVersionEnum balancePlateVersionEnum)
        {
            _sensorPlateWithPressure = sensorPlateWithPressure;
            _balancePlateVersionEnum = balancePlateVersionEnum;
        }

        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            List<SensorPlateDevicePressurePad> pressurePlates = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();
            List<SensorPlateDeviceForcePlate> forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();

            // These checks require exactly one detectable pad and no force plates.
            if (pressurePlates.Count == 0 || pressurePlates.Count != 1 || forcePlates.Count != 0)
            {
                return sensorPlateDevices;
            }

            // detect which balance plate version the connected pad is
            BalancePlateVersionEnum? curBalancePlateVersion = BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePlates.First().Identifier, null);

            // A null detection result never equals the expected enum, so an unrecognised pad
            // returns the input unchanged.
            bool isValid = curBalancePlateVersion == _balancePlateVersionEnum;

            if (!isValid)
            {
                return sensorPlateDevices;
            }

            SensorPlateDevicePressurePadWithVersion pressurePlate = new SensorPlateDevicePressurePadWithVersion(pressurePlates.First().Identifier, _sensorPlateWithPressure);

            // Only whether the split succeeds is used here. A pad whose identifier cannot be split
            // is still accepted, but it carries a warning.
            if (!MelraLin.Collect.Core.PressurePad.BrisaVo.BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(pressurePlates.First().Identifier, out IEnumerable<PressurePadIdentifier> deviceIdentifiers))
            {
                // expected two boards
                pressurePlate.AddWarning("Two connected pads expected for this device", MelraLin.MotionCatalyst.DomainModel.Utils.WarningTypeEnum.SensorPlateDevice);
            }

            // The result holds only this device; other entries of the input are not carried over.
            return new ISensorPlateDevice[] { pressurePlate };
        }
    }
}
