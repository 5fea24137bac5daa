namespace MelraLin.MotionCatalyst.DomainModel.Entities
{
    using System;
    using System.IO;

    using MelraLin.DomainModel.Video;
    using MelraLin.MotionCatalyst.DomainModel.Utils;
    using MelraLin.Utils.Extensions;

    using Castle.ActiveRecord;

    using static System.IO.Path;

    /// <summary>
    /// A recorded clip. File paths are kept in memory as absolute paths and stored relative to
    /// BaseDir when they fall under it.
    /// </summary>
    [ActiveRecord("VideoClip", Lazy = true)]
    public class VideoClip : EntityBaseClass, IVideoClipInfo, IDatabaseEntity
    {
        public VideoClip()
        {
            
        }

        private string _angle;
        private string _name;
        private VideoSourceTypeEnum _sourceType;

        /// <summary>
        /// The camera angle.
        /// </summary>
        [Property]
        public virtual string Angle
        {
            get => _angle;
            set => SetValue(ref _angle, value);
        }

        /// <summary>
        /// Falls back to Name when Angle is null or empty.
        /// </summary>
        public virtual string AngleOrName
        {
            get
            {
                if (!string.IsNullOrEmpty(Angle))
                    return Angle;

                return Name;
            }
        }

        [Property]
        public virtual bool Flip { get; set; }

        [BelongsTo("HardwareDataID", Type = typeof(HardwareData), Cascade = CascadeEnum.SaveUpdate)]
        public virtual HardwareData HardwareData { get; set; }

        /// <summary>
        /// The actual data id.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Identity, "VideoClipID", Generator = PrimaryKeyType.Identity)]
        public override int id { get; set; }

        [Property]
        [Obsolete("No longer used. Remove me from DB.")]
        public virtual bool IsPrimaryClip { get; set; }

        [Property]
        public virtual bool Mirror { get; set; }

        [Property]
        public virtual string Name
        {
            get => _name;
            set => SetValue(ref _name, value);
        }

        [Property]
        public virtual int Rotation { get; set; }

        /// <summary>
        /// This property has no Property attribute, so SourceType is not persisted and is lost on
        /// reload.
        /// </summary>
        public virtual VideoSourceTypeEnum SourceType
        {
            get => _sourceType;
            set => SetValue(ref _sourceType, value);
        }

        /// <summary>
        /// Not mapped directly; ThumbnailFilePathRaw carries the value to and from the column.
        /// </summary>
        public virtual string ThumbnailFilePath { get; set; }

        /// <summary>
        /// Represents the database-persisted form of the <see cref="ThumbnailFilePath"/>
        /// which can be relative or absolute.
        /// </summary>
        [Property(nameof(ThumbnailFilePath))]
        public virtual string ThumbnailFilePathRaw
        {
            // Paths under BaseDir are written as relative paths; any other path is stored as it
            // is, absolute.
            get => ThumbnailFilePath?.IsSubPathOf(BaseDir.FullName) == true
                ? ThumbnailFilePath.RelativeToDir(BaseDir)
                : ThumbnailFilePath;

            // Relative values read back are resolved against BaseDir; rooted values and null pass
            // through unchanged.
            set => ThumbnailFilePath = value == null || IsPathRooted(value)
                ? value
                : BaseDir.GetFilePath(value);
        }

        public virtual string VideoFilePath { get; set; }

        /// <summary>
        /// Represents the database-persisted form of the <see cref="VideoFilePath"/>
        /// which can be relative or absolute.
        /// </summary>
        [Property(nameof(VideoFilePath))]
        public virtual string VideoFilePathRaw
        {
            // A video path outside BaseDir is stored absolute, so the clip keeps its path after a
            // round trip.
            get => VideoFilePath?.IsSubPathOf(BaseDir.FullName) == true
                ? VideoFilePath.RelativeToDir(BaseDir)
                : VideoFilePath;

            // A relative stored value such as "a/b.mp4" becomes BaseDir plus "a/b.mp4".
            set => VideoFilePath = value == null || IsPathRooted(value)
                ? value
                : BaseDir.GetFilePath(value);
        }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(ForceVectorCalibration))]
        public virtual ForceVectorCalibration ForceVectorCalibration { get; set; }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(LensIntrinsicsCorrection))]
        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        /// <summary>
        /// Swaps the extension of the video path, so "x.mp4" gives "x.jpg".
        /// </summary>
        public virtual string GetDefaultThumbnailFileName(string extension = ".jpg")
            => ChangeExtension(VideoFilePath, extension);

        /// <summary>
        /// The vertical resolution of the camera in pixels.
        /// </summary>
        [Property]
        public virtual int SizeHeight { get; set; }

        /// <summary>
        /// The horizontal resolution of the camera in pixels.
        /// </summary>
        [Property]
        public virtual int SizeWidth { get; set; }

        /// <summary>
        /// Duration is stored as ticks because the column holds a long, and Duration wraps this
        /// value.
        /// </summary>
        [Property]
        public virtual long DurationTicks { get; set; }

        public virtual TimeSpan Duration
        {
            get => TimeSpan.FromTicks(DurationTicks);
            set => DurationTicks = value.Ticks;
        }

        /// <summary>
        /// The time in-between frames.
        /// </summary>
        [Property]
        public virtual long ResolutionTicks { get; set; }

        /// <summary>
        /// Stored as ticks between frames; at 50 fps this is 200,000 ticks, which is 20 ms.
        /// </summary>
        public virtual TimeSpan Resolution
        {
            get => TimeSpan.FromTicks(ResolutionTicks);
            set => ResolutionTicks = value.Ticks;
        }

        [Property]
        public virtual double FrameRate { get; set; }

        [Property]
        public virtual int TotalFrames { get; set; }

        /// <summary>
        /// Whether the video is use for motion capture tracking or not.
        /// </summary>
        [Property]
        public virtual bool IsMotionCaptureEnabled { get; set; }
    }
}
