using System;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;

namespace TelnoRen.Model.Persistence.Export.JC;

/// <summary>
/// Record for importing a video clip of the JC database, one per clip owned by a JCStudent.
/// </summary>
public sealed class JCVideo
{
    public int PersonID { get; set; }
    public int Person2ID { get; set; }
    public int ComparisonClipID { get; set; }
    public DateTime TabDate { get; set; }
    /// <summary>
    /// Full path of the clip file: the clip folder of the database joined with the stored file name.
    /// </summary>
    public string VideoClipFileName { get; set; }
    public string VideoClipName { get; set; }
    public Club Club { get; set; }
    /// <summary>
    /// The camera view as the JC database names it; used as the angle name of the imported video.
    /// </summary>
    public string CameraAngle { get; set; }
    public string Comment { get; set; }
    public int LastDisplayPos { get; set; }
    public int SoundMarkFieldNumber { get; set; }
    public int BackOfStrokeFieldNumber { get; set; }
    public string ClipType { get; set; }
    public int TabFieldPosition { get; set; }
    public int LessonNumber { get; set; }
    /// <summary>
    /// Frame of the impact, taken from the clip's tab string.
    /// </summary>
    public int ImpactPosition { get; set; }
    public int TrimIn { get; set; }
    public int TrimOut { get; set; }
    public bool IsImported { get; set; }
    public bool IsAutoCapture { get; set; }
    public bool Mirror { get; set; }
    public int Frames { get; set; }
    /// <summary>
    /// Raw column values, kept as the database returns them.
    /// </summary>
    public object Overlay { get; set; }
    public string GlobalID { get; set; }
    public object Calibration { get; set; }
}
