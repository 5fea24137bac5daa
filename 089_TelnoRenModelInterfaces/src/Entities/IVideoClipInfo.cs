/*
 * Contract for a video clip. It exposes the source type, video and thumbnail paths, flip, mirror
 * and rotation settings, and frame size. It also holds timing values (duration, frame rate, total
 * frames), an optional force vector calibration and a motion-capture switch.
 */
using MelraLin.DomainModel.Video;

namespace TelnoRen.Model.Interfaces.Entities;

public interface IVideoClipInfo
{
    string Angle { get; }
    string AngleOrName { get; }
    bool Flip { get; set; }
    int id { get; }
    bool Mirror { get; set; }
    string Name { get; }
    int Rotation { get; set; }
    VideoSourceTypeEnum SourceType { get; }
    string ThumbnailFilePath { get; }
    string VideoFilePath { get; }

    int SizeHeight { get; set; }
    int SizeWidth { get; set; }
    TimeSpan Duration { get; set; }
    TimeSpan Resolution { get; set; }
    double FrameRate { get; set; }
    int TotalFrames { get; set; }
    ForceVectorCalibration? ForceVectorCalibration { get; }
    bool IsMotionCaptureEnabled { get; set; }
}
