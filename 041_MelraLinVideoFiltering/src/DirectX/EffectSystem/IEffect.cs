/*
 * Base effect contract: output size from input size, plus input and output image formats.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public interface IEffect : IDisposable
{
    Size GetOutputSize(Size inputSize);

    ImageFormat InputFormat { get; }

    ImageFormat OutputFormat { get; }
}
