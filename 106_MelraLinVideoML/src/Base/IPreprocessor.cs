/*
 * Turns one image, or an array of images each with its own transforms, into a single OrtValue
 * tensor held in a Ref wrapper.
 */
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Core;
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Base;

public interface IPreprocessor : IDisposable
{
    Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image,
        ImageProcessingTransforms imageProcessingTransforms);

    Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images,
        ImageProcessingTransforms[] imageProcessingTransforms);
}
