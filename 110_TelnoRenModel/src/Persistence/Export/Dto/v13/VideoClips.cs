/*
 * Holds the clip list inside Data.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v13
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        /// <summary>
        /// Clips are written as repeated Clip elements with no extra wrapper; a null or empty list
        /// writes none.
        /// </summary>
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }
}
