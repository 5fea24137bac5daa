namespace MelraLin.MotionCatalyst.DomainModel.Entities
{
    using MelraLin.DomainModel.Video;

    using System;

    /// <summary>
    /// Used in situations where less information is required which saves CPU and IO time.
    /// </summary>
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

        ForceVectorCalibration ForceVectorCalibration { get; }

        /// <summary>
        /// Whether the video is use for motion capture tracking or not.
        /// </summary>
        bool IsMotionCaptureEnabled { get; set; }
    }
}
