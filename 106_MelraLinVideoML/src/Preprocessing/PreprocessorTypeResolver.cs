using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MelraLin.Video.ML.Preprocessing;

/// <summary>
/// Single source of truth for choosing the ML input preprocessor implementation
/// from the two facts that determine it: the zero-copy setting and the resolved
/// execution provider (the provider the session actually resolved, on CPU fallback).
/// </summary>
public static class PreprocessorTypeResolver
{
	/// <summary>
	/// Resolves the preprocessor type. Zero-copy off always uses the portable
	/// effect-chain path regardless of provider. Zero-copy on follows the execution
	/// provider; because the fallback resolution happens before this call, an absent
	/// session (CPU fallback) correctly yields the effect-chain path - never a
	/// zero-copy type that would fail later at IO binding.
	/// </summary>
	public static PreprocessorTypeEnum Resolve(bool zeroCopy, ExecutionProviderEnum provider)
	{
		if (!zeroCopy)
		{
			// Zero-copy off always selects the effect-chain path, whatever the provider.
			return PreprocessorTypeEnum.EffectChainGPU;
		}

		// Any provider not listed here, CPU included, falls back to the effect-chain path.
		return provider switch
		{
			ExecutionProviderEnum.DirectML                               => PreprocessorTypeEnum.ZeroCopyGPU,
			ExecutionProviderEnum.CUDA or ExecutionProviderEnum.TensorRT => PreprocessorTypeEnum.ZeroCopyCUDA,
			_ => PreprocessorTypeEnum.EffectChainGPU
		};
	}
}
