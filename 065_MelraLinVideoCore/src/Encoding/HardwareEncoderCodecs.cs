/*
 * Classifies encoder codec names by suffix, ignoring case; a null name matches none of _qsv,
 * _nvenc or _amf.
 */
namespace MelraLin.Video.Core.Encoding;

public static class HardwareEncoderCodecs
{
	public static bool IsQsv(string? codecName)
	{
		return codecName?.EndsWith("_qsv", StringComparison.OrdinalIgnoreCase) == true;
	}

	public static bool IsNvenc(string? codecName)
	{
		return codecName?.EndsWith("_nvenc", StringComparison.OrdinalIgnoreCase) == true;
	}

	public static bool RequiresAdapterBoundDevice(string? codecName)
	{
		return IsNvenc(codecName) || codecName?.EndsWith("_amf", StringComparison.OrdinalIgnoreCase) == true;
	}

	public static bool IsBelowMinimumFrameSize(MelraLin.Utils.Types.Size frameSize, MelraLin.Utils.Types.Size minimum)
	{
		// An empty minimum turns the check off; otherwise one short side suffices, e.g. 1280x600
		// against 640x720 is below.
		return !minimum.IsEmpty && (frameSize.Width < minimum.Width || frameSize.Height < minimum.Height);
	}
}
