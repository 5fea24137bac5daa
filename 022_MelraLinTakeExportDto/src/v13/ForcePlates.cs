/*
 * Lists force plates as repeated ForcePlate elements directly inside ForcePlates, without a
 * further wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "ForcePlates")]
    public class ForcePlates
    {
        [XmlElement(ElementName = "ForcePlate")]
        public List<ForcePlate> ForcePlate { get; set; }
    }
}
