/*
 * Turns one plate's force samples into a view placed in the device layout's frame. The Create
 * overloads form a chain. The ForceDataWithId and ForceData forms unwrap the data and its
 * rotation, the string form parses the layout id, and the raw-sample form converts samples with
 * the plate version's metadata. The last form does the work: it finds the layout plate, rotates by
 * the data's own rotation, applies tilt compensation, rotates by layout plus plate orientation,
 * then computes the global rectangle. Missing data returns null; missing ForcePlate metadata
 * returns null, except in the raw-sample form, which throws.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using MelraLin.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.Model.Analysis.DataViews;
public sealed class ForcePlateView : IForcePlateView
{
    /// <summary>
    /// Throws on null frames or a default device id; the plate settings may be null, because Create
    /// passes its layout lookup result through unchanged when no plate matches.
    /// </summary>
    public ForcePlateView(
        IReadOnlyList<ForceSample> frames,
        ForcePlateSettings deviceLayoutSetting,
        ForcePlateIdentifier deviceId,
        Guid layoutDeviceId,
        string layoutName,
        RectWithUnits totalAreaRect,
        bool isLeftHanded = false)
    {
        Data = frames ?? throw new ArgumentNullException(nameof(frames));
        DeviceLayoutSetting = deviceLayoutSetting;
        if (deviceId.IsDefault())
        {
            throw new ArgumentException("deviceId id is default/null", nameof(deviceId));
        }
        DeviceId = deviceId;
        LayoutDeviceId = layoutDeviceId;
        LayoutName = layoutName;
        TotalAreaRect = totalAreaRect;
        IsLeftHanded = isLeftHanded;
    }

    [Required]
    [MinLength(1)]
    public IReadOnlyList<ForceSample> Data { get; }

    /// <inheritdoc />
    public ForcePlateSettings DeviceLayoutSetting { get; }

    /// <summary>
    ///     The collect Device ID
    /// </summary>
    public ForcePlateIdentifier DeviceId { get; }

    /// <summary>
    ///     Whether or not the player was standing left-to-right (e.g. "Lefty")
    /// </summary>
    public bool IsLeftHanded { get; }
    /// <summary>
    /// An empty layout name (Create sets it when no layout plate matched) or the combined-plate
    /// name gives ForcePlate; any other name, including a real layout plate's name, gives
    /// Undefined.
    /// </summary>
    public BodyMeasurementTypeEnum BodyMeasurementType
    {
        get
        {
            if (string.IsNullOrEmpty(LayoutName))
            {
                return BodyMeasurementTypeEnum.ForcePlate;
            }
            if (LayoutName == CombinedForcePlateView.CombinedPlateName)
            {
                return BodyMeasurementTypeEnum.ForcePlate;
            }
            return BodyMeasurementTypeEnum.Undefined;
        }
    }

    /// <summary>
    /// The device layout deviceId
    /// </summary>
    public Guid LayoutDeviceId { get; }

    /// <summary>
    ///     The name of the device in the device configuration (device layout)
    /// </summary>
    public string LayoutName { get; }

    /// <inheritdoc />
    public RectWithUnits TotalAreaRect { get; }

    public static IForcePlateView? Create(ForceDataWithId? fpData, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion, bool isLeftHanded)
    {
        if (fpData == null)
        {
            return null;
        }
        return Create(fpData.Data, fpData.DeviceId, fpData.LayoutId, deviceLayoutSetting, sensorPlateVersion, isLeftHanded);
    }

    public static IForcePlateView? Create(ForceData? fpData, ForcePlateIdentifier fpId, string layoutDeviceIdString, DeviceLayoutSetting deviceLayoutSetting, ISensorPlateVersion sensorPlateVersion, bool isLeftHanded)
    {
        if (fpData == null)
        {
            return null;
        }

        if (sensorPlateVersion.ForcePlate == null)
        {
            return null;
        }

        // The stored frames and rotation go on with the string layout id to the overload that
        // parses it.
        return Create(fpData.GetFrames(), fpData.RotationCcw!, fpId, layoutDeviceIdString, deviceLayoutSetting, sensorPlateVersion, isLeftHanded);
    }

    public static IForcePlateView? Create(
        IReadOnlyList<RawForceSample> rawForceSamples,
        Angle fpDataRotationCcw,
        ForcePlateIdentifier fpId,
        string layoutDeviceIdString,
        DeviceLayoutSetting deviceLayoutSetting,
        ISensorPlateVersion sensorPlateVersion,
        bool isLeftHanded)
    {

        // An id that is not a valid Guid, such as an empty string, becomes Guid.Empty instead of
        // failing; the plate lookup then decides what that matches.
        var layoutDeviceId = Guid.TryParse(layoutDeviceIdString, out var idParsed) ? idParsed : Guid.Empty;

        return Create(rawForceSamples, fpDataRotationCcw, fpId, layoutDeviceId, deviceLayoutSetting, sensorPlateVersion, isLeftHanded);
    }

    public static IForcePlateView? Create(
        IReadOnlyList<ForceSample> forceSamples,
        Angle fpDataRotationCcw,
        ForcePlateIdentifier fpId,
        Guid layoutDeviceId,
        DeviceLayoutSetting deviceLayoutSetting,
        ISensorPlateVersion sensorPlateVersion,
        bool isLeftHanded)
    {
        if (forceSamples == null)
        {
            return null;
        }

        // fp is null when no layout plate has this id; the steps below then use zero orientation,
        // an empty name and a null plate setting.
        var fp = TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindForcePlate(deviceLayoutSetting.ForcePlates, layoutDeviceId);

        var fpAngle = fpDataRotationCcw;
        // Example: a layout rotation of 90° and a plate orientation of 180° give 270°; with no
        // matching plate it is just 90°.
        var layoutAngle = deviceLayoutSetting.Rotation + (fp?.Orientation.Value ?? Angle.Zero);

        // The order is data rotation, then tilt compensation, then layout rotation, so the tilt is
        // applied to samples that are already in the plate's corrected frame.
        forceSamples = ForcePlateHelper.Rotate(forceSamples, fpAngle);
        if (forceSamples == null)
        {
            return null;
        }

        // A zero tilt skips the per-sample pass; otherwise a new list replaces the samples.
        var tiltAngle = ResolveTiltAngle(deviceLayoutSetting, layoutDeviceId);
        if (tiltAngle.Radians != 0)
        {
            forceSamples = forceSamples.Select(s => ForcePlateTiltCompensation.ApplyTiltCompensation(s, tiltAngle)).ToList();
        }

        forceSamples = ForcePlateHelper.Rotate(forceSamples, layoutAngle);

        var layoutDeviceName = fp?.Name ?? string.Empty;

        var rectGlobal = deviceLayoutSetting.GetRectGlobalForce(sensorPlateVersion, fp);

        return new ForcePlateView(forceSamples, fp, fpId, layoutDeviceId, layoutDeviceName, rectGlobal, isLeftHanded);
    }

    public static IForcePlateView? Create(
    IReadOnlyList<RawForceSample>? rawForceSamples,
    Angle fpDataRotationCcw,
    ForcePlateIdentifier fpId,
    Guid layoutDeviceId,
    DeviceLayoutSetting deviceLayoutSetting,
    ISensorPlateVersion sensorPlateVersion,
    bool isLeftHanded)
    {
        if (rawForceSamples == null)
        {
            return null;
        }
        // Unlike the ForceData overload, missing metadata here throws instead of returning null.
        if (sensorPlateVersion.ForcePlate == null)
        {
            throw new ArgumentException("SensorPlateVersion.ForcePlate == null").AddData(sensorPlateVersion, nameof(sensorPlateVersion));
        }

        var forceSamples = rawForceSamples.TryGetForceSamples(sensorPlateVersion.ForcePlate);

        return Create(forceSamples, fpDataRotationCcw, fpId, layoutDeviceId, deviceLayoutSetting, sensorPlateVersion, isLeftHanded);
    }

    /// <summary>
    /// Tilt angles are read by the plate's position in ForcePlates, so TiltAngles must follow the
    /// same order. Example: with two plates and a TiltAngles array of length 1, the second plate
    /// gets Angle.Zero. A missing array or an unfound plate (negative index) also gives zero.
    /// </summary>
    private static Angle ResolveTiltAngle(DeviceLayoutSetting layout, Guid layoutDeviceId)
    {
        if (layout.TiltAngles == null)
        {
            return Angle.Zero;
        }

        var index = TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindForcePlateIndex(layout.ForcePlates, layoutDeviceId);
        if (index < 0 || index >= layout.TiltAngles.Length)
        {
            return Angle.Zero;
        }

        return layout.TiltAngles[index];
    }
}
