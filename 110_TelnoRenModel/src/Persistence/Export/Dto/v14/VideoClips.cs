/*
 * Holds the clip list inside Data.
 */
namespace TelnoRen.Model.Persistence.Export.Dto.v14
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        /// <summary>
        /// Each clip is written as a sibling Clip element with no wrapper; a null or empty list
        /// writes none.
        /// </summary>
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }
}
