/*
 * Lists pads as repeated PressurePad elements placed directly inside PressurePads, with no extra
 * wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "PressurePads")]
    public class PressurePads
    {
        [XmlElement(ElementName = "PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }
}
