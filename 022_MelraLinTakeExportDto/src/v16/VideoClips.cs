/*
 * Holds the take's clips. Each item is written as a Clip element directly under VideoClips.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v16;

[XmlRoot(ElementName = "VideoClips")]
public class VideoClips
{

	[XmlElement(ElementName = "Clip")]
	public List<Clip> Clip { get; set; } = null!;

}
