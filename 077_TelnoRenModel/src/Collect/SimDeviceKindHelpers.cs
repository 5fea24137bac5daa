using System;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Collect;

/// <summary>Static helper to derive a <see cref="SimDeviceKind"/> from a <see cref="ISensorPlateVersion"/> and slot index.</summary>
public static class SimDeviceKindHelpers
{
    /// <summary>Return the <see cref="SimDeviceKind"/> for the force plate at <paramref name="plateIndex"/> inside <paramref name="version"/>, or null when the version has no force plate.</summary>
    public static SimDeviceKind KindForForcePlateSlot(ISensorPlateVersion version, int plateIndex)
    {
        // Null means no force-plate slot, and callers must handle that instead of receiving a
        // Legacy kind.
        if (version.ForcePlate == null)
        {
            return null;
        }

        // AxioForce plate: variant derived from the version name
        if (version.ForcePlate.MeasurementDeviceType == TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType.AxioForce)
        {
            // "Lite" is checked before "XL", so a name containing both maps to Lite; a null name
            // maps to Standard.
            var variant = version.Name switch
            {
                var n when n != null && n.Contains("Lite", StringComparison.OrdinalIgnoreCase) => "Lite",
                var n when n != null && n.Contains("XL", StringComparison.OrdinalIgnoreCase)   => "XL",
                _                                                                                => "Standard",
            };

            return new SimDeviceKind("AxioForce", variant);
        }

        // BaseballSensorPlateVersion: two sub-plates alternating back/front
        if (version is BaseballSensorPlateVersion baseball)
        {
            // Even indices map to the back plate and odd ones to the front, so index 2 is the back
            // plate again.
            var size = (plateIndex % 2 == 0) ? baseball.BackForcePlateSize : baseball.FrontForcePlateSize;
            // The cast truncates fractional millimetres, so 980.9 mm gives 980.
            var wMm = (int)size.Size.X.Millimeters;
            var hMm = (int)size.Size.Y.Millimeters;
            return new SimDeviceKind("Torbetro", $"Baseball-{wMm}x{hMm}");
        }

        // Multi force plate version: one ForcePlateDescriptor per slot
        if (version is IMultiForceSensorPlateVersion multi && multi.ForcePlates.Count > 0)
        {
            // The modulo wraps indices past the descriptor count back to the start; a negative
            // index would give a negative idx and throw.
            var idx = plateIndex % multi.ForcePlates.Count;
            var desc = multi.ForcePlates[idx];
            var wMm = (int)desc.Size.Size.X.Millimeters;
            var hMm = (int)desc.Size.Size.Y.Millimeters;
            // Varying geometry encoded into ModelTag.
            var g0 = wMm / 10;
            var g1 = hMm / 10;
            // The "Multi-" prefix makes the serial builder strip the marker before its Torbetro
            // split.
            return new SimDeviceKind("Torbetro", $"Multi-FP{g0}{g1}D-06-PT-2000-{wMm}x{hMm}");
        }

        // Single Torbetro plate: known versions map to a fixed ModelTag, others fall back to Legacy.
        var modelTag = version.ForcePlate switch
        {
            ForcePlateVersion03_Torbetro_980By500  => "FP9850D-06-PT-2000-980x500",
            ForcePlateVersion04_Torbetro_400By600  => "FP6040D-06-PT-2000-600x400",
            ForcePlateVersion05_Torbetro_600By900  => "FP9060D-06-PT-2000-900x600",
            ForcePlateVersion06_Torbetro_500By600  => "FP5060D-06-PT-2000-500x600",
            ForcePlateVersion07_Torbetro_520By500  => "FP4952D-06-PT-2000-495x520",
            ForcePlateVersion08_Torbetro_495By600  => "FP4960D-06-PT-2000-495x600",
            ForcePlateVersion09_Torbetro_350by400  => "FP4960D-06-PT-2000-350x400",
            ForcePlateVersion10_Torbetro_900By900  => "FP9090D-06-PT-2000-900x900",
            _                                     => null,
        };

        if (modelTag == null)
        {
            // Unmapped plates still receive an identity built from their runtime type name.
            return new SimDeviceKind("Legacy", version.ForcePlate.GetType().Name);
        }

        return new SimDeviceKind("Torbetro", modelTag);
    }

    /// <summary>Return the <see cref="SimDeviceKind"/> for the pressure pad/mat at slot index <paramref name="padIndex"/>, or null when the version has no pressure pad.</summary>
    public static SimDeviceKind KindForPressurePadSlot(ISensorPlateVersion version, int padIndex)
    {
        if (version.PressurePad == null)
        {
            return null;
        }

        var modelTag = version.PressurePad switch
        {
            PressurePadVersion06_SensorEdge_BalancePlate2_980By500  => "v06-BalancePlate2_980By500",
            PressurePadVersion10_SensorEdge_BalancePlate3_986By505  => "v10-BalancePlate3_986By505",
            PressurePadVersion11_SensorEdge_BalancePlate3s          => "v11-BalancePlate3s",
            PressurePadVersion12_SensorEdge_BalancePlate3XL         => "v12-BalancePlate3XL",
            PressurePadVersion14_SensorEdge_BalancePlateDual4951    => "v14-DualPressurePlate4951",
            PressurePadVersion15_SensorEdge_BalancePlateDual5060    => "v15-DualPressurePlate5060",
            PressurePadVersion17_SensorEdge_DualPressurePlate       => "v17-DualPressurePlate",
            PressurePadVersion08_BodiTrak_16By25                    => "BT7510",
            PressurePadVersion09_BodiTrak_16By27                    => "BT1627",
            PressurePadVersion13_BodiTrak_BT2_1632_500              => "BT2-1632-500",
            PressurePadVersion16_BodiTrak_BT2_1625_500              => "BT2-1625-500",
            PressurePadVersion18_BodiTrak_BT2_1625_500_710_455      => "BT2-1625-500-710-455",
            _                                                        => null,
        };

        if (modelTag == null)
        {
            return new SimDeviceKind("Legacy", version.PressurePad.GetType().Name);
        }

        // The family list must match the BodiTrak keys in BodiTrakExpandTemplate, and every other
        // mapped tag must parse as a BrisaVo "v<int>-" tag.
        return new SimDeviceKind(
            version.PressurePad is PressurePadVersion08_BodiTrak_16By25
                or PressurePadVersion09_BodiTrak_16By27
                or PressurePadVersion13_BodiTrak_BT2_1632_500
                or PressurePadVersion16_BodiTrak_BT2_1625_500
                or PressurePadVersion18_BodiTrak_BT2_1625_500_710_455
                ? "BodiTrak"
                : "BrisaVo",
            modelTag);
    }
}
