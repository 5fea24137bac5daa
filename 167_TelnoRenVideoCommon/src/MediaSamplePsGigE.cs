using Prosilica.GigE.PvNet;

namespace TelnoRen.Video.Common
{
	/// <summary>
	/// A sample from a GigE camera: the PvAPI frame it was captured into travels with it, so the
	/// SDK's own routines (colour interpolation) can read it.
	/// </summary>
	public class MediaSamplePsGigE : MediaSample
	{
		public tFrame Frame;
	}
}
