/*
 * Converts a recorded take between its domain entity graph and the version 16 export DTO, in both
 * directions. The ToDto overloads on the take call smaller ToDto overloads for each part: hardware
 * data, student, session, club, stats and calibration history. They cut every file path down to a
 * bare file name. The ToEntity overloads rebuild the entities and join those file names onto the
 * folder the caller passes in. Export options decide whether owner, stats and calibration history
 * are written. Video clips that lack a duration or a frame size are probed with FFmpeg during
 * export. Handedness is written both as a legacy boolean and as a token, and the boolean serves as
 * the fallback when the token is parsed back.
 */
using System.IO;
using System.Linq;
using MelraLin.Common;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.DomainModel.Take;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Owners;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Take.Export.Dto.v16;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Installation.Info;
using UnitsNet;
using DtoLaunchMonitordata = MelraLin.Take.Export.Dto.v16.LaunchMonitordata;
using Clip = MelraLin.Take.Export.Dto.v16.Clip;
using LaunchMonitorData = MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchMonitorData;
using TakeTypeEnum = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum;

namespace TelnoRen.Model.Persistence.Export;

internal static partial class TakeExportMapper
{
    /// <summary>
    /// Token written when a student's handedness is neither Left nor Right, and parsed back to
    /// null. ToHandednessToken and ParseHandednessToken both use it, so they stay in agreement.
    /// </summary>
    private const string HandednessUnsetToken = "Unset";
    /// <summary>
    /// Entry point for export. Lengths are cast to int, which drops the fraction toward zero: a
    /// center-of-mass X of 123.7 mm is written as 123. The weight is also cast through int, so 72.6
    /// kg becomes 72.0. Bookmarks live on the take rather than on the hardware data, so they are
    /// passed to the Data mapping separately. ExporterVersion is fixed at 16 to match the DTO
    /// namespace. The export application version comes from the running product, not from the
    /// entity.
    /// </summary>
    internal static MelraLin.Take.Export.Dto.v16.Take ToDto(this MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take entity, TakeExporterOptions options) =>
        new()
        {
            Comment = entity.Comment is not null ? entity.Comment : null,
            SportID = ToDto(entity.SportID),
            OnlineID = entity.OnlineID,
            Club = ToDto(entity.Club),
            Session = ToDto(entity.Session),
            StudentData = ToDto(entity.Session?.Student),
            Data = ToDto(entity.Data, entity.Bookmarks.ToList()),
            Id = entity.Id,
            Owner = ToDto(entity.Owner, options),
            Stats = ToDto(entity.Stats, options),
            Rating = entity.Rating,
            DateTicks = entity.Date.Ticks,
            ExporterVersion = 16,
            CenterOfMassXMm = entity.CenterOfMass?.X is null ? null : (int)entity.CenterOfMass.X!.Value.Millimeters,
            CenterOfMassYMm = entity.CenterOfMass?.Y is null ? null : (int)entity.CenterOfMass.Y!.Value.Millimeters,
            CenterOfMassZMm = entity.CenterOfMass?.Z is null ? null : (int)entity.CenterOfMass.Z!.Value.Millimeters,
            FootLengthMm = (int)entity.FootLength.Millimeters,
            UserWeight = entity.UserWeight is null ? null : (double)(int)entity.UserWeight.Value.Kilograms,
            RecordApplicationVersion = entity.ApplicationVersion.Record,
            ExportApplicationVersion = ProductInformation.Version.ToString(),
            Activity = entity.Activity,
            ActivityOrder = entity.ActivityOrder,
            MovementVariation = entity.MovementVariation,
            BeforeTriggerDurationTicks = entity.TriggerDuration?.Before is null ? null : (long)(int)entity.TriggerDuration.Before.Value.Ticks,
            AfterTriggerDurationTicks = entity.TriggerDuration?.After is null ? null : (long)(int)entity.TriggerDuration.After.Value.Ticks,
            DataVisualsCalibrationHistories = ToDto(entity.DataVisualsCalibrationHistories.ToList(), options),
            ShaftFitting = ToDto(entity.ShaftFitting),
            Source = DetermineTakeSource(options, entity)
        };

    /// <summary>
    /// Chooses how the exported take is labelled. The result is Local only when the options do not
    /// ask for DLC and the take itself is not DLC; every other combination gives Session. ToEntity
    /// maps Session back to DLC and anything else to CLM. So a CLM take exported without the DLC
    /// option comes back as CLM, while any take exported with the option comes back as DLC.
    /// </summary>
    static TakeSourceEnum DetermineTakeSource(TakeExporterOptions options, MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take entity)
    {
        if (!options.DLC && entity.Type != TakeTypeEnum.DLC)
            return TakeSourceEnum.Local;
        return TakeSourceEnum.Session;
    }

