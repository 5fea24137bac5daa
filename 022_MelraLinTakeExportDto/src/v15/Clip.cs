/*
 * Describes one video clip in a take export. It holds file names, orientation flags, frame size
 * and timing, and nested force vector, motion capture and lens correction blocks. Reference
 * members start as null and are left out of the XML while they stay null. Nested types take their
 * element names from the properties here, not from their own XmlRoot.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Video;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "Clip")]
public class Clip
{

    [XmlElement(ElementName = "Name")]
    public string Name { get; set; } = null!;

    [XmlElement(ElementName = "Angle")]
    public string Angle { get; set; } = null!;

    [XmlElement(ElementName = "Flip")]
    public bool Flip { get; set; } = false;

    [XmlElement(ElementName = "Mirror")]
    public bool Mirror { get; set; } = false;

    [XmlElement(ElementName = "Rotation")]
    public double Rotation { get; set; }

	/// <summary>
	/// Enums are written by member name, so renaming a member of this enum would stop older files
	/// from loading into it.
	/// </summary>
	[XmlElement(ElementName = "OriginalSourceType")]
	public VideoSourceTypeEnum OriginalSourceType { get; set; }

	[XmlElement(ElementName = "ThumbnailFilename")]
    public string ThumbnailFilename { get; set; } = null!;

    [XmlElement(ElementName = "VideoFilename")]
    public string VideoFilename { get; set; } = null!;

    [XmlElement(ElementName = "SizeHeight")]
    public int SizeHeight { get; set; }

    [XmlElement(ElementName = "SizeWidth")]
    public int SizeWidth { get; set; }

    /// <summary>
    /// Duration and resolution are raw long tick counts. This class does not check them against
    /// FrameRate or TotalFrames.
    /// </summary>
    [XmlElement(ElementName = "DurationTicks")]
    public long DurationTicks { get; set; }

    [XmlElement(ElementName = "ResolutionTicks")]
    public long ResolutionTicks { get; set; }

    [XmlElement(ElementName = "FrameRate")]
    public double FrameRate { get; set; }

    [XmlElement(ElementName = "TotalFrames")]
    public int TotalFrames { get; set; }

    [XmlElement(ElementName = "ForceVectorCalibration")]
    public ForceVectorCalibration ForceVectorCalibration { get; set; } = null!;

    [XmlElement(ElementName = "MotionCapture")]
    public MotionCapture MotionCapture { get; set; } = null!;

    [XmlElement(ElementName = "LensIntrinsicsCorrection")]
    public LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; } = null!;

    /// <summary>
    /// This is nullable, so a file without this element reads back as null rather than false.
    /// </summary>
    [XmlElement(ElementName = "CcmAppliedDuringCapture")]
    public bool? CcmAppliedDuringCapture { get; set; }
}
