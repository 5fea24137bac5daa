/*
 * Holds the list of pressure pad entries in Data.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "PressurePads")]
    public class PressurePads
    {
        /// <summary>
        /// Entries are written as repeated PressurePad elements directly under PressurePads; a null
        /// or empty list writes none.
        /// </summary>
        [XmlElement(ElementName = "PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }
}
