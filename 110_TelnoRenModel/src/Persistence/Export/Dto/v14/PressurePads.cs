/*
 * Holds the exported pressure pads; XmlElement on the list writes each one as a repeated
 * PressurePad child, with no wrapper element.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "PressurePads")]
    public class PressurePads
    {
        [XmlElement(ElementName = "PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }
}
