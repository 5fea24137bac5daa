/*
 * Builds fake device-identifier strings for a sensor plate version, for the given device type and
 * a caller-supplied index. GenerateDeviceId chooses the force-plate or pressure-pad path. The
 * force-plate path checks, in order, the AxioForce device type, the baseball version, multi-plate
 * versions, and then a fixed string per single-plate version class. The pressure-pad path picks a
 * format by version class. An unmatched version yields an "fp…unknown" or "pp…unknown" string,
 * while an unsupported device type or an unknown BodiTrak version throws
 * ArgumentOutOfRangeException.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using TelnoRen.Collect.HardwareVersions;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace TelnoRen.Model.Collect;

public class FakeDeviceIdGenerator
{
    public static string GenerateDeviceId(
        ISensorPlateVersion sensorPlate, DeviceType deviceType, int index)
    {
        // Arms are tried in order. A force-plate request on a version without a force plate, or a
        // pressure-pad request without a pressure pad, reaches the throwing arm.
        return deviceType switch
        {
            DeviceType.ForcePlate when sensorPlate.ForcePlate != null => GenerateFakeDeviceIdForTorbetro(sensorPlate, index),
            DeviceType.PressurePad when sensorPlate.PressurePad != null => GenerateFakeDeviceIdForBrisaVo(sensorPlate, index),
            DeviceType.PressurePad when sensorPlate.PressurePad?.MeasurementDeviceType == PressurePadDeviceType.BodiTrak2 => GenerateFakeDeviceIdForBodiTrak(sensorPlate),
            _ => throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType, "Device type not supported"),
        };
    }

    private static string GenerateFakeDeviceIdForTorbetro(ISensorPlateVersion sensorPlate, int index)
    {
        // AxioForce is checked first, so it wins even when the version is also a baseball or
        // multi-plate version.
        if (sensorPlate.ForcePlate?.MeasurementDeviceType == ForcePlateDeviceType.AxioForce)
            return GenerateFakeDeviceIdForAxioForce(sensorPlate, index);

        if (sensorPlate is BaseballSensorPlateVersion basebllVersion)
            return GenerateFakeDeviceIdForDualForcePlate(basebllVersion, index, "Baseball");

        // Multi-force plate versions
        if (sensorPlate is IMultiForceSensorPlateVersion multiVersion && multiVersion.ForcePlates.Count > 0)
        {
            // The index wraps over the plate list; with two plates, index 5 selects plate 1, while
            // the id still carries 5.
            int plateIndex = index % multiVersion.ForcePlates.Count;
            return GenerateFakeDeviceIdForMultiForcePlate(multiVersion, plateIndex, index);
        }

        // Each string starts with the index, so index 2 on version 03 gives
        // "2•FP9850D-06-PT-2000•980x500".
        string version = sensorPlate.ForcePlate switch
        {
            ForcePlateVersion03_Torbetro_980By500 => $"{index}•FP9850D-06-PT-2000•980x500",
            ForcePlateVersion04_Torbetro_400By600 => $"{index}•FP6040D-06-PT-2000•600x400",
            ForcePlateVersion05_Torbetro_600By900 => $"{index}•FP9060D-06-PT-2000•900x600",
            ForcePlateVersion06_Torbetro_500By600 => $"{index}•FP5060D-06-PT-2000•500x600",
            ForcePlateVersion07_Torbetro_520By500 => $"{index}•FP4952D-06-PT-2000•495x520",
            ForcePlateVersion08_Torbetro_495By600 => $"{index}•FP4960D-06-PT-2000•495x600",
            ForcePlateVersion09_Torbetro_350by400 => $"{index}•FP4960D-06-PT-2000•350x400",
            ForcePlateVersion10_Torbetro_900By900 => $"{index}•FP9090D-06-PT-2000•900x900",
            _ => $"fp{index} unknown",
        };

        return version;
    }

    private static string GenerateFakeDeviceIdForAxioForce(ISensorPlateVersion sensorPlate, int index)
    {
        var name = sensorPlate.Name ?? "";
        // "Lite" is tested before "XL", so a name containing both maps to 0x06; a null name maps
        // to 0x07.
        byte typeByte = name switch
        {
            _ when name.Contains("Lite", StringComparison.OrdinalIgnoreCase) => 0x06,
            _ when name.Contains("XL", StringComparison.OrdinalIgnoreCase) => 0x08,
            _ => 0x07,
        };
        // Both parts are uppercase hex; type 0x08 with index 26 gives "08.0000001A".
        return $"{typeByte:X2}.{index:X8}";
    }

    /// <summary>
    /// Even indexes take the back plate size and odd indexes the front plate size.
    /// </summary>
    private static string GenerateFakeDeviceIdForDualForcePlate(BaseballSensorPlateVersion sensorPlate, int index, string sport)
    {
        // force plate id must contain force plate size
        var forcePlateSize = index % 2 == 0 ? sensorPlate.BackForcePlateSize : sensorPlate.FrontForcePlateSize;

        // Millimeter sizes are truncated to integers before formatting.
        return $"{index}•FP-{sport}•{(int)forcePlateSize.Size.X.Millimeters}x{(int)forcePlateSize.Size.Y.Millimeters}";
    }

    private static string GenerateFakeDeviceIdForMultiForcePlate(IMultiForceSensorPlateVersion sensorPlate, int plateIndex, int globalIndex)
    {
        var plate = sensorPlate.ForcePlates[plateIndex];
        var lengthMm = (int)plate.Size.Size.X.Millimeters;
        var widthMm = (int)plate.Size.Size.Y.Millimeters;
        // The model code uses sizes in centimeters by integer division, so a 495 by 600 mm plate
        // gives "FP4960D".
        var n = lengthMm / 10;
        var m = widthMm / 10;
        return $"{globalIndex}•FP{n}{m}D-06-PT-2000•{lengthMm}x{widthMm}";
    }

    private static string GenerateFakeDeviceIdForBrisaVo(ISensorPlateVersion sensorPlate, int index)
    {
        // Single pads prepend the index to fixed digits, so index 3 on version 06 gives
        // "323123-5-0". Dual pads combine two parser ids whose serial numbers are index and index
        // plus 10.
        string version = sensorPlate.PressurePad switch
        {
            PressurePadVersion06_SensorEdge_BalancePlate2_980By500 => $"{index}23123-5-0",
            PressurePadVersion10_SensorEdge_BalancePlate3_986By505 => $"{index}64547-7-0",
            PressurePadVersion11_SensorEdge_BalancePlate3s => $"{index}64547-7-1",
            PressurePadVersion12_SensorEdge_BalancePlate3XL => $"{index}64547-7-2",
            PressurePadVersion14_SensorEdge_BalancePlateDual4951 => BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: index, firmwareVersion: 7, productId: 6),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: 10 + index, firmwareVersion: 7, productId: 6)).Identifier,
            PressurePadVersion15_SensorEdge_BalancePlateDual5060 => BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: index, firmwareVersion: 7, productId: 12),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: 10 + index, firmwareVersion: 7, productId: 12)).Identifier,
            PressurePadVersion17_SensorEdge_DualPressurePlate => BrisaVoFirmwareIdentifierParser.CreateCombinedIdentifier(
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: index, firmwareVersion: 7, productId: 19),
                BrisaVoFirmwareIdentifierParser.IdFromDevice(serialNumber: 10 + index, firmwareVersion: 7, productId: 19)).Identifier,
            _ => $"pp{index} unknown",
        };
        
        return version;
    }

    private static string GenerateFakeDeviceIdForBodiTrak(ISensorPlateVersion sensorPlate)
    {
        // These strings do not depend on the index, so every pad of the same version gets the same
        // id, and an unlisted version throws.
        string version = sensorPlate.PressurePad switch
        {
            PressurePadVersion08_BodiTrak_16By25 => "BT7510-8188#25#16#445#710",
            PressurePadVersion09_BodiTrak_16By27 => "BT1627-1000-001234-V-27#16#448#756",
            PressurePadVersion13_BodiTrak_BT2_1632_500 => "BT2-1632-500-000618-V#32#16#470#940",
            PressurePadVersion16_BodiTrak_BT2_1625_500 => "BT2-1625-500-001008-V#25#16#470#730",
            PressurePadVersion18_BodiTrak_BT2_1625_500_710_455 => "BT2-1625-500-001204-V#25#16#455#710",
            _ => throw new ArgumentOutOfRangeException(nameof(sensorPlate.PressurePad), $"Unknown BodiTrak device: {sensorPlate.PressurePad}"),
        };

        return version;
    }
}
