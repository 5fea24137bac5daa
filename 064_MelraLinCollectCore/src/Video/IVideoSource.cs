/*
 * Describes a video source through its naming, camera angle, source type, common settings, frame
 * statistics, format, image transforms and an enabled flag. Only the two motion capture flags have
 * setters. Equality is declared both against other sources and against a VideoSourceIdentifier.
 */
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Extensions;
using System.Collections.Immutable;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public interface IVideoSource : IEquatable<IVideoSource>, IEquatable<VideoSourceIdentifier>
{
    string Name { get; }
    string Angle { get; }
    string Identifier { get; }
    CameraAngleEnum CameraAngle { get; }
    VideoSourceTypeEnum Type { get; }
    VideoSourceSettingsCommon SettingsCommon { get; }
    VideoSourceFrameStatistics FrameStatistics { get; }
    VideoSourceFormat Format { get; }
    bool IsEnabled { get; }
    bool IsMotionCaptureEnabled { get; set; }
    ImageProcessingTransforms ImageSettingsTransforms { get; }
    bool IsMotionCaptureLoading { get; set; }
}
