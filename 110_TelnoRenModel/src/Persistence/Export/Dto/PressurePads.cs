/*
 * XML list of pressure pads, written as repeated PressurePad elements directly inside
 * PressurePads.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName ="PressurePads")]
    public class PressurePads
    {
        [XmlElement(ElementName ="PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }
}
