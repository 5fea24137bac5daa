/*
 * Describes one video clip of a take's hardware data: file paths, display transforms, size, timing
 * and frame counts, plus optional links to a force vector calibration and a lens correction. The
 * Absolute path properties are unmapped aliases of the stored paths, and AngleOrName picks a
 * display label. The startup timing values are all nullable and can be left unset.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelraLin.DomainModel.Video;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Videos
{
    public class VideoClip
    {
        [Key]
        public int Id { get; set; }

        public string Angle { get; set; } = string.Empty;

        public bool Flip { get; set; }

        /// <summary>
        /// Nullable, so a clip can exist without hardware data.
        /// </summary>
        public int? HardwareDataId { get; set; }

        [ForeignKey(nameof(HardwareDataId))]
        public virtual HardwareData HardwareData { get; set; }

        public bool IsPrimaryClip { get; set; }

        public bool Mirror { get; set; }

        public string Name { get; set; } = string.Empty;

        public int Rotation { get; set; }

        public VideoSourceTypeEnum SourceType { get; set; }

        public int SizeHeight { get; set; }

        public int SizeWidth { get; set; }

        public string ThumbnailFilePath { get; set; }

        [NotMapped]
        public string ThumbnailFilePathAbsolute
        {
            get => ThumbnailFilePath;
            set => ThumbnailFilePath = value;
        }

        public string VideoFilePath { get; set; }

        [NotMapped]
        public string VideoFilePathAbsolute
        {
            get => VideoFilePath;
            set => VideoFilePath = value;
        }

        public TimeSpan Duration { get; set; }

        public TimeSpan Resolution { get; set; }

        public double FrameRate { get; set; }

        public int TotalFrames { get; set; }

        /// <summary>
        /// True when motion capture point data was generated for this video clip.
        /// </summary>
        public bool IsMotionCaptureEnabled { get; set; }

        #region Navigation

        public virtual ForceVectorCalibration ForceVectorCalibration { get; set; }

        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        #endregion

        #region Convenience properties

        [NotMapped]
        public string AngleOrName => string.IsNullOrEmpty(Angle) || Angle == "NotSet" ? Name : Angle;

        #endregion

        #region Startup timing

        /// <summary>
        /// Every value in this group is nullable, so a clip saved without startup timing stores
        /// null rather than zero.
        /// </summary>
        public long? ClockAnchorUs { get; set; }

        public long? Frame0AbsoluteTimeUs { get; set; }

        public long? TriggerReceivedPhoneTimeUs { get; set; }

        public long? TriggerDesktopTimeUs { get; set; }

        public long? PhoneMinusDesktopOffsetUs { get; set; }

        public long? PtsSystemOffsetUs { get; set; }

        public long? OffsetUncertaintyUs { get; set; }

        public double? ClockSkewPpm { get; set; }

        public bool? CcmAppliedDuringCapture { get; set; }

        #endregion
    }
}
