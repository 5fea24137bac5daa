/*
 * Enumerates GenICam SFNC pixel format names; values are implicit, 0 through 14 in declaration
 * order, so inserting or reordering members changes them.
 */
using MelraLin.Video.Common;
using MelraLin.Win32;
using Microsoft.Win32;
using static HalconDotNet.HOperatorSet;

namespace MelraLin.Video.Halcon.Standards
{
	/// <summary>
	/// SFNC: Standard Features Naming Convention
	/// <para>https://www.emva.org/standards-technology/genicam/</para>
	/// </summary>
	public enum SFNC_PixelFormat
	{
		/// <summary>
		/// Bayer names end in the bits per pixel, 8 or 16.
		/// </summary>
		BayerRG8,
		BayerGR8,
		BayerGB8,
		BayerBG8,
		BayerRG16,
		BayerGR16,
		BayerGB16,
		BayerBG16,
		YUV422Packed,
		YUV422_YUYV_Packed,
		RGB8Packed,
		BGR8Packed,
		RGBA8Packed,
		BGRA8Packed,
		Mono8,
	}
}
