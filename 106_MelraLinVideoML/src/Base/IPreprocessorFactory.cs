/*
 * Builds a preprocessor from a normalization filter, output image format, model input size, tensor
 * shape and element type.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.ML.Base;
public interface IPreprocessorFactory
{
    IPreprocessor Create(VideoNormalizationFilter normalizationFilter, ImageFormat outputFormat, MelraLin.Utils.Types.Size modelInputSize, long[] tensorShape, Type tensorType);
}
