/*
 * XML-serialized record of one feature, written as a Feature element with group, subject and
 * hidden flag as attributes.
 */
using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Program;

[XmlType("Feature")]
public sealed class HighlightFeatureSetting
{
    [XmlAttribute]
    public string Group { get; set; } = null!;

    [XmlAttribute]
    public string Subject { get; set; } = null!;

    [XmlAttribute]
    public bool Hidden { get; set; }
}
