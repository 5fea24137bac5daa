using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Collect;
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// Filter that converts a single 9090 force plate configuration to a multi-plate virtual device
/// </summary>
public sealed class SingleForcePlate9090Filter : SensorPlateFilter
{
	private readonly SensorPlateVersion36_TorbetroForcePlate9090 _sensorPlateVersion = 
		new SensorPlateVersion36_TorbetroForcePlate9090();

	public override IReadOnlyCollection<ISensorPlateDevice> Process(
		IReadOnlyCollection<ISensorPlateDevice> sensorPlateDevices)
	{
		// Only the concrete force plate and pressure pad device types are counted; other device
		// kinds are ignored by the checks below.
		var forcePlateDevices = sensorPlateDevices.OfType<SensorPlateDeviceForcePlate>().ToList();
		var pressurePlateDevices = sensorPlateDevices
			.OfType<SensorPlateDevicePressurePad>()
			.RemoveNonDetectablePressurePlates()
			.ToList();

		// Check conditions: 1 force plate, 0 pressure plates
		if (forcePlateDevices.Count != 1 || pressurePlateDevices.Count != 0)
		{
			// Any mix other than exactly one force plate and no detectable pressure pads passes
			// through unchanged.
			return sensorPlateDevices;
		}

		var forcePlateDevice = forcePlateDevices[0];

		// Check if it's a detected (non-unknown) force plate
		if (forcePlateDevice.Identifier.Type != global::TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType.Torbetro)
		{
			// Unknown 9090 forceplate - return original
			return sensorPlateDevices;
		}

		// Parse the force plate identifier to verify it's a 9090
		var isParsed = ForcePlateIdentifierTorbetro.TryParseFromIdentifier(
			forcePlateDevice.Identifier, 
			out _, 
			out _, 
			out var parsedTotalArea);
		
		if (!isParsed)
		{
			// An identifier that cannot be parsed leaves the input untouched.
			return sensorPlateDevices;
		}

		// Verify it matches our 9090 configuration
		if (!_sensorPlateVersion.ForcePlate.TotalArea.Equals(parsedTotalArea))
		{
			return sensorPlateDevices;
		}

		// Create a force plate device with the known 9090 configuration
		var knownForcePlateDevice = new SensorPlateDeviceForcePlate(
			forcePlateDevice.Identifier,
			_sensorPlateVersion.ForcePlate);

		// Convert to SensorPlateDeviceMultiPlate
		var multiPlateDevice = new SensorPlateDeviceMultiPlate(
			_sensorPlateVersion,
			pressurePads: Array.Empty<SensorPlateDevicePressurePad>(),
			forcePlates: new List<SensorPlateDeviceForcePlate> { knownForcePlateDevice });

		// The result replaces the whole input with a single combined device.
		return new[] { multiPlateDevice };
	}
}