    /// <summary>
    /// Rebuilds a take from an imported DTO. dataFilesDir is the folder that holds the data files,
    /// and each stored file name is resolved inside it. Only a null dto is rejected up front:
    /// dto.Data, its VideoClips and dto.StudentData are dereferenced directly, so they must be
    /// present. Favorite is reset to false and GroupSession to null whatever was exported.
    /// </summary>
    internal static MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take ToEntity(this MelraLin.Take.Export.Dto.v16.Take dto, DirectoryInfo dataFilesDir)
    {
        ArgumentNullException.ThrowIfNull(dto);

        // A DTO with no activity (None) gets the default activity for its sport, so the entity
        // always carries a concrete activity.
        var activity = dto.Activity != ActivityEnum.None
            ? dto.Activity
            : ActivityFallbackLogic.GetDefaultActivityEnumBySport(dto.SportID);

        // On export each motion capture is nested inside the clip it belongs to. Here they are
        // collected back into one take-level list, and clips without one are dropped by
        // WhereNotNull.
        var motionCaptures = dto.Data.VideoClips.Clip.Select(s => s.MotionCapture).WhereNotNull().ToList();

        // IsLeftHanded is taken from the legacy Links flag, not from the handedness token.
        // CenterOfMass and TriggerDuration become null only when all of their parts are missing.
        // If only some parts are present, an object is created and the missing parts stay null.
        // For example, X only gives a CenterOfMass with Y and Z null.
        var entity = new MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take
        {
            Data = new MelraLin.MotionCatalyst.DomainModel.Entities.HardwareData
            {
                SensorPlate = ToEntity(dto.Data.SensorPlate, dto.Data.SensorPlateVersion),
                IsLeftHanded = dto.StudentData.Links,
                PressurePads = ToEntity(dto.Data.PressurePads, dataFilesDir),
                ForcePlates = ToEntity(dto.Data.ForcePlates, dataFilesDir),
                LaunchMonitor = ToEntity(dto.Data.LaunchMonitordata, dataFilesDir),
                MotionCaptures = ToEntity(motionCaptures, dataFilesDir),
                Videos = ToEntity(dto.Data.VideoClips, dataFilesDir)
            },
            Bookmarks = ToEntity(dto.Data.Bookmarks),
            Club = ToEntity(dto.Club),
            Comment = dto.Comment,
            Date = TicksToDateTimeUtc(dto.DateTicks),
            Favorite = false,
            GroupSession = null,
            Owner = ToEntity(dto.Owner),
            OnlineID = dto.OnlineID,
            Rating = dto.Rating,
            Session = ToStudentSessionEntity(dto),
            SportID = ToEntity(dto.SportID),
            Type = dto.Source == TakeSourceEnum.Session ? TakeTypeEnum.DLC : TakeTypeEnum.CLM,
            CenterOfMass = dto.CenterOfMassXMm is null && dto.CenterOfMassYMm is null && dto.CenterOfMassZMm is null
                ? null
                : new CenterOfMass
                {
                    X = dto.CenterOfMassXMm is null ? null : Length.FromMillimeters(dto.CenterOfMassXMm.Value),
                    Y = dto.CenterOfMassYMm is null ? null : Length.FromMillimeters(dto.CenterOfMassYMm.Value),
                    Z = dto.CenterOfMassZMm is null ? null : Length.FromMillimeters(dto.CenterOfMassZMm.Value)
                },
            FootLength = Length.FromMillimeters(dto.FootLengthMm),
            UserWeight = dto.UserWeight is null ? null : Mass.FromKilograms(dto.UserWeight.Value),
            ApplicationVersion = new MelraLin.MotionCatalyst.DomainModel.Entities.Takes.ApplicationVersion
            {
                Record = dto.RecordApplicationVersion,
                Export = dto.ExportApplicationVersion
            },
            Activity = activity,
            ActivityOrder = dto.ActivityOrder,
            MovementVariation = dto.MovementVariation,
            TriggerDuration = dto.BeforeTriggerDurationTicks is null && dto.AfterTriggerDurationTicks is null
                ? null
                : new TriggerDuration
                {
                    Before = dto.BeforeTriggerDurationTicks is null ? null : TimeSpan.FromTicks(dto.BeforeTriggerDurationTicks.Value),
                    After = dto.AfterTriggerDurationTicks is null ? null : TimeSpan.FromTicks(dto.AfterTriggerDurationTicks.Value)
                },
            ShaftFitting = ToEntity(dto.ShaftFitting)
        };

        return entity;
    }

    /// <summary>
    /// Ticks carry no DateTimeKind. A date that was local when exported is therefore labelled UTC
    /// here without its clock value being shifted.
    /// </summary>
    static DateTime TicksToDateTimeUtc(long ticks) => new(ticks, DateTimeKind.Utc);

    /// <summary>
    /// A null hardware record gives an empty Data element rather than null. The plate version is
    /// also written at Data level, as 0 when there is no plate, and the SensorPlateData mapping
    /// falls back to it on import. Videos and motion captures are passed together so that each clip
    /// can find its own capture.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Data ToDto(this MelraLin.MotionCatalyst.DomainModel.Entities.HardwareData entity, List<MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark> bookmarks) =>
        entity == null
            ? new MelraLin.Take.Export.Dto.v16.Data()
            : new MelraLin.Take.Export.Dto.v16.Data
            {
                SensorPlateVersion = entity.SensorPlate?.Version ?? 0,
                SensorPlate = ToDto(entity.SensorPlate),
                ForcePlates = ToDto(entity.ForcePlates),
                Bookmarks = ToDto(bookmarks),
                PressurePads = ToDto(entity.PressurePads),
                LaunchMonitordata = ToDto(entity.LaunchMonitor),
                VideoClips = ToDto(entity.Videos.ToList(), entity.MotionCaptures.ToList())
            };

    /// <summary>
    /// The owner's name and email are written only when an owner exists, options are given and
    /// IncludeOwner is set. Otherwise the element is omitted.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Owner? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Owners.Owner? entityOwner, TakeExporterOptions options)
    {
        if (entityOwner is null || options is null || !options.IncludeOwner) return null;

        return new MelraLin.Take.Export.Dto.v16.Owner
        {
            Name = entityOwner.Name,
            Email = entityOwner.Email
        };
    }

