/*
 * Creates test frame generators for a single media type.
 */
namespace MelraLin.Video.Core;

public interface ITestVideoFrameGeneratorFactory
{
    ImageMediaType MediaType { get; }
    ITestVideoFrameGenerator CreateFrameGenerator();
}
