/*
 * Holds the list of force plate entries in Data.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ForcePlates")]
    public class ForcePlates
    {
        /// <summary>
        /// Each entry is written as a sibling ForcePlate element with no wrapper.
        /// </summary>
        [XmlElement(ElementName = "ForcePlate")]
        public List<ForcePlate> ForcePlate { get; set; }
    }
}
