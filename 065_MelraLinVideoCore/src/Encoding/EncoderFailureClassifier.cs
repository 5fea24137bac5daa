/*
 * Tags exceptions with an EncoderFailureReason in their Data dictionary and reads it back.
 * Throwers call MarkEncoderFailureReason, which returns the same exception so it can be thrown
 * inline. Classify walks from the outermost exception through InnerException and returns the first
 * reason found, so an outer mark wins over an inner one. With no mark it falls back to NvencOther
 * or HardwareOther, depending on isNvenc. ToTagValue turns a reason into a snake_case string for
 * the TagKey tag.
 */
namespace MelraLin.Video.Core.Encoding;

public static class EncoderFailureClassifier
{
	public const string TagKey = "video.encoder_failure_reason";

	private const string DataKey = "video.encoder_failure_reason";

	public static T MarkEncoderFailureReason<T>(this T exception, EncoderFailureReason reason) where T : Exception
	{
		exception.Data[DataKey] = reason;
		return exception;
	}

	public static EncoderFailureReason Classify(Exception exception, bool isNvenc)
	{
		for (var current = exception; current is not null; current = current.InnerException)
		{
			if (current.Data[DataKey] is not EncoderFailureReason reason)
			{
				continue;
			}

			return reason;
		}

		return isNvenc ? EncoderFailureReason.NvencOther : EncoderFailureReason.HardwareOther;
	}

	public static string ToTagValue(this EncoderFailureReason reason)
	{
		return reason switch
		{
			EncoderFailureReason.NvencDriverTooOld => "nvenc_driver_too_old",
			EncoderFailureReason.NvencResource => "nvenc_resource",
			EncoderFailureReason.NvencOther => "nvenc_other",
			EncoderFailureReason.HardwareOther => "hardware_other",
			EncoderFailureReason.FrameBelowMinimum => "frame_below_minimum",
			_ => throw new ArgumentOutOfRangeException(nameof( reason ), reason, null)
		};
	}
}
