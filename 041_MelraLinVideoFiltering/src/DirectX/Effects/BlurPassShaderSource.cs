/*
 * Supplies shader text for one blur pass. It builds a Gaussian kernel for the requested tap count
 * and writes the kernel's radius, offsets and weights into placeholder defines of the embedded
 * shader source before compilation.
 */
using System.Globalization;
using MelraLin.Video.Filtering.Kernels;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class BlurPassShaderSource : ShaderSourceEmbeddedResource
{
	
	private readonly ShaderTemplateEngineCaching<ResourceFileNameWithKernel1D> _templateEngine;

	public BlurPassShaderSource(string shaderResourceName, string shaderFunctionName, int taps, bool useLinearSampling = true ) : base(shaderResourceName, shaderFunctionName)
	{
		// Taps must be odd and at least 3, which gives a center tap with equal taps on each side;
		// 13 passes, while 12 or 1 throws.
		if (taps < 3)
		{
			throw new ArgumentOutOfRangeException(nameof(taps), $"Taps must be >= 3");
		}

		if (taps % 2 != 1)
		{
			throw new ArgumentOutOfRangeException(nameof(taps), $"Taps must odd");
		}

		FilterKernel1D filter;
		// BlurPass never passes useLinearSampling, so its kernels always come from GaussianLinear.
		if (useLinearSampling)
		{
            filter = FilterKernelGaussian.GaussianLinear(taps);
        }
		else
		{
            filter = FilterKernelGaussian.Gaussian(taps);
        }
		
		// Numbers are formatted with the invariant culture, so a locale with a comma decimal
		// separator cannot corrupt the HLSL lists; KERNEL_RADIUS receives the weight count, not
		// taps.
		this._templateEngine = new
		(
			 new(shaderResourceName, filter),
			[
				("KERNEL_RADIUS 0", $"KERNEL_RADIUS {filter.Weights.Length.ToString(CultureInfo.InvariantCulture)}"),				
				("KERNEL_OFFSETS 0", "KERNEL_OFFSETS " + string.Join(",", filter.Offsets.Select(f => f.ToString(CultureInfo.InvariantCulture)))),
				("KERNEL_WEIGHTS 0", "KERNEL_WEIGHTS " + string.Join(",", filter.Weights.Select(f => f.ToString(CultureInfo.InvariantCulture))))
			]
		);
	}

	/// <summary>
	/// Loads the embedded source through the base class, then substitutes the kernel defines.
	/// </summary>
	public override string GetShader()
	{
		var shaderCode = base.GetShader();
		return _templateEngine.Template(shaderCode);
	}

	private sealed record ResourceFileNameWithKernel1D(string resourceFileName, FilterKernel1D filter);
	
}
