/*
 * Splits preprocessing into a begin and end pair, so a batch can be started now and its tensor
 * collected later, with pending state exposed.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Base;

public interface IPreprocessorPipelined : IPreprocessor
{
    bool IsPipeliningEnabled { get; }
    void BeginPreprocess(RefArray<NativeImage> images, ImageProcessingTransforms[] imageProcessingTransforms);
    Ref<OrtValue> EndPreprocess();
    bool HasPendingPreprocess { get; }
}
