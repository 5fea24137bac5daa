/*
 * Computes rectangles, with units, for force plates and pressure pads on a device layout. Local
 * rectangles come from each device's Anchor and Orientation and the layout's plate or pad
 * geometry; global ones then apply the layout's Rotation. The public global methods call the
 * private local ones, which dispatch on the settings type to GetRectLocalForce or
 * GetRectLocalPressure, and both feed GetRect, which shifts an anchor by an offset. Dual pressure
 * pad layouts give one rectangle per half, and several devices can be merged into one bounding
 * rectangle. The helpers at the top find force plate settings by layout device id with linear
 * scans.
 */
using DynamicData;
using MelraLin.Collect;
using MelraLin.Collect.Core.ForcePlate.Layout;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.BrisaVo;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities.Geometry;
using UnitsNet;

namespace TelnoRen.Model.Hardware;

public static class DeviceLayoutExtensions
{
    /// <summary>
    /// Returns the index of the first plate whose LayoutDeviceId matches, or -1 when none does,
    /// including for an empty list.
    /// </summary>
    public static int FindForcePlateIndex(List<ForcePlateSettings> plates, Guid layoutDeviceId)
    {
        for (var i = 0; i < plates.Count; i++)
        {
            if (plates[i].LayoutDeviceId == layoutDeviceId)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Uses the same linear scan as FindForcePlateIndex but returns the first matching settings
    /// object, or null if there is none.
    /// </summary>
    public static ForcePlateSettings? FindForcePlate(List<ForcePlateSettings> plates, Guid layoutDeviceId)
    {
        for (var i = 0; i < plates.Count; i++)
        {
            if (plates[i].LayoutDeviceId == layoutDeviceId)
                return plates[i];
        }
        return null;
    }

    public static void FindDualForcePlates(List<ForcePlateSettings> plates, Guid frontId, Guid backId,
        out ForcePlateSettings? frontPlate, out ForcePlateSettings? backPlate)
    {
        // Both outputs start as null, so an id missing from the list leaves its output null
        // instead of unassigned.
        frontPlate = null;
        backPlate = null;
        // There is no early exit, so with duplicate ids the last matching plate wins. Because of
        // the else-if, when frontId equals backId only frontPlate is set.
        for (var i = 0; i < plates.Count; i++)
        {
            var plate = plates[i];
            if (plate.LayoutDeviceId == frontId)
                frontPlate = plate;
            else if (plate.LayoutDeviceId == backId)
                backPlate = plate;
        }
    }

    public static ForcePlateSettings?[] FindNForcePlates(List<ForcePlateSettings> plates,
        IReadOnlyList<Guid> plateIds)
    {
        // There is one slot per requested id, in plateIds order; a slot whose id never matches
        // stays null.
        var result = new ForcePlateSettings?[plateIds.Count];
        for (var i = 0; i < plates.Count; i++)
        {
            for (var j = 0; j < plateIds.Count; j++)
            {
                // The break sends each plate to the first slot with its id, so a repeated id in
                // plateIds fills only its first slot. A later plate with the same LayoutDeviceId
                // overwrites an earlier one, and the cost is plates times ids.
                if (plates[i].LayoutDeviceId == plateIds[j])
                {
                    result[j] = plates[i];
                    break;
                }
            }
        }
        return result;
    }

    public static RectWithUnits GetRect(Length2d anchor, Length2d size, Length2d offset = default)
    {
        // The anchor is shifted by the offset, and the offset is also stored: anchor (10, 0) with
        // offset (2, 3) gives anchor (12, 3) and offset (2, 3).
        return new(anchor + offset, size, offset);
    }

    private static RectWithUnits GetRectLocal(
        this DeviceSettings deviceSettings,
        ISensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting)
    {
        // Pressure pads always use their sensitive area here, and a dual pad layout still gives
        // one rectangle. Any other settings type throws, with the settings attached through
        // AddData.
        return deviceSettings switch
        {
            ForcePlateSettings forcePlateSettings => forcePlateSettings.GetRectLocalForce(sensorPlateVersion,
                deviceLayoutSetting.ForcePlateLayout),
            PressurePadSettings pressurePadSettings => pressurePadSettings.GetRectLocalPressure(
                deviceLayoutSetting.PressurePadLayout, true),
            _ => throw new ArgumentOutOfRangeException(nameof(DeviceSettings), "This type of device settings is not supported")
                .AddData(deviceSettings, nameof(deviceSettings))
        };
    }

    private static IEnumerable<RectWithUnits> GetRectsLocalAllDevices(
        this IEnumerable<DeviceSettings> deviceSettings,
        ISensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting,
        bool sensitiveAreaOnly)
    {
        // SelectMany is lazy, so the unsupported-type exception comes up while the result is
        // enumerated, not when this method returns.
        return deviceSettings.SelectMany(deviceSetting =>
        {
            switch (deviceSetting)
            {
                case ForcePlateSettings forcePlateSettings:
                    return [forcePlateSettings.GetRectLocalForce(sensorPlateVersion, deviceLayoutSetting.ForcePlateLayout)];

                case PressurePadSettings pressurePadSettings:
                    // A dual pad layout gives two rectangles for this one device, left then right;
                    // any other layout gives one.
                    if (deviceLayoutSetting.PressurePadLayout is IDualPressurePadLayout combinedLayout)
                        return pressurePadSettings.GetRectsLocalForCombinedPressurePad(
                            combinedLayout,
                            sensitiveAreaOnly);
                    return [pressurePadSettings.GetRectLocalPressure(
                        deviceLayoutSetting.PressurePadLayout,
                        sensitiveAreaOnly)];

                default:
                    throw new ArgumentOutOfRangeException(nameof(DeviceSettings), "This type of device settings is not supported")
                        .AddData(deviceSetting, nameof(deviceSetting));
            }
        });
    }

    private static IEnumerable<RectWithUnits> GetRectsLocalForCombinedPressurePad(this PressurePadSettings pressurePadSettings,
        IDualPressurePadLayout pressurePadLayout,
        bool sensitiveAreaOnly)
    {
        // The flag picks the sensitive area or the total sensor area for both halves alike.
        var leftRect = sensitiveAreaOnly ? pressurePadLayout.LeftPadSensitiveAreaRect : pressurePadLayout.LeftSensorTotalAreaRect;
        var rightRect = sensitiveAreaOnly ? pressurePadLayout.RightPadSensitiveAreaRect : pressurePadLayout.RightSensorTotalAreaRect;
        // The centre and size of each half are rotated by the pad's Orientation, and each anchor
        // is the layout rectangle's centre after that rotation.
        return
        [
            GetRect(
                anchor: leftRect.Center.Rotate(pressurePadSettings.Orientation),
                size: leftRect.Dimensions.Rotate(pressurePadSettings.Orientation)),
            GetRect(
                anchor: rightRect.Center.Rotate(pressurePadSettings.Orientation),
                size: rightRect.Dimensions.Rotate(pressurePadSettings.Orientation))
        ];
    }

    public static RectWithUnits GetRectLocalForce(this ForcePlateSettings? forcePlateSettings,
        ISensorPlateVersion sensorPlateVersion,
        IForcePlateLayout forcePlateLayout)
    {
        // The layout must be non-null even when forcePlateSettings is null, because this check
        // runs before the null-settings branch.
        ArgumentNullException.ThrowIfNull(forcePlateLayout, nameof(forcePlateLayout));
        if (forcePlateSettings is null)
        {
            // With no settings the rectangle sits at the origin, unrotated, and its size comes
            // from the sensor plate version's own force plate, not from the layout.
            return new RectWithUnits(
                anchor: Length2d.Zero,
                size: sensorPlateVersion.ForcePlate.TotalArea);
        }

        // Arms are tried in order, so a version matching both DualForceSensorPlateVersion and
        // IMultiForceSensorPlateVersion takes the dual arm. In the dual case, the plate whose id
        // equals LayoutBackForcePlateId gets the right sensor rectangle's dimensions and any other
        // plate gets the left. Every arm anchors at the plate's Anchor and rotates only the size,
        // and layouts of another shape fall back to TotalArea.
        return sensorPlateVersion switch
        {
            DualForceSensorPlateVersion dualSensorPlateVersion =>
                forcePlateLayout switch
                {
                    IDualForcePlateLayout dualForcePlateLayout =>
                        GetRect(
                            anchor: forcePlateSettings.Anchor,
                            size: (forcePlateSettings.LayoutDeviceId == dualSensorPlateVersion.LayoutBackForcePlateId
                                ? dualForcePlateLayout.RightSensorTotalAreaRect
                                : dualForcePlateLayout.LeftSensorTotalAreaRect).Dimensions.Rotate(
                                    forcePlateSettings.Orientation)),

                    _ => GetRect(
                        anchor: forcePlateSettings.Anchor,
                        size: forcePlateLayout.TotalArea.Rotate(forcePlateSettings.Orientation))
                },

            IMultiForceSensorPlateVersion multiSensorPlateVersion =>
                forcePlateLayout switch
                {
                    TripleForcePlateLayout tripleForcePlateLayout =>
                        GetRect(
                            anchor: forcePlateSettings.Anchor,
                            size: GetSensorTotalAreaDimensionsForTripleLayout(forcePlateSettings, multiSensorPlateVersion, tripleForcePlateLayout)
                                .Rotate(forcePlateSettings.Orientation)),

                    _ => GetRect(
                        anchor: forcePlateSettings.Anchor,
                        size: forcePlateLayout.TotalArea.Rotate(forcePlateSettings.Orientation))
                },

            _ => GetRect(
                anchor: forcePlateSettings.Anchor,
                size: forcePlateLayout.TotalArea.Rotate(forcePlateSettings.Orientation)),
        };
    }

    /// <summary>
    /// Maps a plate to its slot in the triple layout by the position of its id in the version's
    /// ForcePlates list.
    /// </summary>
    private static Length2d GetSensorTotalAreaDimensionsForTripleLayout(
        ForcePlateSettings forcePlateSettings,
        IMultiForceSensorPlateVersion multiSensorPlateVersion,
        TripleForcePlateLayout tripleForcePlateLayout)
    {
        int deviceIndex = -1;
        for (var i = 0; i < multiSensorPlateVersion.ForcePlates.Count; i++)
        {
            // The first match wins, so duplicate ids in the version resolve to the lowest index.
            if (multiSensorPlateVersion.ForcePlates[i].LayoutDeviceId == forcePlateSettings.LayoutDeviceId)
            {
                deviceIndex = i;
                break;
            }
        }
        // A plate found at index 1, with three rectangles in the layout, gets
        // SensorTotalAreaRects[1].Dimensions. If the plate is not in the version (index -1), or
        // the layout has only one rectangle, the whole TotalArea is used.
        if (deviceIndex < 0 || deviceIndex >= tripleForcePlateLayout.SensorTotalAreaRects.Count)
        {
            return tripleForcePlateLayout.TotalArea;
        }
        return tripleForcePlateLayout.SensorTotalAreaRects[deviceIndex].Dimensions; 
    }

    private static RectWithUnits GetRectLocalAllDevices(
        this IEnumerable<DeviceSettings> deviceSettings,
        ISensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting)
    {
        // Each device's local rectangle is reduced to its corner points, and the smallest
        // axis-aligned box around all of those points gives the combined extent. Pressure pads add
        // their sensitive area through GetRectLocal.
        var aabb = deviceSettings
            .Select(v => v.GetRectLocal(sensorPlateVersion, deviceLayoutSetting))
            .SelectMany(v => v.Points)
            .GetMinAABB();

        // The box comes back with its centre as the anchor and a default offset.
        return new(
            anchor: aabb.Center,
            size: aabb.Size,
            offset: default);
    }

    public static RectWithUnits GetRectLocalPressure(this PressurePadSettings? pressurePadSettings,
        IPressurePadLayout pressurePadLayout,
        bool sensitiveAreaOnly)
    {
        ArgumentNullException.ThrowIfNull(pressurePadLayout, nameof(pressurePadLayout));
        // Sensitive mode uses the sensitive rectangle's size and centre; total mode uses the full
        // area centred on the pad origin (zero).
        var rect = sensitiveAreaOnly ? pressurePadLayout.SensitiveAreaRect.Dimensions : pressurePadLayout.TotalArea;
        var center = sensitiveAreaOnly ? pressurePadLayout.SensitiveAreaRect.Center : Length2d.Zero;
        if (pressurePadSettings is null)
        {
            // Without settings nothing is rotated, and the centre is stored as both anchor and
            // offset directly, not through GetRect, so it is not added twice.
            return new(
                anchor: center,
                size: rect,
                offset: center);
        }

        // The local centre turns with the pad, so the offset is rotated by the same Orientation as
        // the size.
        var offset = center.Rotate(pressurePadSettings.Orientation);

        // GetRect adds the offset to Anchor. With an orientation that leaves vectors unchanged,
        // Anchor (5, 5) and a sensitive centre at (1, 0) give anchor (6, 5) and offset (1, 0).
        return GetRect(
            anchor: pressurePadSettings.Anchor,
            size: rect.Rotate(pressurePadSettings.Orientation),
            offset: offset);
    }

    public static RectWithUnits GetRectLocalForCombinedPressurePad(this PressurePadSettings? pressurePadSettings,
        DualPressurePadLayout pressurePadLayout,
        PressurePadIdentifier combinedDeviceIdentifier,
        PressurePadIdentifier subDeviceIdentifier)
    {
        BrisaVoFirmwareIdentifierParser.TrySplitMultiDeviceIdentifier(combinedDeviceIdentifier, out var multiDeviceIdentifiers);
        // The position in the split identifier list picks the half: index 0 gives the left sensor
        // rectangle and 1 the right. Any other index, including -1 for an identifier not in the
        // list, throws ArgumentException. The centre and size are both rotated by the pad's
        // Orientation.
        return multiDeviceIdentifiers.IndexOf(subDeviceIdentifier) switch
        {
            0 => GetRect(
                anchor: pressurePadLayout.LeftSensorTotalAreaRect.Center.Rotate(pressurePadSettings.Orientation),
                size: pressurePadLayout.LeftSensorTotalAreaRect.Dimensions.Rotate(pressurePadSettings.Orientation)),

            1 => GetRect(
                anchor: pressurePadLayout.RightSensorTotalAreaRect.Center.Rotate(pressurePadSettings.Orientation),
                size: pressurePadLayout.RightSensorTotalAreaRect.Dimensions.Rotate(pressurePadSettings.Orientation)),

            _ => throw new ArgumentException("We not support setups with more than two pressure pads")
        };
    }

    /// <summary>
    /// Merges every layout device into one local bounding rectangle, then rotates it with
    /// RectWithUnits.Rotate by the layout's Rotation. The single-device methods go through
    /// TransformToGlobalLayoutSystem instead.
    /// </summary>
    public static RectWithUnits GetRectGlobalAllDevices(this DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion)
    {
        return deviceLayoutSetting.AllLayoutDevices
            .GetRectLocalAllDevices(sensorPlateVersion, deviceLayoutSetting)
            .Rotate(deviceLayoutSetting.Rotation);
    }

    /// <summary>
    /// In this per-device variant, a dual pressure pad layout gives two rectangles, and each
    /// rectangle is rotated by the layout's Rotation. The sequence is deferred, so it is computed
    /// again on each enumeration.
    /// </summary>
    public static IEnumerable<RectWithUnits> GetRectsGlobalAllDevices(this DeviceLayoutSetting deviceLayoutSetting,
        ISensorPlateVersion sensorPlateVersion,
        bool sensitiveAreaOnly)
    {
        return deviceLayoutSetting.AllLayoutDevices
            .GetRectsLocalAllDevices(sensorPlateVersion, deviceLayoutSetting, sensitiveAreaOnly)
            .Select(rect => rect.Rotate(deviceLayoutSetting.Rotation));
    }

    public static RectWithUnits GetRectGlobalForce(this DeviceLayoutSetting deviceLayoutSetting,
        ISensorPlateVersion sensorPlateVersion,
        ForcePlateSettings? forcePlateSettings)
    {
        // A null forcePlateSettings gives the origin rectangle from GetRectLocalForce, which is
        // then transformed like any other.
        RectWithUnits deviceRectLocal = forcePlateSettings.GetRectLocalForce(sensorPlateVersion,
            deviceLayoutSetting.ForcePlateLayout);

        return TransformToGlobalLayoutSystem(deviceLayoutSetting, deviceRectLocal);
    }

    public static RectWithUnits GetRectGlobalPressure(this DeviceLayoutSetting deviceLayoutSetting,
        PressurePadSettings? pressurePadSettings,
        bool sensitiveAreaOnly)
    {
        // Any pad layout counts as a single pad here, so a dual layout gives one rectangle.
        RectWithUnits deviceRectLocal = pressurePadSettings.GetRectLocalPressure(
            deviceLayoutSetting.PressurePadLayout, sensitiveAreaOnly: sensitiveAreaOnly);

        return TransformToGlobalLayoutSystem(deviceLayoutSetting, deviceRectLocal);
    }

    private static RectWithUnits TransformToGlobalLayoutSystem(DeviceLayoutSetting deviceLayoutSetting, RectWithUnits deviceRectLocal)
    {
        // First the rectangle turns about its own centre, which changes its orientation without
        // moving that centre.
        RectWithUnits rectangle = deviceRectLocal.RotateAround(deviceRectLocal.Center, deviceLayoutSetting.Rotation);

        // Then that centre is rotated about the origin by the same Rotation, and the result goes
        // to Move. Without the first step the rectangle keeps its old orientation, and without
        // this step it keeps its old position.
        Length2d translation = rectangle.Center.Rotate(deviceLayoutSetting.Rotation);

        RectWithUnits deviceRectGlobal = rectangle.Move(translation);

        return deviceRectGlobal;
    }
}
