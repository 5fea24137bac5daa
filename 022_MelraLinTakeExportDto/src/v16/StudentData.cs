/*
 * Profile of the person in a take: name and contact fields, handicap and handedness as free text,
 * a Links flag, a foot length, and optional center of mass values, all as integers.
 */
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "StudentData")]
public class StudentData
{

	[XmlElement(ElementName = "Firstname")]
	public string Firstname { get; set; } = null!;

	[XmlElement(ElementName = "Lastname")]
	public string Lastname { get; set; } = null!;

	[XmlElement(ElementName = "Address")]
	public string Address { get; set; } = null!;

	[XmlElement(ElementName = "Phone")]
	public string Phone { get; set; } = null!;

	[XmlElement(ElementName = "Email")]
	public string Email { get; set; } = null!;

	/// <summary>
	/// Kept as a string, so the file's own formatting survives as written.
	/// </summary>
	[XmlElement(ElementName = "Handicap")]
	public string Handicap { get; set; } = null!;

	[XmlElement(ElementName = "Links")]
	public bool Links { get; set; } = false;

	[XmlElement(ElementName = "Handedness")]
	public string Handedness { get; set; } = null!;

	/// <summary>
	/// Defaults to 0 when absent, so a missing value looks the same as a written zero.
	/// </summary>
	[XmlElement(ElementName = "FootLengthMm")]
	public int FootLengthMm { get; set; } = 0;

    /// <summary>
    /// Each coordinate is nullable, so any of them can be missing on its own.
    /// </summary>
    [XmlElement(ElementName = "CenterOfMassXMm")]
    public int? CenterOfMassXMm { get; set; }

    [XmlElement(ElementName = "CenterOfMassYMm")]
    public int? CenterOfMassYMm { get; set; }

    [XmlElement(ElementName = "CenterOfMassZMm")]
    public int? CenterOfMassZMm { get; set; }

}
