/*
 * Holds the pressure pad records. Each item becomes a PressurePad element directly under
 * PressurePads.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v15;

[XmlRoot(ElementName = "PressurePads")]
public class PressurePads
{

    [XmlElement(ElementName = "PressurePad")]
    public List<PressurePad> PressurePad { get; set; } = null!;

}
