/*
 * Checks a denoise window radius against the range 1 to 10 once, then writes it into shader source
 * text in place of the WINDOW_RADIUS token.
 */
using System;
using System.Globalization;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
  internal class DenoiseShaderProcessor : IShaderResourceProcessor
  {
    private readonly int _windowRadius;

    public DenoiseShaderProcessor(int windowRadius)
    {
      if (windowRadius < 1)
      {
        throw new ArgumentOutOfRangeException("windowRadius", "Window radius must be >= 1");
      }
      if (windowRadius > 10)
      {
        throw new ArgumentOutOfRangeException("windowRadius", "Window radius must be <= 10");
      }
      _windowRadius = windowRadius;
    }

    public string ProcessShaderResource(string shaderResource)
    {
      // The integer is written as plain invariant digits. Text without the token comes back
      // unchanged.
      return shaderResource
        .Replace("{ WINDOW_RADIUS }", _windowRadius.ToString(CultureInfo.InvariantCulture));
    }
  }
}
