/*
 * Persists one recorded video clip: its camera name and angle, display options, frame geometry and
 * timing, and the files it is stored in. The source constructor snapshots those values from a live
 * video source. The Raw path properties translate between full paths in memory and the stored
 * column text, which is relative when the file sits under BaseDir. TimeSpan values are kept as
 * tick columns, and the clip belongs to one HardwareData, with optional calibration records saved
 * alongside it.
 */
using System;
using Castle.ActiveRecord;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using System.IO;

namespace TelnoRen.Model.Interfaces.Entities;

[ActiveRecord("VideoClip", Lazy = true)]
public class VideoClip : EntityBaseClass, IVideoClipInfo
{
    #region Fields

    private string _angle;
    private string _name;
    private VideoSourceTypeEnum _sourceType;

    #endregion

    #region Constructors

    public VideoClip()
    {
    }

    /// <summary>
    /// A null source gets a placeholder name and angle with an Unknown type, and its size, timing
    /// and frame values stay at zero. The file path is stored in either case.
    /// </summary>
    public VideoClip(IVideoSource source, string filePath)
        : this()
    {
        if (source == null)
        {
            Name = "Default Name";
            Angle = "Default Angle";
            SourceType = VideoSourceTypeEnum.Unknown;
        }
        else
        {
            Name = source.Name;
            Angle = source.Angle;
            SourceType = source.Type;

            SizeWidth = source.Format.Size.Width;
            SizeHeight = source.Format.Size.Height;

            Duration = source.FrameStatistics.Duration;
            Resolution = source.FrameStatistics.Resolution;
            FrameRate = source.FrameStatistics.FrameRate;
            TotalFrames = source.FrameStatistics.TotalFrames;

            IsMotionCaptureEnabled = source.IsMotionCaptureEnabled;
        }

        VideoFilePath = filePath;
    }

    #endregion

    #region Properties

    [Property]
    public virtual string Angle
    {
        get => _angle;
        set => SetValue(ref _angle, value);
    }

    /// <summary>
    /// Falls back to Name when Angle is null or empty: Angle "" with Name "Front" gives "Front".
    /// </summary>
    public virtual string AngleOrName => !string.IsNullOrEmpty(Angle) ? Angle : Name;

    [Property]
    public virtual bool Flip { get; set; }

    /// <summary>
    /// Saving the clip also saves or updates its HardwareData through the SaveUpdate cascade.
    /// </summary>
    [BelongsTo("HardwareDataID", Type = typeof(HardwareData), Cascade = CascadeEnum.SaveUpdate)]
    public virtual HardwareData HardwareData { get; set; }

    /// <summary>
    ///     Unique ID.
    ///     These IDs are assigned by the database automatically.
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
    /// Not persisted, since it has no [Property] attribute; a clip loaded from the database keeps
    /// the enum's default value.
    /// </summary>
    public virtual VideoSourceTypeEnum SourceType
    {
        get => _sourceType;
        set => SetValue(ref _sourceType, value);
    }

    /// <summary>
    /// Full path in memory; only ThumbnailFilePathRaw is mapped to the column.
    /// </summary>
    public virtual string ThumbnailFilePath { get; set; }
    /// <summary>
    /// Column value: a path under BaseDir is stored relative, any other path is stored absolute.
    /// Reading back, a relative value is resolved against BaseDir and a rooted one kept as is.
    /// </summary>
    [Property(@"ThumbnailFilePath")]
    public virtual string ThumbnailFilePathRaw
    {
        // A null path makes the ?. chain yield null, which fails the is true test. Null therefore
        // passes through unchanged in both directions.
        get => ThumbnailFilePath?.IsSubPathOf(BaseDir.FullName) is true
            ? ThumbnailFilePath.RelativeToDir(BaseDir)
            : ThumbnailFilePath;

        set => ThumbnailFilePath = value is null || Path.IsPathRooted(value)
            ? value
            : BaseDir.GetFilePath(value);
    }

    public virtual string VideoFilePath { get; set; }
    /// <summary>
    /// Same rule as the thumbnail: paths outside BaseDir are persisted absolute.
    /// </summary>
    [Property(@"VideoFilePath")]
    public virtual string VideoFilePathRaw
    {
        get => VideoFilePath?.IsSubPathOf(BaseDir.FullName) is true
            ? VideoFilePath.RelativeToDir(BaseDir)
            : VideoFilePath;

        set => VideoFilePath = value is null || Path.IsPathRooted(value)
            ? value
            : BaseDir.GetFilePath(value);
    }

    /// <summary>
    /// Saved or updated together with the clip; LensIntrinsicsCorrection below cascades the same
    /// way.
    /// </summary>
    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(ForceVectorCalibration))]
    public virtual ForceVectorCalibration ForceVectorCalibration { get; set; }
    
    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(LensIntrinsicsCorrection))]
    public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Replaces the extension of VideoFilePath, or adds one if it has none: a video at clips/a.mp4
    /// gives clips/a.jpg.
    /// </summary>
    public virtual string GetDefaultThumbnailFileName(string extension = ".jpg")
    {
        return Path.ChangeExtension(VideoFilePath, extension);
    }

    #endregion

    #region Persisted Properties (Summary)

    [Property]
    public virtual int SizeHeight { get; set; }

    [Property]
    public virtual int SizeWidth { get; set; }

    [Property]
    public virtual long DurationTicks { get; set; }

    /// <summary>
    /// Stored as ticks of 100 ns, so 2 seconds is 20,000,000 in DurationTicks; Resolution below is
    /// stored the same way.
    /// </summary>
    public virtual TimeSpan Duration
    {
        get => TimeSpan.FromTicks(DurationTicks);
        set => DurationTicks = value.Ticks;
    }

    [Property]
    public virtual long ResolutionTicks { get; set; }

    public virtual TimeSpan Resolution
    {
        get => TimeSpan.FromTicks(ResolutionTicks);
        set => ResolutionTicks = value.Ticks;
    }

    [Property]
    public virtual double FrameRate { get; set; }

    [Property]
    public virtual int TotalFrames { get; set; }

    [Property]
    public virtual bool IsMotionCaptureEnabled { get; set; }

    #endregion
}
