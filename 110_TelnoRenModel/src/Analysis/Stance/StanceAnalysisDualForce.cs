/*
 * Converts one synchronized set of force-plate samples into a stance sample that holds a centre of
 * pressure for a front plate and a back plate. The overloads taking a sensor plate version and
 * device layout first resolve the two plates' settings by their layout ids and compute the global
 * rectangle. The overloads taking settings directly let a caller do that lookup once and reuse it
 * for every frame. Each overload picks the front and back samples by LayoutDeviceId, turns their
 * forces into global CoPs through CopForPlate, and wraps both with the sample time. When a plate's
 * sample is missing, the Try variants return null and the others throw.
 */
using UnitsNet;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Stance analysis using separate force plates (dual plate analysis).
/// Computes CoP for left and right plates independently.
/// </summary>
internal static class StanceAnalysisDualForce {
    /// <summary>
    /// Throws when either argument is null or either configured plate is absent from the layout.
    /// The missing-sample check is left to the settings-based overload, which also throws.
    /// </summary>
    public static IStanceSample StanceFromDualSample(
        SynchronizedForceSamples synchronizedForceSamples,
        [NotNull]
        IDualForceSensorPlateVersion sensorPlateVersion,
        [NotNull]
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded
    ) {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        // Find the two force plates in the device layout
        TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindDualForcePlates(deviceLayoutSetting.ForcePlates, sensorPlateVersion.LayoutFrontForcePlateId,
            sensorPlateVersion.LayoutBackForcePlateId,
            out ForcePlateSettings? frontForcePlateSettings,
            out ForcePlateSettings? backForcePlateSettings);

        // Both settings are required because each supplies the LayoutDeviceId used to pick that
        // plate's sample. The message reports which of the two lookups succeeded.
        if (frontForcePlateSettings is null || backForcePlateSettings is null) {
            throw new InvalidOperationException($"Force plate settings not found (front={frontForcePlateSettings is not null}, back={backForcePlateSettings is not null})");
        }

        // The rectangle spans all devices of this version, so its centre is the origin against
        // which every plate CoP is shifted.
        RectWithUnits globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);
        return StanceFromDualSample(synchronizedForceSamples, frontForcePlateSettings, backForcePlateSettings, globalRect, isLeftHanded);
    }

    /// <summary>
    /// A sample set lacking either plate gives null here rather than an exception. Plate settings
    /// missing from the layout still throw.
    /// </summary>
    public static IStanceSample? TryStanceFromDualSample(
        SynchronizedForceSamples synchronizedForceSamples,
        [NotNull]
        IDualForceSensorPlateVersion sensorPlateVersion,
        [NotNull]
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded
    ) {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindDualForcePlates(deviceLayoutSetting.ForcePlates, sensorPlateVersion.LayoutFrontForcePlateId,
            sensorPlateVersion.LayoutBackForcePlateId,
            out ForcePlateSettings? frontForcePlateSettings,
            out ForcePlateSettings? backForcePlateSettings);

        if (frontForcePlateSettings is null || backForcePlateSettings is null) {
            throw new InvalidOperationException($"Force plate settings not found (front={frontForcePlateSettings is not null}, back={backForcePlateSettings is not null})");
        }

        Guid frontLayoutDeviceId = frontForcePlateSettings.LayoutDeviceId;
        Guid backLayoutDeviceId = backForcePlateSettings.LayoutDeviceId;

        ForceSampleWithLayout frontSample = default;
        ForceSampleWithLayout backSample = default;
        bool hasFront = false;
        bool hasBack = false;

        // This is a linear scan over the samples. If an id occurs more than once, the last match
        // wins, and samples from other devices are ignored.
        for (int i = 0; i < synchronizedForceSamples.Count; i++) {
            ForceSampleWithLayout sample = synchronizedForceSamples[i];

            if (sample.LayoutDeviceId == frontLayoutDeviceId) {
                frontSample = sample;
                hasFront = true;
            } else if (sample.LayoutDeviceId == backLayoutDeviceId) {
                backSample = sample;
                hasBack = true;
            }
        }

        // Both plates must be present, so a frame in which one plate did not report is rejected
        // with null.
        if (!hasFront || !hasBack) {
            return null;
        }

        RectWithUnits globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);

        // A plate whose CoP cannot be computed gives null here without rejecting the frame, and
        // StanceSampleForce receives that null for the plate.
        Length2d? frontCop = CopForPlate(frontSample.Force, globalRect, frontSample.LayoutAnchor.Center);
        Length2d? backCop = CopForPlate(backSample.Force, globalRect, backSample.LayoutAnchor.Center);

        return new StanceSampleForce(
            synchronizedForceSamples.Time,
            frontCop,
            backCop,
            isLeftHanded);
    }

    /// <summary>
    /// In this overload the caller resolves the plates and the global rectangle once and reuses
    /// them for every frame, as the playback dual-plate loop does.
    /// </summary>
    public static IStanceSample? TryStanceFromDualSample(
        SynchronizedForceSamples synchronizedForceSamples,
        [NotNull]
        ForcePlateSettings frontPlate,
        [NotNull]
        ForcePlateSettings backPlate,
        RectWithUnits globalRect,
        bool isLeftHanded
    ) {
        Guid frontLayoutDeviceId = frontPlate.LayoutDeviceId;
        Guid backLayoutDeviceId = backPlate.LayoutDeviceId;

        ForceSampleWithLayout frontSample = default;
        ForceSampleWithLayout backSample = default;
        bool hasFront = false;
        bool hasBack = false;

        for (int i = 0; i < synchronizedForceSamples.Count; i++) {
            ForceSampleWithLayout sample = synchronizedForceSamples[i];

            if (sample.LayoutDeviceId == frontLayoutDeviceId) {
                frontSample = sample;
                hasFront = true;
            } else if (sample.LayoutDeviceId == backLayoutDeviceId) {
                backSample = sample;
                hasBack = true;
            }
        }

        if (!hasFront || !hasBack) {
            return null;
        }

        Length2d? frontCop = CopForPlate(frontSample.Force, globalRect, frontSample.LayoutAnchor.Center);
        Length2d? backCop = CopForPlate(backSample.Force, globalRect, backSample.LayoutAnchor.Center);

        return new StanceSampleForce(
            synchronizedForceSamples.Time,
            frontCop,
            backCop,
            isLeftHanded);
    }

    /// <summary>
    /// Matching works as in the Try overload, but a missing plate sample throws
    /// InvalidOperationException stating which side was found.
    /// </summary>
    public static IStanceSample StanceFromDualSample(
        SynchronizedForceSamples synchronizedForceSamples,
        [NotNull]
        ForcePlateSettings frontPlate,
        [NotNull]
        ForcePlateSettings backPlate,
        RectWithUnits globalRect,
        bool isLeftHanded
    ) {
        Guid frontLayoutDeviceId = frontPlate.LayoutDeviceId;
        Guid backLayoutDeviceId = backPlate.LayoutDeviceId;

        // Find force samples for each plate using LayoutDeviceId
        ForceSampleWithLayout frontSample = default;
        ForceSampleWithLayout backSample = default;
        bool hasFront = false;
        bool hasBack = false;

        for (int i = 0; i < synchronizedForceSamples.Count; i++) {
            ForceSampleWithLayout sample = synchronizedForceSamples[i];

            if (sample.LayoutDeviceId == frontLayoutDeviceId) {
                frontSample = sample;
                hasFront = true;
            } else if (sample.LayoutDeviceId == backLayoutDeviceId) {
                backSample = sample;
                hasBack = true;
            }
        }

        if (!hasFront || !hasBack) {
            throw new InvalidOperationException($"Force samples not found (front={hasFront}, back={hasBack})");
        }

        Length2d? frontCop = CopForPlate(frontSample.Force, globalRect, frontSample.LayoutAnchor.Center);
        Length2d? backCop = CopForPlate(backSample.Force, globalRect, backSample.LayoutAnchor.Center);

        // Create stance sample with forces for both plates
        return new StanceSampleForce(
            synchronizedForceSamples.Time,
            frontCop,
            backCop,
            isLeftHanded);
    }

    /// <summary>
    /// Calculates CoP in the global coordinate system.
    /// The ForceSampleWithLayout already contains the Force from its corresponding plate device,
    /// so we can directly use the sample without filtering by device ID again.
    /// </summary>
    private static Length2d? CopForPlate(ForceSample forceSample, RectWithUnits globalRect, Length2d anchor) {
        // A null result from CalculateCOP means no CoP is available for this plate, and it is
        // passed straight through.
        Length2d? localCop = forceSample.CalculateCOP(Length.Zero);

        if (localCop is null) {
            return null;
        }

        // Shifts the CoP from plate-local to global coordinates by adding the plate's anchor
        // centre and subtracting the global rectangle centre. For example, local (1, 2) cm with
        // anchor (20, 0) cm and global centre (10, 5) cm gives offset (10, -5) and a CoP of (11,
        // -3) cm.
        Length2d offset = -globalRect.Center + anchor;
        return localCop.Value + offset;
    }
}
