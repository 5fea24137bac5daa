using MelraLin.Utils.Types;

namespace MelraLin.Video.Core.Encoding;

public enum EncoderSessionKind
{
	None,
	Direct3D11,
	CudaPrimaryContext,
	CudaOwnContext,
	NvencGpuOption,
	NvencDefaultDevice,
	Direct3D11NoCudaDevice,
}

public enum EncoderFailureReason
{
	NvencDriverTooOld,
	NvencResource,
	NvencOther,
	HardwareOther,
	/// <summary>
	/// Failure raised when frame dimensions fall under the encoder's minimum.
	/// </summary>
	FrameBelowMinimum,
	FrameSizeBelowEncoderMinimum = FrameBelowMinimum,
	/// <summary>
	/// The AMF (AMD) encoder failed to initialize (120 VideoCaptureFileEncoder logs it instead of reporting it).
	/// </summary>
	// (explicit value: after the alias above it would otherwise repeat FrameBelowMinimum + 1)
	AmfInitFailure = FrameBelowMinimum + 1,
}

/// <summary>
/// Describes codec choices and frame limits that a video encoder requires.
/// </summary>
public interface IVideoEncoderOptions
{
	string AudioAvCodecName { get; }
	string VideoAvCodecName { get; }
	Size MinimumFrameDimension { get; }
	VideoFileContainerFormat? RequiredContainerFormat { get; }
}
