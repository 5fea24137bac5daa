/*
 * Wraps a failed hardware encoder start in a single exception, along with any failed software
 * fallback. The four-argument constructor makes the hardware exception the inner exception. The
 * five-argument constructor wraps both failures in an AggregateException. FailureChain lists the
 * failures as a read-only list, hardware first. The message names the adapter's trimmed
 * description, or "default adapter" when none is given, along with the encoder codec.
 */
using MelraLin.Video.Core.GPU;

namespace MelraLin.Video.Core.Encoding;

public sealed class VideoEncoderInitializationException : Exception
{
	public VideoEncoderInitializationException(
		AdapterIdentity? adapter,
		string encoderCodec,
		string? fallbackCodecAttempted,
		Exception hardwareException
	) : base(
		BuildMessage(adapter, encoderCodec, fallbackCodecAttempted),
		hardwareException
	)
	{
		Adapter = adapter;
		EncoderCodec = encoderCodec;
		FallbackCodecAttempted = fallbackCodecAttempted;
		// Holds the hardware failure only; InnerException is that same exception.
		FailureChain = new List<Exception>( [hardwareException] ).AsReadOnly();
	}

	public VideoEncoderInitializationException(
		AdapterIdentity? adapter,
		string encoderCodec,
		string? fallbackCodecAttempted,
		Exception hardwareException,
		Exception fallbackException
	) : base(
		BuildMessage(adapter, encoderCodec, fallbackCodecAttempted),
		new AggregateException(
			$"Both hardware encoder '{encoderCodec}' and software fallback '{fallbackCodecAttempted}' failed.",
			hardwareException,
			fallbackException
		)
	)
	{
		Adapter = adapter;
		EncoderCodec = encoderCodec;
		FallbackCodecAttempted = fallbackCodecAttempted;
		// Order matches the AggregateException: hardware failure, then fallback failure.
		FailureChain = new List<Exception>( [hardwareException, fallbackException] ).AsReadOnly();
	}

	public AdapterIdentity? Adapter { get; }

	public string EncoderCodec { get; }

	public string? FallbackCodecAttempted { get; }

	public IReadOnlyList<Exception> FailureChain { get; }

	private static string BuildMessage(
		AdapterIdentity? adapter,
		string encoderCodec,
		string? fallbackCodecAttempted
	)
	{
		var adapterText = adapter.HasValue ? adapter.Value.Description.Trim() : "default adapter";
		// The wording depends only on whether a fallback codec name was given, not on which
		// constructor ran.
		return fallbackCodecAttempted is null
			? $"Hardware encoder '{encoderCodec}' on {adapterText} failed and no software fallback profile was available."
			: $"Hardware encoder '{encoderCodec}' on {adapterText} failed and fallback '{fallbackCodecAttempted}' also failed.";
	}
}
