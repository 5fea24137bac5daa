using DirectShowLib;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Definitions.FFDShow;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Definitions
{
	/// <summary>
	/// Identifiers of DirectShow filters the application can instantiate through InstalledFilters.
	/// </summary>
	public enum ScDsFilters
	{
		// ReSharper disable InconsistentNaming
		FFDShowEncoder,

		FFDShowDecoder,

		FFDShowDecoderDXVA,

		SC_Deinterlace,

		SC_CsSource,

		SC_Buffer,

		SC_GMFBridge,

		SC_Transform,

		SC_PushSource,

		SC_SampleGrabber2,

		// media looks

		MLScreenCapture,
		MLVidConverter,

		MLProxy,
		HaaliMediaSplitter,

        // Lagarith lossless codec
        Lagarith,

        // Huffyuv lossless codec
        Huffyuv,

		// deflicker
		SC_Deflicker,
		// ReSharper restore InconsistentNaming
	}
}
