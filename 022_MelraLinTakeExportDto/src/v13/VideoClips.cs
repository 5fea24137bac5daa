/*
 * Clips are written as repeated Clip elements directly under VideoClips, without another wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v13
{
    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }
}
