/*
 * A serializable value describing a crossbar port, its related pin and its connector.
 */
using System;

namespace MelraLin.Video.Core
{
	[Serializable]
	public struct CrossbarPort
	{
		public int Index { get; set; }
		public int RelatedPin { get; set; }
		public string PhysicalConnector { get; set; }
	}
}
