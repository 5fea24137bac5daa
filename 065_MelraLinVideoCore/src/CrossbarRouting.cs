/*
 * A serializable value pairing a crossbar input pin with an output pin.
 */
using System;

namespace MelraLin.Video.Core
{
	[Serializable]
	public struct CrossbarRouting
	{
		public int InputPin { get; set; }
		public int OutputPin { get; set; }
	}
}
