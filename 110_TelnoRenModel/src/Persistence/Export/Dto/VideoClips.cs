/*
 * XML list of video clips, written as repeated Clip elements directly inside VideoClips.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
// ReSharper disable InconsistentNaming

namespace TelnoRen.Model.Persistence.Export.Dto
{
    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }
}
