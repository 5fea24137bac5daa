/*
 * Converts hardware data-device models into sensor plate device descriptions, and pairs those
 * descriptions back with the hardware devices they refer to. Create looks only at the model's kind
 * and identifier. MatchWithDevice filters a device list by identifier and, for a multi-plate,
 * recurses into each member plate and merges what those calls found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces;

public static class DeviceDescription
{
    /// <summary>
    /// Pattern order matters, so a model implementing both interfaces becomes a pressure pad. Only
    /// the identifier is carried over, so the result has no version, and any other model type
    /// throws.
    /// </summary>
    public static ISensorPlateDevice Create(IDataDeviceModel dataDeviceModel) =>
        dataDeviceModel switch
        {
            IPressurePadDevice pressurePad =>
                new SensorPlateDevicePressurePad(pressurePad.Identifier),
            IForcePlateDevice forcePlate =>
                new SensorPlateDeviceForcePlate(forcePlate.Identifier),
            _ => throw new ArgumentOutOfRangeException(nameof(dataDeviceModel))
        };

    /// <summary>
    /// Matching is by identifier equality only: no match yields an empty array rather than an
    /// exception, and every matching entry in the list is kept.
    /// </summary>
    public static SensorPlateDeviceWithHardwareDevices MatchWithDevice(
        ISensorPlateDevice device,
        IReadOnlyCollection<IDataDeviceModel> devices)
    {
        switch (device)
        {
            case SensorPlateDeviceForcePlate forcePlate:
                return new SensorPlateDeviceWithHardwareDevices(
                    device,
                    null,
                    devices
                        .OfType<IForcePlateDevice>()
                        .Where(v => v.Identifier.Equals(forcePlate.Identifier))
                        .ToArray());

            // This case must stay ahead of the plain pressure pad case, because the versioned type
            // derives from it and would otherwise be caught there and lose its version.
            case SensorPlateDevicePressurePadWithVersion pressurePad:
                return new SensorPlateDeviceWithHardwareDevices(
                    device,
                    pressurePad.SensorPlateVersion,
                    devices
                        .OfType<IPressurePadDevice>()
                        .Where(v => v.Identifier.Equals(pressurePad.Identifier))
                        .ToArray());

            case SensorPlateDevicePressurePad pressurePad:
                return new SensorPlateDeviceWithHardwareDevices(
                    device,
                    null,
                    devices
                        .OfType<IPressurePadDevice>()
                        .Where(v => v.Identifier.Equals(pressurePad.Identifier))
                        .ToArray());

            // Each member plate is matched through a recursive call, and the hardware lists are
            // concatenated, pressure-pad matches first and then force-plate matches, with the
            // multi-plate's own version attached.
            case SensorPlateDeviceMultiPlate multiPlate:
            {
                var forcePlates = multiPlate.PressurePads
                    .Select(v => MatchWithDevice(v, devices))
                    .WhereNotNull()
                    .ToArray();
                var pressurePads = multiPlate.ForcePlates
                    .Select(v => MatchWithDevice(v, devices))
                    .WhereNotNull()
                    .ToArray();
                return new SensorPlateDeviceWithHardwareDevices(
                    device,
                    multiPlate.SensorPlateVersion,
                    forcePlates
                        .SelectMany(v => v.Devices)
                        .Concat(pressurePads.SelectMany(v => v.Devices))
                        .ToArray());
            }

            // Reached for any other device implementation, and for a null device, since type
            // patterns never match null.
            default:
                throw new ArgumentOutOfRangeException(nameof(devices));
        }
    }
}