    /// <summary>
    /// Copies the shaft fitting values one by one. The ToEntity overload for ShaftFitting copies
    /// the same nine values back.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.ShaftFitting? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Golf.ShaftFitting? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.ShaftFitting
        {
            Provider = entity.Provider,
            Shaft = entity.Shaft,
            StaticMass = entity.StaticMass,
            LastUpdate = entity.LastUpdate,
            LateralSpeed = entity.LateralSpeed,
            PeakForce = entity.PeakForce,
            PeakLateralSpeed = entity.PeakLateralSpeed,
            PeakLateralTime = entity.PeakLateralTime,
            VerticalForce = entity.VerticalForce
        };
    }

    /// <summary>
    /// Written only when stats exist, options are given and IncludeStats is set. The counters are
    /// flattened into five indicator/value pairs in a fixed order, keyed by IndicatorTypeEnum.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Stats? ToDto(TakeStats? entityStats, TakeExporterOptions options)
    {
        if (entityStats is null || options is null || !options.IncludeStats) return null;

        return new MelraLin.Take.Export.Dto.v16.Stats
        {
            Stat =
            [
                new MelraLin.Take.Export.Dto.v16.Stat { Indicator = IndicatorTypeEnum.PlayedBack, Value = entityStats.PlayedBack },
                new MelraLin.Take.Export.Dto.v16.Stat { Indicator = IndicatorTypeEnum.Exported, Value = entityStats.Exported },
                new MelraLin.Take.Export.Dto.v16.Stat { Indicator = IndicatorTypeEnum.Opened, Value = entityStats.Opened },
                new MelraLin.Take.Export.Dto.v16.Stat { Indicator = IndicatorTypeEnum.Uploaded, Value = entityStats.Uploaded },
                new MelraLin.Take.Export.Dto.v16.Stat { Indicator = IndicatorTypeEnum.Shared, Value = entityStats.Shared }
            ]
        };
    }

    /// <summary>
    /// Gated by IncludeCalibrationHistory in the same way. An empty source list yields an element
    /// holding an empty list rather than null. Each entry keeps its calibration value and creation
    /// time.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.DataVisualsCalibrationHistories? ToDto(List<MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.DataVisualsCalibrationHistory>? entityCalibrationHistories, TakeExporterOptions options)
    {
        if (entityCalibrationHistories is null || options is null || !options.IncludeCalibrationHistory) return null;

        var dto = new MelraLin.Take.Export.Dto.v16.DataVisualsCalibrationHistories
        {
            DataVisualsCalibrationHistory = []
        };
        foreach (var entityCalibrationHistory in entityCalibrationHistories)
        {
            dto.DataVisualsCalibrationHistory.Add(
                new MelraLin.Take.Export.Dto.v16.DataVisualsCalibrationHistory
                {
                    Calibration = entityCalibrationHistory.Calibration,
                    CreatedAt = entityCalibrationHistory.CreatedAt
                });
        }
        return dto;
    }

    /// <summary>
    /// Builds one Clip per video. File paths are cut to bare names, and the matching motion capture
    /// is attached to each clip. Clips already holding a nonzero duration, width and height are
    /// returned as they are. Any other clip has its video file probed, and the measured stream
    /// values replace the stored ones. A null clip list gives an empty Clip list.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.VideoClips ToDto(List<MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip>? entityVideoClips, List<MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture>? motionCaptures)
    {
        // One probe service is created per call and shared by every clip in the lambda below.
        var probeService = new FFmpegProbeService(null);
        entityVideoClips ??= [];

        return new MelraLin.Take.Export.Dto.v16.VideoClips
        {
            Clip = entityVideoClips.Select(x =>
            {
                // ToDto(motionCaptures, x) picks the capture that matches this clip. The result is
                // null when none matches or the list is null or empty.
                var clip = new Clip
                {
                    Name = x.Name,
                    Angle = x.Angle,
                    Flip = x.Flip,
                    Mirror = x.Mirror,
                    Rotation = x.Rotation,
                    SizeWidth = x.SizeWidth,
                    SizeHeight = x.SizeHeight,
                    FrameRate = x.FrameRate,
                    TotalFrames = x.TotalFrames,
                    DurationTicks = x.Duration.Ticks,
                    ResolutionTicks = x.Resolution.Ticks,
                    OriginalSourceType = x.SourceType,
                    ThumbnailFilename = Path.GetFileName(x.ThumbnailFilePathAbsolute),
                    VideoFilename = Path.GetFileName(x.VideoFilePathAbsolute),
                    ForceVectorCalibration = ToDto(x.ForceVectorCalibration),
                    MotionCapture = ToDto(motionCaptures, x),
                    LensIntrinsicsCorrection = ToDto(x.LensIntrinsicsCorrection),
                    CcmAppliedDuringCapture = x.CcmAppliedDuringCapture
                };

                // All three values must be nonzero to skip probing. A clip with a known duration
                // but a width of 0 is still probed.
                if (x.Duration != TimeSpan.Zero && clip.SizeWidth != 0 && clip.SizeHeight != 0)
                    return clip;

                // Any probe failure, such as a missing or unreadable file, is swallowed. The clip
                // then keeps the values copied from the entity.
                try
                {
                    // The probe job runs on a thread-pool task and the caller blocks until it
                    // finishes. Only the first stream of video type is used.
                    var videoStream = Task.Run(() => probeService
                            .CreateProbeJob(new FileInfo(x.VideoFilePathAbsolute), false, false)
                            .Start()
                            .GetAwaiter()
                            .GetResult()
                            .Streams
                            .FirstOrDefault(stream => stream.Type == CodecType.Video))
                        .GetAwaiter()
                        .GetResult();

                    // A file with no video stream leaves the clip with the entity values.
                    if (videoStream is null)
                        return clip;

                    // The probed width, height and duration replace the stored ones.
                    clip.SizeWidth = videoStream.Width;
                    clip.SizeHeight = videoStream.Height;
                    clip.DurationTicks = videoStream.Duration.Ticks;
                    // Frame duration is one second divided by the frame rate; for example, 240
                    // fps gives 10,000,000 / 240 ≈ 41,666 ticks per frame. A frame
                    // rate of zero makes the double division yield infinity or NaN, and the cast
                    // to long then gives an undefined value rather than throwing.
                    clip.ResolutionTicks = (long)(TimeSpan.TicksPerSecond / (double)videoStream.FrameRate);
                    // The frame rate is stored as double; the ResolutionTicks above use the same
                    // probed rate.
                    clip.FrameRate = (double)videoStream.FrameRate;
                    // The frame count is duration times rate, truncated toward zero. For example,
                    // 2.51 s at 30 fps gives 75.3, stored as 75.
                    clip.TotalFrames = (int)(videoStream.Duration.TotalSeconds * (double)videoStream.FrameRate);
                }
                catch
                {
                }

                return clip;
            }).ToList()
        };
    }

    /// <summary>
    /// Returns null when the entity or its StrokeData is missing. Trajectory paths are reduced to
    /// file names. Each of the three landing records goes through its own helper because each has a
    /// distinct DTO type.
    /// </summary>
    static DtoLaunchMonitordata? ToDto(LaunchMonitorData? entity)
    {
        if (entity?.StrokeData is null)
            return null;

        return new DtoLaunchMonitordata
        {
            LaunchMonitorType = entity.DeviceType,
            BallTrajectoryFilePath = Path.GetFileName(entity.BallTrajectoryFilePathAbsolute),
            ClubTrajectoryFilePath = Path.GetFileName(entity.ClubTrajectoryFilePathAbsolute),
            LandingFlatImpact = ToLandingFlatImpactDto(entity.StrokeData.LandingFlatImpact),
            LandingLastMeasured = ToLandingLastMeasuredDto(entity.StrokeData.LandingLastMeasured),
            LandingTotal = ToLandingTotalDto(entity.StrokeData.LandingTotal),
            LaunchData = ToDto(entity.StrokeData.LaunchData)
        };
    }

    /// <summary>
    /// Copies every launch value. Backspin and sidespin are spelled with different casing on the
    /// DTO side, so the property pairs differ only in case.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.LaunchData? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.LaunchData
        {
            AttackAngle = entity.AttackAngle,
            SwingPlaneHorizontal = entity.SwingPlaneHorizontal,
            SwingPlaneVertical = entity.SwingPlaneVertical,
            BackSpinMagnitude = entity.BackspinMagnitude,
            BallHorizontalAngle = entity.BallHorizontalAngle,
            BallSpeed = entity.BallSpeed,
            BallVerticalAngle = entity.BallVerticalAngle,
            ClubPath = entity.ClubPath,
            ClubSpeed = entity.ClubSpeed,
            SideSpinMagnitude = entity.SidespinMagnitude,
            DCOR = entity.DCOR,
            DynamicLoft = entity.DynamicLoft,
            FaceAngle = entity.FaceAngle,
            ImpactElevation = entity.ImpactElevation,
            SmashFactor = entity.SmashFactor,
            SpinAxisHorizontal = entity.SpinAxisHorizontal,
            SpinAxisVertical = entity.SpinAxisVertical,
            SpinRate = entity.SpinRate
        };
    }

    /// <summary>
    /// A null source gives an empty PressurePad list. Each pad keeps its ids and only the file name
    /// of its data file.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.PressurePads ToDto(IEnumerable<MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData>? entityPressurePads)
    {
        entityPressurePads ??= [];

        return new MelraLin.Take.Export.Dto.v16.PressurePads
        {
            PressurePad = entityPressurePads.Select(x => new MelraLin.Take.Export.Dto.v16.PressurePad
                {
                    DataFileName = Path.GetFileName(x.FilePathAbsolute),
                    PressurePadId = x.PressurePadId,
                    LayoutDeviceId = x.LayoutDeviceId
                })
                .ToList()
        };
    }

    /// <summary>
    /// Bookmark times are written as ticks in the order they are given. The bookmark ToEntity
    /// overload sorts them by time again on import.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Bookmarks ToDto(IEnumerable<MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark>? entityBookmarks)
    {
        entityBookmarks ??= [];

        return new MelraLin.Take.Export.Dto.v16.Bookmarks
        {
            Bookmark = entityBookmarks.Select(x => new MelraLin.Take.Export.Dto.v16.Bookmark
                {
                    Name = x.Name,
                    TimeTicks = x.Time.Ticks,
                    IsDefault = x.IsDefault,
                    TypeID = x.TypeID
                })
                .ToList()
        };
    }

    /// <summary>
    /// A missing plate gives null here. The Data mapping still writes a version of 0 at Data level
    /// in that case.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.SensorPlate? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Forces.SensorPlateData? sensorPlateData)
    {
        if (sensorPlateData is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.SensorPlate
        {
            Version = sensorPlateData.Version,
            Gap = sensorPlateData.Gap,
            DeviceLayoutId = sensorPlateData.DeviceLayoutId
        };
    }

    /// <summary>
    /// Works like the pressure pad mapping: null gives an empty list, and each plate keeps its ids
    /// and the bare file name.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.ForcePlates ToDto(IEnumerable<MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData>? entityForceData)
    {
        entityForceData ??= [];

        return new MelraLin.Take.Export.Dto.v16.ForcePlates
        {
            ForcePlate = entityForceData.Select(x => new MelraLin.Take.Export.Dto.v16.ForcePlate
                {
                    DataFileName = Path.GetFileName(x.FilePathAbsolute),
                    ForcePlateId = x.ForcePlateId,
                    LayoutDeviceId = x.LayoutDeviceId
                })
                .ToList()
        };
    }

    /// <summary>
    /// Left and Right give their names. Null and any other value give the Unset token.
    /// </summary>
    static string ToHandednessToken(Handedness? handedness) =>
        handedness switch
        {
            Handedness.Left => "Left",
            Handedness.Right => "Right",
            _ => HandednessUnsetToken
        };

    /// <summary>
    /// Reads the handedness token, falling back to the legacy Links boolean. An empty or missing
    /// token, or any unknown text, gives Left when Links is true and Right otherwise. The match is
    /// case sensitive, so "left" uses the fallback. Examples: token null with Links true gives
    /// Left; token "Unset" with Links false gives null.
    /// </summary>
    static Handedness? ParseHandednessToken(string? token, bool legacyLinks)
    {
        if (string.IsNullOrEmpty(token))
            return legacyLinks ? Handedness.Left : Handedness.Right;

        return token switch
        {
            HandednessUnsetToken => null,
            "Left" => Handedness.Left,
            "Right" => Handedness.Right,
            _ => legacyLinks ? Handedness.Left : Handedness.Right
        };
    }

    /// <summary>
    /// A missing student still produces StudentData, named "No" "Student". ToEntity reads
    /// StudentData without a null check. Links is true only for Left, so Right and Unset both
    /// export false and only the token tells them apart. Lengths are truncated to whole
    /// millimetres, as for the take.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.StudentData ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student? entity)
    {
        if (entity is null)
            return new MelraLin.Take.Export.Dto.v16.StudentData { Firstname = "No", Lastname = "Student" };

        return new MelraLin.Take.Export.Dto.v16.StudentData
        {
            Firstname = entity.FirstName,
            Lastname = entity.LastName,
            Address = entity.Address,
            Phone = entity.Phone,
            Email = entity.Email,
            Handicap = entity.Handicap,
            Links = entity.Handedness == Handedness.Left,
            Handedness = ToHandednessToken(entity.Handedness),
            FootLengthMm = (int)entity.FootLength.Millimeters,
            CenterOfMassXMm = entity.CenterOfMass?.X is null ? null : (int)entity.CenterOfMass.X!.Value.Millimeters,
            CenterOfMassYMm = entity.CenterOfMass?.Y is null ? null : (int)entity.CenterOfMass.Y!.Value.Millimeters,
            CenterOfMassZMm = entity.CenterOfMass?.Z is null ? null : (int)entity.CenterOfMass.Z!.Value.Millimeters
        };
    }

    /// <summary>
    /// A missing session gives null. A null session name is written as an empty string.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Session? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.SessionStudent? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.Session
        {
            Name = entity.Name ?? string.Empty,
            DateTicks = entity.Date.Ticks,
            TestSetName = entity.TestSetName,
            Type = entity.Type
        };
    }

    /// <summary>
    /// Copies the club's type and name; a missing club gives null.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.Club? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.Club
        {
            Type = entity.Type,
            Name = entity.Name
        };
    }

    /// <summary>
    /// Converts by formatting the value as text and parsing it back, ignoring case. The default
    /// value is returned only when that parse fails.
    /// </summary>
    static SportEnum ToDto(SportEnum sport) =>
        Enum.TryParse<SportEnum>(sport.ToString(), true, out var result) ? result : default;

    /// <summary>
    /// The origin and each calibration point become PointF values. Point order is kept by ToArray.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.ForceVectorCalibration? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibration? entity)
    {
        if (entity is null)
            return null;

        var dto = new MelraLin.Take.Export.Dto.v16.ForceVectorCalibration
        {
            Origin = new MelraLin.Utils.Types.PointF(entity.OriginX, entity.OriginY),
            Points = entity.Points.Select(point => new MelraLin.Utils.Types.PointF(point.PointX, point.PointY)).ToArray(),
            LastUpdate = entity.LastUpdate
        };

        return dto;
    }

    /// <summary>
    /// Finds the motion capture for one clip. Captures with a blank data path are ignored. The
    /// first remaining capture whose identifier matches the clip (HasSameIdentifier) is used, and
    /// only its file name is written. A null list, an empty list or no match gives null.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.MotionCapture? ToDto(List<MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture>? motionCaptures, MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip videoClip)
    {
        if (motionCaptures is null)
            return null;

        if (motionCaptures.Count == 0)
            return null;

        // Lazy filter: it is evaluated only by the FirstOrDefault below.
        var all = motionCaptures.Where(w => !string.IsNullOrWhiteSpace(w.DataFilePathAbsolute));
        var motionCapture = all.FirstOrDefault(f => f.HasSameIdentifier(videoClip));

        if (motionCapture is null)
            return null;

        var dto = new MelraLin.Take.Export.Dto.v16.MotionCapture
        {
            DataFileName = Path.GetFileName(motionCapture.DataFilePathAbsolute)
        };

        return dto;
    }

    /// <summary>
    /// Values are ordered by ListIndex so that array position equals the stored index. The
    /// LensIntrinsicsCorrection ToEntity overload rebuilds ListIndex from array position, so the
    /// order survives a round trip. A null list stays null in the DTO.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.LensIntrinsicsCorrection? ToDto(MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrection? lensIntrinsicsCorrection)
    {
        if (lensIntrinsicsCorrection is null)
            return null;

        var dto = new MelraLin.Take.Export.Dto.v16.LensIntrinsicsCorrection
        {
            CameraMatrix = lensIntrinsicsCorrection.CameraMatrix?.OrderBy(v => v.ListIndex).Select(v => v.Value).ToArray(),
            DistortionCoefficients = lensIntrinsicsCorrection.DistortionCoefficients?.OrderBy(v => v.ListIndex).Select(v => v.Value).ToArray()
        };

        return dto;
    }

    /// <summary>
    /// A missing Session element gives no session, and then no student entity either, because the
    /// student is only built as part of the session. The session date is read back as UTC.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.SessionStudent? ToStudentSessionEntity(MelraLin.Take.Export.Dto.v16.Take? dto)
    {
        if (dto?.Session is null)
            return null;

        var sessionEntity = new MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.SessionStudent
        {
            Date = TicksToDateTimeUtc(dto.Session.DateTicks),
            Name = dto.Session.Name,
            Student = ToStudentEntity(dto),
            TestSetName = dto.Session.TestSetName,
            Type = dto.Session.Type
        };

        return sessionEntity;
    }

    /// <summary>
    /// Restores the owner's name and email, or null when the owner element was not written.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Owners.Owner? ToEntity(MelraLin.Take.Export.Dto.v16.Owner? dto)
    {
        if (dto is null)
            return null;

        return new MelraLin.MotionCatalyst.DomainModel.Entities.Owners.Owner
        {
            Name = dto.Name,
            Email = dto.Email
        };
    }

    /// <summary>
    /// Copies back the same values as the ShaftFitting export mapping.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Golf.ShaftFitting? ToEntity(MelraLin.Take.Export.Dto.v16.ShaftFitting? dto)
    {
        if (dto is null)
            return null;

        return new MelraLin.MotionCatalyst.DomainModel.Entities.Golf.ShaftFitting
        {
            Provider = dto.Provider,
            Shaft = dto.Shaft,
            StaticMass = dto.StaticMass,
            LastUpdate = dto.LastUpdate,
            PeakForce = dto.PeakForce,
            PeakLateralSpeed = dto.PeakLateralSpeed,
            PeakLateralTime = dto.PeakLateralTime,
            VerticalForce = dto.VerticalForce,
            LateralSpeed = dto.LateralSpeed
        };
    }

    /// <summary>
    /// Builds the session's student from StudentData. Foot length is read from the take's
    /// FootLengthMm, not StudentData.FootLengthMm. Unlike the take, CenterOfMass is always an
    /// object here, even when all three parts are null. The student is read-only unless the take
    /// Source is Local; for example, a Session take yields a read-only student. Instructor is left
    /// null.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student? ToStudentEntity(MelraLin.Take.Export.Dto.v16.Take? dto)
    {
        var studentDataDto = dto?.StudentData;
        if (studentDataDto is null) return null;
        var student = new MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student
        {
            FirstName = studentDataDto.Firstname ?? string.Empty,
            LastName = studentDataDto.Lastname ?? string.Empty,
            Address = studentDataDto.Address,
            Email = studentDataDto.Email,
            Handicap = studentDataDto.Handicap,
            Instructor = null,
            Handedness = ParseHandednessToken(studentDataDto.Handedness, studentDataDto.Links),
            Phone = studentDataDto.Phone,
            FootLength = Length.FromMillimeters(dto?.FootLengthMm ?? 0),
            CenterOfMass = new CenterOfMass
            {
                X = studentDataDto.CenterOfMassXMm is null ? null : Length.FromMillimeters(studentDataDto.CenterOfMassXMm.Value),
                Y = studentDataDto.CenterOfMassYMm is null ? null : Length.FromMillimeters(studentDataDto.CenterOfMassYMm.Value),
                Z = studentDataDto.CenterOfMassZMm is null ? null : Length.FromMillimeters(studentDataDto.CenterOfMassZMm.Value)
            },
            ReadOnly = dto is not { Source: TakeSourceEnum.Local },
        };

        return student;
    }

    /// <summary>
    /// Restores the club's type and name, or null when the club element was not written.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club? ToEntity(MelraLin.Take.Export.Dto.v16.Club? dto)
    {
        if (dto is null) return null;

        return new MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club
        {
            Type = dto.Type,
            Name = dto.Name
        };
    }

    /// <summary>
    /// A missing element gives an empty list. The Take back-reference is left null. Bookmarks are
    /// sorted by time, and OrderBy is stable, so times of 30 and 10 ticks come back as 10 then 30,
    /// and equal times keep their file order.
    /// </summary>
    static List<MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark> ToEntity(MelraLin.Take.Export.Dto.v16.Bookmarks? dto)
    {
        if (dto is null) return [];

        return dto.Bookmark.Select(x => new MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks.Bookmark
            {
                IsDefault = x.IsDefault,
                Name = x.Name,
                Take = null,
                Time = TimeSpan.FromTicks(x.TimeTicks),
                TypeID = x.TypeID
            })
            .OrderBy(bookmark => bookmark.Time)
            .ToList();
    }

    /// <summary>
    /// Always returns a SensorPlateData, even when the element is absent. The version comes first
    /// from the element, then from the Data-level version, then 0. For example, no element with a
    /// Data-level version of 3 gives Version 3, with Gap and DeviceLayoutId null.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.Forces.SensorPlateData ToEntity(MelraLin.Take.Export.Dto.v16.SensorPlate? dto, int? sensorPlateVersion) =>
        new()
        {
            Gap = dto?.Gap,
            Version = dto?.Version ?? sensorPlateVersion ?? 0,
            DeviceLayoutId = dto?.DeviceLayoutId
        };

    /// <summary>
    /// Path.GetFileName strips any folder part from the stored name, so every file resolves
    /// directly inside baseDir. For example, "sub/fp1.dat" becomes baseDir/fp1.dat.
    /// </summary>
    static List<MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData> ToEntity(MelraLin.Take.Export.Dto.v16.ForcePlates? dto, DirectoryInfo baseDir)
    {
        if (dto is null) return [];

        return dto.ForcePlate.Select(x => new MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData
        {
            ForcePlateId = x.ForcePlateId is not null ? x.ForcePlateId : null,
            FilePathAbsolute = Path.Combine(baseDir.FullName, Path.GetFileName(x.DataFileName)),
            LayoutDeviceId = x.LayoutDeviceId is not null ? x.LayoutDeviceId : null
        })
        .ToList();
    }

    /// <summary>
    /// Same resolution rule as the force plate mapping: a null element gives an empty list, and
    /// file names are joined directly under baseDir.
    /// </summary>
    static List<MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData> ToEntity(MelraLin.Take.Export.Dto.v16.PressurePads? dto, DirectoryInfo baseDir)
    {
        if (dto is null) return [];

        return dto.PressurePad.Select(x => new MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData
        {
            PressurePadId = x.PressurePadId is not null ? x.PressurePadId : null,
            FilePathAbsolute = Path.Combine(baseDir.FullName, Path.GetFileName(x.DataFileName)),
            LayoutDeviceId = x.LayoutDeviceId is not null ? x.LayoutDeviceId : null
        })
        .ToList();
    }

    /// <summary>
    /// Null entries are skipped. Each capture only gets its data file path, built under baseDir.
    /// </summary>
    static List<MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture> ToEntity(List<MelraLin.Take.Export.Dto.v16.MotionCapture>? dto, DirectoryInfo baseDir)
    {
        if (dto is null) return [];

        return dto.Where(x => x is not null).Select(x => new MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture
        {
            DataFilePathAbsolute = Path.Combine(baseDir.FullName, Path.GetFileName(x.DataFileName))
        })
        .ToList();
    }

    /// <summary>
    /// Reverse of ToDto(LaunchMonitorData): the trajectory files are taken from the unpacked folder
    /// by file name; no launch-monitor element gives no launch-monitor data.
    /// </summary>
    static LaunchMonitorData? ToEntity(DtoLaunchMonitordata? dto, DirectoryInfo baseDir)
    {
        if (dto is null)
            return null;

        // Empty or missing trajectory names become null. Path.Combine with an empty name would
        // return the folder itself. StrokeData is always created, and a missing part becomes a
        // default record rather than null.
        return new LaunchMonitorData
        {
            DeviceType = dto.LaunchMonitorType,
            BallTrajectoryFilePathAbsolute = string.IsNullOrEmpty(dto.BallTrajectoryFilePath) ? null : Path.Combine(baseDir.FullName, Path.GetFileName(dto.BallTrajectoryFilePath)),
            ClubTrajectoryFilePathAbsolute = string.IsNullOrEmpty(dto.ClubTrajectoryFilePath) ? null : Path.Combine(baseDir.FullName, Path.GetFileName(dto.ClubTrajectoryFilePath)),
            StrokeData = new StrokeData
            {
                LaunchData = ToEntity(dto.LaunchData),
                LandingTotal = ToEntity(dto.LandingTotal),
                LandingLastMeasured = ToEntity(dto.LandingLastMeasured),
                LandingFlatImpact = ToEntity(dto.LandingFlatImpact)
            }
        };
    }

    /// <summary>
    /// Unlike export, which keeps a missing LaunchData as null, a missing element here yields a
    /// default-constructed record.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData ToEntity(MelraLin.Take.Export.Dto.v16.LaunchData? dto)
    {
        if (dto is null)
            return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData();

        return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchData
        {
            ClubSpeed = dto.ClubSpeed,
            BallSpeed = dto.BallSpeed,
            SmashFactor = dto.SmashFactor,
            BallHorizontalAngle = dto.BallHorizontalAngle,
            BallVerticalAngle = dto.BallVerticalAngle,
            DynamicLoft = dto.DynamicLoft,
            FaceAngle = dto.FaceAngle,
            SpinRate = dto.SpinRate,
            SpinAxisHorizontal = dto.SpinAxisHorizontal,
            SpinAxisVertical = dto.SpinAxisVertical,
            ClubPath = dto.ClubPath,
            AttackAngle = dto.AttackAngle,
            SwingPlaneHorizontal = dto.SwingPlaneHorizontal,
            SwingPlaneVertical = dto.SwingPlaneVertical,
            DCOR = dto.DCOR,
            BackspinMagnitude = dto.BackSpinMagnitude,
            SidespinMagnitude = dto.SideSpinMagnitude,
            ImpactElevation = dto.ImpactElevation
        };
    }

    /// <summary>
    /// Null numeric values become 0 and Valid is copied as is. A missing element gives a default
    /// LandingData.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData ToEntity(MelraLin.Take.Export.Dto.v16.LandingTotal? dto)
    {
        if (dto is null) return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData();

        return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData
        {
            Carry = dto.Carry ?? 0,
            HorizontalAngle = dto.HorizontalAngle ?? 0,
            Side = dto.Side ?? 0,
            Speed = dto.Speed ?? 0,
            Time = dto.Time ?? 0,
            Valid = dto.Valid,
            VerticalAngle = dto.VerticalAngle ?? 0
        };
    }

    /// <summary>
    /// Same rule as the other landing mappings, applied to the last-measured record: nulls become
    /// 0, and a missing element gives a default LandingData.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData ToEntity(MelraLin.Take.Export.Dto.v16.LandingLastMeasured? dto)
    {
        if (dto is null) return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData();

        return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData
        {
            Carry = dto.Carry ?? 0,
            HorizontalAngle = dto.HorizontalAngle ?? 0,
            Side = dto.Side ?? 0,
            Speed = dto.Speed ?? 0,
            Time = dto.Time ?? 0,
            Valid = dto.Valid,
            VerticalAngle = dto.VerticalAngle ?? 0
        };
    }

    /// <summary>
    /// Same rule, applied to the flat-impact record.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData ToEntity(MelraLin.Take.Export.Dto.v16.LandingFlatImpact? dto)
    {
        if (dto is null) return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData();

        return new MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData
        {
            Carry = dto.Carry ?? 0,
            HorizontalAngle = dto.HorizontalAngle ?? 0,
            Side = dto.Side ?? 0,
            Speed = dto.Speed ?? 0,
            Time = dto.Time ?? 0,
            Valid = dto.Valid,
            VerticalAngle = dto.VerticalAngle ?? 0
        };
    }

    /// <summary>
    /// Same name round trip as the SportEnum ToDto overload: the default is returned only when
    /// parsing fails.
    /// </summary>
    static SportEnum ToEntity(SportEnum sport) =>
        Enum.TryParse<SportEnum>(sport.ToString(), true, out var result) ? result : default;

    /// <summary>
    /// The clip's MotionCapture element is not read here. The take-level ToEntity collects those
    /// into HardwareData.MotionCaptures. Rotation is cast to int, and the thumbnail and video names
    /// are resolved directly under baseDir.
    /// </summary>
    static List<MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip> ToEntity(MelraLin.Take.Export.Dto.v16.VideoClips? dto, DirectoryInfo baseDir)
    {
        if (dto is null) return [];

        return dto.Clip.Select(x => new MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip
        {
            Angle = x.Angle,
            Flip = x.Flip,
            Mirror = x.Mirror,
            Rotation = (int)x.Rotation,
            SizeWidth = x.SizeWidth,
            SizeHeight = x.SizeHeight,
            Duration = TimeSpan.FromTicks(x.DurationTicks),
            FrameRate = x.FrameRate,
            TotalFrames = x.TotalFrames,
            Name = x.Name is not null ? x.Name : null,
            Resolution = TimeSpan.FromTicks(x.ResolutionTicks),
            SourceType = x.OriginalSourceType,
            ThumbnailFilePathAbsolute = Path.Combine(baseDir.FullName, Path.GetFileName(x.ThumbnailFilename)),
            VideoFilePathAbsolute = Path.Combine(baseDir.FullName, Path.GetFileName(x.VideoFilename)),
            ForceVectorCalibration = ToEntity(x.ForceVectorCalibration),
            LensIntrinsicsCorrection = ToEntity(x.LensIntrinsicsCorrection),
            CcmAppliedDuringCapture = x.CcmAppliedDuringCapture
        })
        .ToList();
    }

    /// <summary>
    /// ListIndex is taken from the array position, which restores the ordering used on export. A
    /// missing array gives an empty list rather than null.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrection? ToEntity(MelraLin.Take.Export.Dto.v16.LensIntrinsicsCorrection? dto)
    {
        if (dto is null)
            return null;

        var entity = new MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrection
        {
            CameraMatrix = dto.CameraMatrix?.Select((value, index) =>
                                                        new MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.LensIntrinsicsCorrectionCameraMatrix
                                                        {
                                                            ListIndex = index,
                                                            Value = value
                                                        }).ToList() ?? [],
            DistortionCoefficients = dto.DistortionCoefficients?.Select((value, index) =>
                                                        new MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections.
                                                            LensIntrinsicsCorrectionDistortionCoefficients
                                                        {
                                                            ListIndex = index,
                                                            Value = value
                                                        }).ToList() ?? []
        };

        return entity;
    }

    /// <summary>
    /// A missing origin gives (0, 0) and missing points give an empty list. A missing LastUpdate is
    /// set to the local time at import.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibration? ToEntity(MelraLin.Take.Export.Dto.v16.ForceVectorCalibration? dto)
    {
        if (dto is null) return null;

        var entity = new MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibration
        {
            OriginX = dto.Origin?.X ?? 0f,
            OriginY = dto.Origin?.Y ?? 0f,
            Points = dto.Points?.Select(ToEntity).ToList() ?? [],
            LastUpdate = dto.LastUpdate ?? DateTime.Now
        };

        return entity;
    }

    /// <summary>
    /// Copies the point's X and Y values into a calibration point.
    /// </summary>
    static MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.ForceVectorCalibrationPoint ToEntity(PointF point) =>
        new()
        {
            PointX = point.X,
            PointY = point.Y
        };

    /// <summary>
    /// Copies the landing record into the flat-impact DTO, or returns null when the record is
    /// missing.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.LandingFlatImpact? ToLandingFlatImpactDto(MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.LandingFlatImpact
        {
            Carry = entity.Carry,
            HorizontalAngle = entity.HorizontalAngle,
            Side = entity.Side,
            Speed = entity.Speed,
            Time = entity.Time,
            Valid = entity.Valid,
            VerticalAngle = entity.VerticalAngle
        };
    }

    /// <summary>
    /// Same copy into the last-measured DTO type.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.LandingLastMeasured? ToLandingLastMeasuredDto(MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.LandingLastMeasured
        {
            Carry = entity.Carry,
            HorizontalAngle = entity.HorizontalAngle,
            Side = entity.Side,
            Speed = entity.Speed,
            Time = entity.Time,
            Valid = entity.Valid,
            VerticalAngle = entity.VerticalAngle
        };
    }

    /// <summary>
    /// Same copy into the landing-total DTO type.
    /// </summary>
    static MelraLin.Take.Export.Dto.v16.LandingTotal? ToLandingTotalDto(MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LandingData? entity)
    {
        if (entity is null)
            return null;

        return new MelraLin.Take.Export.Dto.v16.LandingTotal
        {
            Carry = entity.Carry,
            HorizontalAngle = entity.HorizontalAngle,
            Side = entity.Side,
            Speed = entity.Speed,
            Time = entity.Time,
            Valid = entity.Valid,
            VerticalAngle = entity.VerticalAngle
        };
    }
}
