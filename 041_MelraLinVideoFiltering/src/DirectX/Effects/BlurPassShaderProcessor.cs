/*
 * Builds a Gaussian kernel from an odd tap count and writes its size, offsets and weights into
 * shader source text in place of fixed placeholder tokens.
 */
using System;
using System.Globalization;
using System.Linq;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.Kernels;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
  internal class BlurPassShaderProcessor : IShaderResourceProcessor
  {
    private readonly FilterKernel1D _filterKernel;

    public BlurPassShaderProcessor(int taps, bool useLinearSampling = true)
    {
      // Only odd counts of 3 or more pass: 5 is accepted, while 1 or 4 throws.
      if (taps < 3)
      {
        throw new ArgumentOutOfRangeException("taps", "Taps must be >= 3");
      }
      if (taps%2 != 1)
      {
        throw new ArgumentOutOfRangeException("taps", "Taps must odd");
      }
      if (useLinearSampling)
      {
        _filterKernel = FilterKernelGaussian.GaussianLinear(taps);
      }
      else
      {
        _filterKernel = FilterKernelGaussian.Gaussian(taps);
      }
    }

    public string ProcessShaderResource(string shaderResource)
    {
      // Invariant culture keeps a period as the decimal mark, so no locale comma mixes with the
      // comma list separator. KERNEL_TAPS takes the kernel's weight count, not the requested taps.
      return shaderResource
        .Replace("{ KERNEL_TAPS }", _filterKernel.Weights.Length.ToString(CultureInfo.InvariantCulture))
        .Replace("{ KERNEL_OFFSETS }",
                 string.Join(",", _filterKernel.Offsets.Select(f => f.ToString(CultureInfo.InvariantCulture))))
        .Replace("{ KERNEL_WEIGHTS }",
                 string.Join(",", _filterKernel.Weights.Select(f => f.ToString(CultureInfo.InvariantCulture))));
    }
  }
}
