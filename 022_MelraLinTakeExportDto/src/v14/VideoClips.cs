/*
 * Clips appear as repeated Clip elements directly inside VideoClips, with no further wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v14
{
    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }
}
