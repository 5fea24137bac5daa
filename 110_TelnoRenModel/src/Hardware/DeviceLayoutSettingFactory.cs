/*
 * Builds and adjusts DeviceLayoutSetting objects that say where force plates and pressure pads sit
 * for a sensor plate version, and stamps station device identifiers onto them. Create dispatches
 * on the version type. Two-plate versions get back and front force plate rows whose anchors come
 * from plate sizes, gap and anchor type. Versions with three or more plates get one back row and
 * front rows. Anything else goes through OnDefault, which writes at most one force plate row and
 * one pressure pad row. Layout geometry comes from DeviceLayoutService.GetLayoutInfo for the
 * chosen layout name, Update re-applies a custom gap to an existing setting, and
 * StampSlotIdentifiers replaces the placeholder identifiers written at creation.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Hardware.DeviceLayout;
using TelnoRen.Model.Hardware.ForcePlate;
using TelnoRen.Model.Interfaces.Station;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;


namespace TelnoRen.Model.Hardware;

public static class DeviceLayoutSettingFactory {

    public static DeviceLayoutSetting Create(ISensorPlateVersion sensorPlateVersion,
        SportEnum sport = SportEnum.Golf, Length? customGap = null, string? layoutName = null) {
        // The dual-plate case is tested first, so a version matching it never reaches the
        // multi-plate case. A multi-plate version with fewer than three plates falls through to
        // OnDefault.
        switch (sensorPlateVersion) {
            // two force plates
            case IDualForceSensorPlateVersion dualForceSensorPlateVersion:
                return CreateDualPlateDeviceLayout(dualForceSensorPlateVersion, sport, layoutName, customGap);

            // three or more force plates
            case IMultiForceSensorPlateVersion multiForceSensorPlateVersion
                when multiForceSensorPlateVersion.ForcePlates.Count >= 3:
                return CreateMultiPlateDeviceLayout(multiForceSensorPlateVersion, sport, layoutName);

            default:
                return OnDefault(sensorPlateVersion, customGap);
        }
    }

    /// <summary>
    /// Resolves the version number through SensorPlateVersions and builds with the defaults: Golf,
    /// no custom gap, and the first listed layout.
    /// </summary>
    public static DeviceLayoutSetting Create(int sensorPlateVersion) =>
        Create(sensorPlateVersion: SensorPlateVersions.GetFromVersionNumber(sensorPlateVersion));

    /// <summary>
    /// Mutates the setting in place and keeps its existing plate and pad rows. It refreshes gap and
    /// position, then the pad layout, then the plate layout. For dual-plate versions it then
    /// recomputes anchors, so the new gap also moves the plates. With a null customGap the gap and
    /// position are left as they were.
    /// </summary>
    public static void Update(this DeviceLayoutSetting setting, ISensorPlateVersion sensorPlateVersion, Length? customGap) {
        if (customGap.HasValue && sensorPlateVersion is IDualSensorWithCustomGap dualSensorWithCustomGap) {
            setting.Gap = customGap.Value;
            setting.Position = dualSensorWithCustomGap.GetPlatePosition(customGap);
        }

        if (sensorPlateVersion.PressurePad != null)
            setting.PressurePadLayout = PressurePadLayoutFactory.Create(sensorPlateVersion.PressurePad, customGap);

        if (sensorPlateVersion.ForcePlate != null) {
            setting.ForcePlateLayout = ForcePlateLayoutFactory.Create(sensorPlateVersion, customGap);

            if (sensorPlateVersion is IDualForceSensorPlateVersion dualForceSensorPlateVersion)
                setting.UpdateAnchor(dualForceSensorPlateVersion, customGap);
        }
    }

    /// <summary>
    /// Recovers the layout name from the entry whose value equals the setting's DeviceLayoutId,
    /// regenerates the dual rows with Golf as the sport, and copies only their Anchor onto rows
    /// with the same LayoutDeviceId. The sport affects only the generated names, which are
    /// discarded. Rows with no counterpart keep their anchor.
    /// </summary>
    private static void UpdateAnchor(this DeviceLayoutSetting setting, IDualForceSensorPlateVersion dualForceSensorPlateVersion, Length? customGap) {
        var layoutName = dualForceSensorPlateVersion.LayoutDeviceIds.FirstOrDefault(v => v.Equals(setting.DeviceLayoutId)).Name;
        var layoutInfo = DeviceLayoutService.GetLayoutInfo(sensorPlateVersion: dualForceSensorPlateVersion.Version, layoutName: layoutName);
        var factoryPlateSettings = CreateTwoForcePlatesBackFront(dualForceSensorPlateVersion, layoutInfo, customGap, SportEnum.Golf);
        foreach (var factoryPlateSetting in factoryPlateSettings) {
            var v = setting.ForcePlates.FirstOrDefault(v => v.LayoutDeviceId.Equals(factoryPlateSetting.LayoutDeviceId));
            if (v is not null) v.Anchor = factoryPlateSetting.Anchor;
        }
    }

    /// <summary>
    /// Fallback layout with zero rotation and the version's first layout id. Force plate and
    /// pressure pad rows carry an empty address and a "NotSet" identifier until
    /// StampSlotIdentifiers fills them in.
    /// </summary>
    private static DeviceLayoutSetting OnDefault(ISensorPlateVersion sensorPlateVersion, Length? customGap
    ) {
        var setting = new DeviceLayoutSetting { Rotation = 0D.Degrees() };
        var layoutWithId = sensorPlateVersion.GetDeviceLayoutIds().FirstOrDefault();

        setting.DeviceLayoutId = layoutWithId.ID;
        setting.Name = sensorPlateVersion.Name;
        setting.Version = 6;

        // The gap is applied only when a custom gap is given and the version supports one.
        // Otherwise Gap and Position keep their defaults.
        if (customGap.HasValue && sensorPlateVersion is IDualSensorWithCustomGap dualSensorWithCustomGap) {
            setting.Gap = customGap.Value;
            setting.Position = dualSensorWithCustomGap.GetPlatePosition(customGap);
        }

        if (sensorPlateVersion.PressurePad != null)
        {
            setting.PressurePadLayout = PressurePadLayoutFactory.Create(sensorPlateVersion.PressurePad, customGap);

            setting.PressurePads = new() {
                new PressurePadSettings {
                    DeviceType = sensorPlateVersion.PressurePad.MeasurementDeviceType,
                    Address = new(String.Empty, sensorPlateVersion.PressurePad.MeasurementDeviceType),
                    Identifier = new("PressurePadIdentifier-NotSet", sensorPlateVersion.PressurePad.MeasurementDeviceType),
                    LayoutDeviceId = sensorPlateVersion.GetDeviceLayoutIdForPressureDevice()
                }
            };
        }

        if (sensorPlateVersion.ForcePlate != null) {
            setting.ForcePlateLayout = ForcePlateLayoutFactory.Create(sensorPlateVersion, customGap);

            setting.ForcePlates = new() {
                new ForcePlateSettings {
                    DeviceType = sensorPlateVersion.ForcePlate.MeasurementDeviceType,
                    Address = new(String.Empty, sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                    Identifier = new( "ForcePlateIdentifier-NotSet", sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                    LayoutDeviceId = sensorPlateVersion.GetDeviceLayoutIdForForceDevice()
                }
            };
        }

        return setting;
    }

    /// <summary>
    /// Builds the single pressure-pad row for dual layouts, centered at zero with the caller's
    /// anchor and orientation. CreateDualPlateDeviceLayout passes Length2d.Zero as the anchor.
    /// </summary>
    private static List<PressurePadSettings> CreatePressurePad(ISensorPlateWithPressure sensorPlateVersion, Angle orientation,
        Length2d anchor) {
        var version = sensorPlateVersion.PressurePad;
        return new() {
            new PressurePadSettings {
                DeviceType = PressurePadDeviceType.Tekscan,
                Address = new(String.Empty, version.MeasurementDeviceType),
                Identifier = new("PressurePadIdentifier-NotSet", version.MeasurementDeviceType),
                LayoutDeviceId = sensorPlateVersion.LayoutPressurePadId,
                CenterPosition = (Length2d)Length2d.Zero,

                Anchor = anchor,
                Orientation = orientation
            }
        };
    }

    /// <summary>
    /// Returns exactly two rows, back first then front, each with a sport-specific display name, a
    /// zero center, the layout's orientation for that plate and the version's layout id for that
    /// plate. The anchors are the only values that depend on the gap.
    /// </summary>
    private static List<ForcePlateSettings> CreateTwoForcePlatesBackFront(IDualForceSensorPlateVersion sensorPlateVersion,
        LayoutInfo layoutInfo, Length? customGap, SportEnum sport) {
        var friendlyForceBackName = GraphEntryTitleHelper.GetForcePlateBackName(sport);
        var friendlyForceFrontName = GraphEntryTitleHelper.GetForcePlateFrontName(sport);

        var (frontAnchor, backAnchor) = GetAnchorsFromType(sensorPlateVersion, layoutInfo, customGap);

        return new() {
            new(friendlyForceBackName) {
                DeviceType = sensorPlateVersion.ForcePlate.MeasurementDeviceType,
                Address = new(String.Empty, sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                Identifier = new ("ForcePlateIdentifier-NotSet", sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                CenterPosition = (Length2d)Length2d.Zero,

                Anchor = backAnchor,
                Orientation = layoutInfo.OrientationForceBack,
                LayoutDeviceId = sensorPlateVersion.LayoutBackForcePlateId
            },
            new(friendlyForceFrontName) {
                DeviceType = sensorPlateVersion.ForcePlate.MeasurementDeviceType,
                Address = new(String.Empty, sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                Identifier = new("ForcePlateIdentifier-NotSet", sensorPlateVersion.ForcePlate.MeasurementDeviceType),
                CenterPosition = (Length2d)Length2d.Zero,

                Anchor = frontAnchor,
                Orientation = layoutInfo.OrientationForceFront,
                LayoutDeviceId = sensorPlateVersion.LayoutFrontForcePlateId
            }
        };
    }
    /// <summary>
    /// The layout is chosen by name or defaults to the first one. Its LayoutInfo then drives
    /// rotation, orientations and anchors, and the front plate is recorded as the layout origin.
    /// </summary>
    private static DeviceLayoutSetting CreateDualPlateDeviceLayout(IDualForceSensorPlateVersion sensorPlateVersion, SportEnum sport, string? layoutName, Length? customGap) {
        var deviceLayoutWithName = SelectLayout(sensorPlateVersion, layoutName);
        var layoutInfo = DeviceLayoutService.GetLayoutInfo(sensorPlateVersion: sensorPlateVersion.Version, layoutName: deviceLayoutWithName.Name);

        // Override sport for specific sensor plate versions
        if (deviceLayoutWithName.Name?.StartsWith("Softball", StringComparison.OrdinalIgnoreCase) == true)
            sport = SportEnum.Softball;
        else if (sensorPlateVersion is BaseballSensorPlateVersion)
            sport = SportEnum.Baseball;

        var settings = CreateTwoForcePlatesBackFront(sensorPlateVersion, layoutInfo, customGap, sport);

        var layoutSetting = new DeviceLayoutSetting {
            ForcePlateLayout = ForcePlateLayoutFactory.Create(sensorPlateVersion, customGap),
            Rotation = layoutInfo.Rotation, // angle 0 is in the + x direction according to UnitsNet specs
            ForcePlates = settings,
            DeviceLayoutId = deviceLayoutWithName.ID,
            PlateLayoutOrigin = sensorPlateVersion.LayoutFrontForcePlateId,
            Name = $"{sensorPlateVersion.Name} {deviceLayoutWithName.Name} layout",
            Version = 6
        };

        // Gap and Position are set only when a custom gap is supplied and the version accepts one.
        // The anchors above already include the custom gap through GetAnchorsFromType.
        if (customGap.HasValue && sensorPlateVersion is IDualSensorWithCustomGap dualSensorWithCustomGap) {
            layoutSetting.Gap = customGap.Value;
            layoutSetting.Position = dualSensorWithCustomGap.GetPlatePosition(customGap);
        }

        if (sensorPlateVersion is ISensorPlateWithPressure sensorPlateWithPressure) {
            layoutSetting.PressurePads = CreatePressurePad(sensorPlateWithPressure, layoutInfo.OrientationPressure,
                Length2d.Zero);
            layoutSetting.PressurePadLayout = PressurePadLayoutFactory.Create(sensorPlateVersion.PressurePad, customGap);
        }

        return layoutSetting;
    }
    /// <summary>
    /// Unlike the dual path, this path ignores any custom gap and uses the layout's LateralGap. It
    /// takes the first plate as layout origin, copies the layout's tilt angles, and adds no
    /// pressure pads.
    /// </summary>
    private static DeviceLayoutSetting CreateMultiPlateDeviceLayout(IMultiForceSensorPlateVersion sensorPlateVersion, SportEnum sport, string? layoutName) {
        var deviceLayoutWithName = SelectLayout(sensorPlateVersion, layoutName);

        var layoutInfo = DeviceLayoutService.GetLayoutInfo(sensorPlateVersion: sensorPlateVersion.Version, layoutName: deviceLayoutWithName.Name);
        var settings = CreateThreeForcePlates(sensorPlateVersion, layoutInfo, sport);

        return new DeviceLayoutSetting {
            // it's not using customGap
            ForcePlateLayout = ForcePlateLayoutFactory.Create(sensorPlateVersion, lateralGap: layoutInfo.LateralGap),
            Rotation = layoutInfo.Rotation,
            ForcePlates = settings,
            DeviceLayoutId = deviceLayoutWithName.ID,
            PlateLayoutOrigin = sensorPlateVersion.ForcePlates[0].LayoutDeviceId,
            Name = $"{sensorPlateVersion.Name} {deviceLayoutWithName.Name} layout",
            Version = 6,
            TiltAngles = layoutInfo.TiltAngles
        };
    }

    /// <summary>
    /// Reads plates 0, 1 and 2 by index, so it relies on Create's guard of at least three plates.
    /// When the layout has no per-plate list, orientations fall back to back, front, front.
    /// </summary>
    private static List<ForcePlateSettings> CreateThreeForcePlates(IMultiForceSensorPlateVersion sensorPlateVersion, LayoutInfo layoutInfo, SportEnum sport) {
        var forcePlates = sensorPlateVersion.ForcePlates;

        // Resolve per-plate orientations
        var orientations = layoutInfo.OrientationForces ??
                         [layoutInfo.OrientationForceBack, layoutInfo.OrientationForceFront, layoutInfo.OrientationForceFront];

        // Rotation decides which layout axis separates back from front. Sizes are rotated by each
        // plate's orientation so the X and Y extents match the layout frame.
        var isAlongX = IsPositionedAlongXAxis(layoutInfo.Rotation);

        // Compute rotated sizes per plate
        var s0 = forcePlates[0].Size.Size.Rotate(orientations[0]);
        var s1 = forcePlates[1].Size.Size.Rotate(orientations[1]);
        var s2 = forcePlates[2].Size.Size.Rotate(orientations[2]);

        var gap = layoutInfo.Gap;

        // "Main" sizes as seen in the XY layout coordinates:
        // - back plate is placed along the back boundary
        // - front plates are stacked along the front boundary
        var mainHalfAlongX = isAlongX ? s0.X : s0.Y;          // back plate's size along the layout axis
        // The front plates share one boundary, so the larger of their two extents along the
        // separating axis sets how far they sit from the back plate.
        var mainHalfThicknessOnFrontBoundary = isAlongX       // front plate "thickness" (span) on front boundary
            ? Length.FromMeters(Math.Max(s1.X.Meters, s2.X.Meters))
            : Length.FromMeters(Math.Max(s1.Y.Meters, s2.Y.Meters));

        // Anchor-relative offsets to the CENTER along the axis that separates back(0) and front(1/2)
        var (backOffsetCm, frontOffsetCm) = layoutInfo.AnchorType switch {
            AnchorTypeEnum.Between => (-(0.5 * mainHalfAlongX.Centimeters + gap.Centimeters / 2d),
                0.5 * mainHalfThicknessOnFrontBoundary.Centimeters + gap.Centimeters / 2d),  // center of the gap
            AnchorTypeEnum.FrontPlate => (0.5 * mainHalfThicknessOnFrontBoundary.Centimeters + 0.5 * mainHalfAlongX.Centimeters + gap.Centimeters,
                0d),                                                                          // anchored on the front plates
            AnchorTypeEnum.BackPlate => (0d,
                0.5 * mainHalfThicknessOnFrontBoundary.Centimeters + 0.5 * mainHalfAlongX.Centimeters + gap.Centimeters), // anchored on the back plate
            _ => throw new ArgumentOutOfRangeException()
        };

        // Positions (2D), all in the rotated XY frame:
        // 1) BACK plate (orientation[0])
        // 2) FRONT plate(s) (orientation[1], orientation[2])
        Length2d posBack = isAlongX
            ? Length2d.FromCentimeters(backOffsetCm, 0)
            : Length2d.FromCentimeters(0, backOffsetCm);

        // The two front plates share the front offset and are pushed apart across the axis by half
        // of each plate's own width. Along X, a 50 cm wide top plate sits at (22, 25) cm.
        Length2d posFrontTop = isAlongX
            ? Length2d.FromCentimeters(frontOffsetCm, s1.Y.Centimeters / 2.0)
            : Length2d.FromCentimeters(s1.X.Centimeters / 2.0, frontOffsetCm);

        Length2d posFrontBottom = isAlongX
            ? Length2d.FromCentimeters(frontOffsetCm, -s2.Y.Centimeters / 2.0)
            : Length2d.FromCentimeters(-s2.X.Centimeters / 2.0, frontOffsetCm);

        var settings = new List<ForcePlateSettings>();

        // Create one setting per plate
        for (var i = 0; i < forcePlates.Count; i++) {
            var friendlyName = GraphEntryTitleHelper.GetForcePlateName(sport, i, forcePlates.Count);

            var pos = i switch {
                0 => posBack,
                1 => posFrontTop,
                _ => posFrontBottom
            };

            // Device type, address and placeholder identifier are fixed for every row here and do
            // not come from the plate version.
            settings.Add(new(friendlyName) {
                DeviceType = ForcePlateDeviceType.QinetiQGolfPlate,
                Address = new(String.Empty, ForcePlateDeviceType.QinetiQGolfPlate),
                Identifier = new("ForcePlateIdentifier-NotSet", ForcePlateDeviceType.QinetiQGolfPlate),
                CenterPosition = Length2d.Zero,
                Anchor = pos,
                Orientation = orientations[i],
                LayoutDeviceId = forcePlates[i].LayoutDeviceId
            });
        }

        return settings;
    }

    /// <summary>
    /// With no name, the first listed layout is taken. Otherwise the first entry whose Name matches
    /// exactly (case-sensitive) is taken. A result equal to Guid.Empty raises
    /// DeviceLayoutNotFoundException carrying the version and the requested name.
    /// </summary>
    private static DeviceLayoutWithName SelectLayout(IMultiForceSensorPlateVersion sensorPlateVersion,
        string? layoutName) {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);

        var layout = string.IsNullOrEmpty(layoutName)
            ? sensorPlateVersion.LayoutDeviceIds.FirstOrDefault()
            : sensorPlateVersion.LayoutDeviceIds.FirstOrDefault(l => l.Name == layoutName);

        if (layout.Equals(Guid.Empty))
            throw new DeviceLayoutNotFoundException(
                $"No valid device layout found for sensor plate version {sensorPlateVersion.Version}. Requested layout: {layoutName}");

        return layout;
    }

    /// <summary>
    /// Same selection rules as the multi-plate overload, applied to the dual-plate version's layout
    /// list.
    /// </summary>
    private static DeviceLayoutWithName SelectLayout(IDualForceSensorPlateVersion sensorPlateVersion,
        string? layoutName) {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);

        var layout = string.IsNullOrEmpty(layoutName)
            ? sensorPlateVersion.LayoutDeviceIds.FirstOrDefault()
            : sensorPlateVersion.LayoutDeviceIds.FirstOrDefault(l => l.Name == layoutName);

        if (layout.Equals(Guid.Empty))
            throw new DeviceLayoutNotFoundException(
                $"No valid device layout found for sensor plate version {sensorPlateVersion.Version}. Requested layout: {layoutName}");

        return layout;
    }

    /// <summary>
    /// Offsets are along the separating axis only. The other coordinate is always zero.
    /// </summary>
    private static (Length2d backAnchor, Length2d frontAnchor) GetAnchorsFromType(IDualForceSensorPlateVersion sensorPlateVersion,
        LayoutInfo layoutInfo, Length? customGap) {
        var orientationBack = sensorPlateVersion.BackForcePlateSize.Size.Rotate(layoutInfo.OrientationForceBack);
        var orientationFront = sensorPlateVersion.FrontForcePlateSize.Size.Rotate(layoutInfo.OrientationForceFront);

        var isPositionedAlongXAxis = IsPositionedAlongXAxis(layoutInfo.Rotation);
        // backSideOrientation is taken from the rotated front plate and frontSideOrientation from
        // the rotated back plate, each along the separating axis.
        var backSideOrientation = isPositionedAlongXAxis ? orientationFront.X : orientationFront.Y;
        var frontSideOrientation = isPositionedAlongXAxis ? orientationBack.X : orientationBack.Y;

        // gap can be defined either on the platform itself or in the layout,
        // gap from layout "overwrites" platform's gap
        var gap = layoutInfo.Gap.Value > 0
            ? layoutInfo.Gap // use layout's definition
            : sensorPlateVersion.InternalGap; // fallback to platform's definition

        if (customGap.HasValue)
            gap += customGap.Value;

        double rayBack;
        double rayFront;

        switch (layoutInfo.AnchorType) {
            // Example with backSideOrientation 50 cm, frontSideOrientation 60 cm and gap 2 cm. The
            // first value is 25 + 1 = 26 cm and the second is -30 - 1 = -31 cm, which puts the
            // anchor at the gap's midpoint.
            case AnchorTypeEnum.Between:
                rayBack = 0.5 * backSideOrientation.Centimeters + gap.Centimeters / 2.0;
                rayFront = -0.5 * frontSideOrientation.Centimeters - gap.Centimeters / 2.0;
                break;

            // The first value stays at 0 and the second spans both half-extents plus the gap. With
            // the numbers above it is 25 + 30 + 2 = 57 cm.
            case AnchorTypeEnum.FrontPlate:
                rayBack = 0.0;
                rayFront = 0.5 * backSideOrientation.Centimeters + 0.5 * frontSideOrientation.Centimeters + gap.Centimeters;
                break;

            // Mirror of FrontPlate: the first value takes the full 57 cm span and the second stays
            // at 0.
            case AnchorTypeEnum.BackPlate:
                rayBack = 0.5 * backSideOrientation.Centimeters + 0.5 * frontSideOrientation.Centimeters +
                          gap.Centimeters;
                rayFront = 0.0;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return isPositionedAlongXAxis
            ? (Length2d.FromCentimeters(rayBack, 0), Length2d.FromCentimeters(rayFront, 0))
            : (Length2d.FromCentimeters(0, rayBack), Length2d.FromCentimeters(0, rayFront));
    }

    /// <summary>
    /// Exact comparison: only 0 and 180 degrees count as the X axis. Any other angle, including 90,
    /// -180, 360 or 179.999, is treated as the Y axis.
    /// </summary>
    private static bool IsPositionedAlongXAxis(Angle angle) {
        double degrees = angle.Degrees;
        return degrees == 0 || degrees == 180;
    }

    /// <summary>
    /// Stamps a station's plate slot assignments onto a device layout.
    ///
    /// Each slot carries a DeviceIdentifier and a LayoutPositionId; the slot is matched to the
    /// layout's force plate or pressure pad row whose LayoutDeviceId equals that LayoutPositionId,
    /// and the row's identifier is set from the slot's DeviceIdentifier.
    /// A DeviceIdentifier containing '.' is parsed as a full string id; otherwise it is combined
    /// with the row's device type.
    ///
    /// Slots with a null LayoutPositionId, or whose position is not found in the layout,
    /// are reported back unstamped.
    /// </summary>
    /// <param name="layout">The device layout setting to stamp.</param>
    /// <param name="slots">The station's plate slot assignments.</param>
    /// <param name="stationName">Optional, for log context.</param>
    /// <returns>Which DeviceLayoutIds got stamped, plus the DeviceIdentifiers that could not be stamped.</returns>
    public static StampResult StampSlotIdentifiers(DeviceLayoutSetting layout, IReadOnlyList<PlateSlotAssignment> slots, string? stationName = null) {
        var stamped = new List<(string deviceIdentifier, Guid layoutDeviceId)>();
        var unmatched = new List<string>();
        // Used only in the warning text so that an empty station name still gives a readable log
        // line.
        var stationContext = string.IsNullOrEmpty(stationName) ? "(unnamed)" : stationName;

        // Slots are processed in order. If two slots share a position, both are reported as
        // stamped, and for pressure pads the later slot's identifier is the one that remains.
        foreach (var slot in slots) {
            if (slot.LayoutPositionId is null) {
                Log.Model.Warn($"Slot for device '{slot.DeviceIdentifier}' on station '{stationContext}' has no " +
                               "layout position, so it cannot be stamped onto the device layout and that device will not stream while this station is active");
                unmatched.Add(slot.DeviceIdentifier);
            } else if ((slot.IsPressurePad ? StampPressurePadRow(layout, slot) : StampForcePlateRow(layout, slot))) {
                stamped.Add((slot.DeviceIdentifier, slot.LayoutPositionId.Value));
            } else {
                unmatched.Add(slot.DeviceIdentifier);
            }
        }

        return new(stamped, unmatched);
    }

    private static bool StampForcePlateRow(DeviceLayoutSetting layout, PlateSlotAssignment slot) {
        // The null-forgiving access holds because StampSlotIdentifiers only calls this after
        // checking LayoutPositionId for null.
        var row = layout.ForcePlates.FirstOrDefault(f => f.LayoutDeviceId == slot.LayoutPositionId!.Value);
        if (row is null)
            return false;

        // A bare identifier such as "1234" keeps the row's existing identifier type, so the
        // placeholder type written at creation decides the final type.
        var identifier = slot.DeviceIdentifier.Contains('.')
            ? ForcePlateIdentifier.FromStringId(slot.DeviceIdentifier)
            : new ForcePlateIdentifier(slot.DeviceIdentifier, row.Identifier.Type);

        // The stamp counts as successful only if SetForcePlateIdentifier reports success. A false
        // return sends the slot to the unmatched list.
        return layout.SetForcePlateIdentifier(row.LayoutDeviceId, identifier);
    }

    /// <summary>
    /// Assigns the identifier straight onto the matched row and takes the type from the row's
    /// DeviceType. Once a row is found, this always reports success.
    /// </summary>
    private static bool StampPressurePadRow(DeviceLayoutSetting layout, PlateSlotAssignment slot) {
        var row = layout.PressurePads.FirstOrDefault(p => p.LayoutDeviceId == slot.LayoutPositionId!.Value);
        if (row is null)
            return false;

        row.Identifier = slot.DeviceIdentifier.Contains('.')
            ? PressurePadIdentifier.FromStringId(slot.DeviceIdentifier)
            : new PressurePadIdentifier(slot.DeviceIdentifier, row.DeviceType);

        return true;
    }
}
