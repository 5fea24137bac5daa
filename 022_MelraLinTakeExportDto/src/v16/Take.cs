/*
 * Root of a take export. It holds the take's comment, sport, club, session, student profile,
 * sensor data, owner, stats, calibration histories and shaft fitting, plus version stamps for the
 * exporter and for the recording and exporting applications. Serializing a Take yields a Take
 * element, and reference members that are null are left out. Non-nullable value members are always
 * written and read back as their default when missing.
 */
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Take;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "Take")]
public class Take
{

	[XmlElement(ElementName = "Comment")]
	public string Comment { get; set; } = null!;

	[XmlElement(ElementName = "SportID")]
	public SportEnum SportID { get; set; }

    /// <summary>
    /// Plain ints, so a take without an online or local id reads back as 0.
    /// </summary>
    [XmlElement(ElementName = "OnlineID")]
	public int OnlineID { get; set; }

	[XmlElement(ElementName = "Club")]
	public Club Club { get; set; } = null!;

	[XmlElement(ElementName = "Session")]
	public Session Session { get; set; } = null!;

	[XmlElement(ElementName = "StudentData")]
	public StudentData StudentData { get; set; } = null!;

	[XmlElement(ElementName = "Data")]
	public Data Data { get; set; } = null!;

    [XmlElement(ElementName = "Id")]
	public int Id { get; set; }

    [XmlElement(ElementName = "Rating")]
    public RatingEnum Rating { get; set; }

    /// <summary>
    /// The element is named Date while the property is DateTicks. Files depend on the element name.
    /// </summary>
    [XmlElement(ElementName = "Date")]
    public long DateTicks { get; set; }

    [XmlElement(ElementName = "CenterOfMassXMm")]
    public int? CenterOfMassXMm { get; set; }

    [XmlElement(ElementName = "CenterOfMassYMm")]
    public int? CenterOfMassYMm { get; set; }
	
    [XmlElement(ElementName = "CenterOfMassZMm")]
    public int? CenterOfMassZMm { get; set; } 

	[XmlElement(ElementName = "FootLengthMm")]
	public int FootLengthMm { get; set; }

	/// <summary>
	/// Written under UserWeightKg; a null weight leaves the value unset.
	/// </summary>
	[XmlElement(ElementName = "UserWeightKg")]
	public double? UserWeight { get; set; }

	/// <summary>
	/// An integer exporter stamp, kept apart from the two application version strings.
	/// </summary>
	[XmlElement(ElementName = "ExporterVersion")]
	public int ExporterVersion { get; set; }

    [XmlElement(ElementName = "RecordApplicationVersion")]
	public string RecordApplicationVersion { get; set; } = null!;

    [XmlElement(ElementName = "ExportApplicationVersion")]
	public string ExportApplicationVersion { get; set; } = null!;

    [XmlElement(ElementName = "Activity")]
    public ActivityEnum Activity { get; set; }

    [XmlElement(ElementName = "ActivityOrder")]
    public int? ActivityOrder { get; set; }

    [XmlElement(ElementName = "MovementVariation")]
    public MovementVariationEnum? MovementVariation { get; set; }

    /// <summary>
    /// The BeforeTriggerDuration and AfterTriggerDuration elements hold tick counts. Null leaves
    /// either duration unset.
    /// </summary>
    [XmlElement(ElementName = "BeforeTriggerDuration")]
    public long? BeforeTriggerDurationTicks { get; set; }

    [XmlElement(ElementName = "AfterTriggerDuration")]
    public long? AfterTriggerDurationTicks { get; set; }

    [XmlElement(ElementName = "Owner")]
    public Owner Owner { get; set; } = null!;

    [XmlElement(ElementName = "Stats")]
    public Stats Stats { get; set; } = null!;

    /// <summary>
    /// Defaults to TakeSourceEnum.Unknown, so files without Source read back as Unknown.
    /// </summary>
    [XmlElement(ElementName = "Source")]
    public TakeSourceEnum Source { get; set; } = TakeSourceEnum.Unknown;

	/// <summary>
	/// Stays null and out of the XML unless a history list is assigned.
	/// </summary>
	[XmlElement(ElementName = "DataVisualsCalibrationHistories")]
	public DataVisualsCalibrationHistories DataVisualsCalibrationHistories { get; set; } = null!;

	/// <summary>
	/// Optional block that is left out of the XML while null.
	/// </summary>
	[XmlElement(ElementName = "ShaftFitting")]
	public ShaftFitting ShaftFitting { get; set; } = null!;
}
