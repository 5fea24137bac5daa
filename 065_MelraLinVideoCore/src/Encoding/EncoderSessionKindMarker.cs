/*
 * Records on an exception's Data dictionary which encoder session kind was in use, and recovers it
 * later. MarkEncoderSessionKind stores the kind and returns the same exception for inline throws.
 * FindEncoderSessionKind walks from the outermost exception inward and returns the first kind set.
 * ToTagValue maps each kind to a short tag string and throws for any undeclared value.
 */
namespace MelraLin.Video.Core.Encoding;

public static class EncoderSessionKindMarker
{
	public const string TagKey = "video.encoder_session";

	private const string DataKey = "video.encoder_session";

	public static T MarkEncoderSessionKind<T>(
		this T exception,
		EncoderSessionKind kind
	) where T : Exception
	{
		exception.Data[DataKey] = kind;
		return exception;
	}

	public static EncoderSessionKind? FindEncoderSessionKind(Exception exception)
	{
		for ( var current = exception; current is not null; current = current.InnerException )
		{
			if ( current.Data[DataKey] is not EncoderSessionKind kind )
			{
				continue;
			}

			return kind;
		}

		// Null means no level in the chain was marked; unlike failure classification, there is no
		// fallback kind here.
		return null;
	}

	public static string ToTagValue( this EncoderSessionKind kind )
	{
		return kind switch
		{
			EncoderSessionKind.None => "none",
			EncoderSessionKind.Direct3D11 => "d3d11",
			EncoderSessionKind.CudaPrimaryContext => "cuda_primary",
			EncoderSessionKind.CudaOwnContext => "cuda_own_ctx",
			EncoderSessionKind.NvencGpuOption => "nvenc_gpu_option",
			EncoderSessionKind.NvencDefaultDevice => "nvenc_default_device",
			EncoderSessionKind.Direct3D11NoCudaDevice => "d3d11_no_cuda_device",
			_ => throw new ArgumentOutOfRangeException( nameof( kind ), kind, null )
		};
	}
}
