/*
 * Assigns a supported version to a lone BodiTrak pressure mat. It acts only when the list holds
 * exactly one detectable pressure pad and no force plates. The pad's identifier is decoded into
 * name, cell columns and rows, and height and width, and each version is checked against those
 * values in constructor order. The first version whose internal grid and millimetre area both
 * match is used. In any other case the input is returned unchanged.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate
{
    /// <summary>
    /// Matches a single BodiTrak pressure mat to a supported version by its cell layout and
    /// nameplate dimensions. BT2 mats are never matched to the original 16&times;25 version.
    /// </summary>
    public sealed class BodiTrakFilter : SensorPlateFilter
    {
        /// <summary>
        /// The order of this array decides the winner: the first matching version is returned, so a
        /// mat that fits two versions gets the earlier one.
        /// </summary>
        private readonly ISensorPlateVersion[] _supportedPressurePadVersions;

        public override IReadOnlyCollection<ISensorPlateDevice> Process(IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
        {
            var pressurePlates = sensorPlateDevices.OfType<SensorPlateDevicePressurePad>().RemoveNonDetectablePressurePlates().ToList();
            var forcePlates = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();

            // Together these checks require exactly one detectable pad and no force plates; pads
            // removed as non-detectable do not count.
            if (pressurePlates.Count == 0 || pressurePlates.Count != 1 || forcePlates.Count != 0)
            {
                return sensorPlateDevices;
            }

            foreach (ISensorPlateVersion v in _supportedPressurePadVersions)
            {
                PressurePadVersion pp = v.PressurePad;

                foreach (SensorPlateDevicePressurePad plate in pressurePlates)
                {
                    // If the identifier does not decode as a BodiTrak identifier, or its cell grid
                    // differs from this version's internal columns and rows, the next version is
                    // tried.
                    if (!(PressurePadIdentifierBodiTrak.FromIdentifier(plate.Identifier, out string name, out int columns, out int rows, out int height, out int width) && columns == pp.InternalColumns && rows == pp.InternalRows)
                    )
                    {
                        continue;
                    }

                    // The cast truncates the fraction, so a version area of 500.9 mm compares as
                    // 500 against the decoded integer width.
                    int dimensionWidth = (int)pp.TotalArea.Millimeters.X;
                    int dimensionHeight = (int)pp.TotalArea.Millimeters.Y;

                    if (dimensionWidth != width || dimensionHeight != height)
                    {
                        continue;
                    }

                    // BT2 mats are not the original 16x25 version
                    if (name.StartsWith("BT2", StringComparison.InvariantCulture) && v is SensorPlateVersion09_BodiTrak16x25)
                    {
                        continue;
                    }

                    // The result holds only this versioned pad; no other entries of the input are
                    // carried over.
                    return new SensorPlateDevicePressurePadWithVersion[] { new SensorPlateDevicePressurePadWithVersion(plate.Identifier, v) };
                }
            }

            // No version matched the mat.
            return sensorPlateDevices;
        }
        public BodiTrakFilter()
        {
            // A new set of version objects is built for each filter instance.
            _supportedPressurePadVersions = new ISensorPlateVersion[] { new SensorPlateVersion09_BodiTrak16x25(), new SensorPlateVersion10_BodiTrak16x27(), new SensorPlateVersion24_BodiTrak_BT2_1632_500(), new SensorPlateVersion32_BodiTrak_BT2_1625_500(), new SensorPlateVersion35_BodiTrak_BT2_1625_500() };
        }
    }
}
