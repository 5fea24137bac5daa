using System.Numerics;

namespace MelraLin.Video.Core;

/// <summary>Per-channel normalization: (pixel - Subtract) / Divide. Used for ImageNet/VGG pipelines or custom parity.</summary>
public sealed record VideoNormalizationFilter(Vector4 Subtract, Vector4 Divide)
{
	/// <summary>Identity normalization (subtract 0, divide 1).</summary>
	public static VideoNormalizationFilter Default = new(Vector4.Zero, Vector4.One);
	/// <summary>ImageNet mean/std normalization (RGB).</summary>
	public static VideoNormalizationFilter ImageNet = new(new Vector4(0.485f, 0.456f, 0.406f, 0f), new Vector4(0.229f, 0.224f, 0.225f, 1f));
}
