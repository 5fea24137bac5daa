/*
 * XmlElement on a List writes each clip as a repeated Clip element directly under VideoClips, with
 * no wrapping list element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TelnoRen.Model.Persistence.Export.Dto.v12
{
	[XmlRoot(ElementName = "VideoClips")]
	public class VideoClips
	{
		[XmlElement(ElementName = "Clip")]
		public List<Clip> Clip
		{
			get;
			set;
		}
	}
}
