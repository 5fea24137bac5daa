using MelraLin.Video.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.ML.Base;
using TelnoRen.Utilities.Ref;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System.Reflection;

namespace MelraLin.Video.ML.Extensions;

public static class VideoFrameExtensions
{
    private static readonly ConstructorInfo OrtValueConstructor;

    /// <summary>
    /// The OrtValue constructor that adopts a native handle is non-public, and its signature
    /// differs between ONNX Runtime builds. Lookup failure throws once in the type initializer, and
    /// the message lists the constructors that exist.
    /// </summary>
    static VideoFrameExtensions()
    {
        // Get constructor using reflection
        // Try the 2-parameter version first (IntPtr, bool), then fall back to 1-parameter version (IntPtr)
        OrtValueConstructor = typeof(OrtValue).GetConstructor(
                                  BindingFlags.Instance | BindingFlags.NonPublic,
                                  null,
                                  [typeof(IntPtr), typeof(bool)],
                                  null) ??
                              typeof(OrtValue).GetConstructor(
                                  BindingFlags.Instance | BindingFlags.NonPublic,
                                  null,
                                  [typeof(IntPtr)],
                                  null) ??
                              throw new InvalidOperationException(
                                  "Failed to find OrtValue constructor. Available non-public constructors: " +
                                  string.Join(", ",
                                      typeof(OrtValue).GetConstructors(
                                              BindingFlags.Instance | BindingFlags.NonPublic)
                                          .Select(c =>
                                              $"({string.Join(", ", c.GetParameters().Select(p => p.ParameterType.Name))})")));
    }

    /// <summary>
    /// The OrtValue depends on the image reference, so the image buffer stays alive while the
    /// tensor is in use.
    /// </summary>
    public static Ref<OrtValue> ToOrtValue(this Ref<NativeImage> imageRef, Type tensorType, long[] tensorShape)
        => imageRef.ExtractDependent((v) => v[0].ToOrtValue(tensorType, tensorShape));

    /// <summary>
    /// Create an OrtValue from a native buffer of data with a tensor shape to define the layout/dimensions of the flattened buffer block.
    /// </summary>
    /// <param name="buffer">The native buffer with the unmanaged image data</param>
    public static OrtValue ToOrtValue(this NativeBuffer buffer, Type tensorType, long[] tensorShape)
    {
        var expectedSize = ShapeUtils.GetSizeForShape(tensorShape);

        var elementInfo = TensorBase.GetTypeInfo(tensorType)
                          ?? throw new ArgumentException($"Tensor of type: {tensorType} is not supported");

        // The buffer may be larger than the shape needs but never smaller. For example, shape
        // {1,3,256,192} of float needs 147456 elements, which is 589824 bytes.
        if (expectedSize > (long)buffer.Size / elementInfo.TypeSize)
        {
            throw new ArgumentException( $"Buffer size: {buffer.Size} is less than shape size: {expectedSize} elements");
        }

        // This is the buffer size in bytes, not an element count; it is passed as the data length
        // to the native call.
        var elementCount = buffer.Size;

        OrtHacks.VerifySuccess(OrtHacks.OrtCreateTensorWithDataAsOrtValue(
            OrtMemoryInfo.DefaultInstance.DangerousGetHandle(), buffer, (UIntPtr)elementCount, tensorShape, (UIntPtr)tensorShape.Length,
            (OrtHacks.TensorElementType)elementInfo.ElementType, out var bufferHandle));

        // With the two-parameter constructor, true is passed alongside the handle; with the
        // one-parameter form only the handle is given.
        var parameters = OrtValueConstructor.GetParameters().Length == 2
            ? new object[] { bufferHandle, true }
            : new object[] { bufferHandle };
        return (OrtValue)OrtValueConstructor.Invoke(parameters);
    }

    /// <summary>
    /// Save a normalized tensor to a png image on disk.  This is primarily used to debug the inference pipeline further upstream.
    /// </summary>
    public static void SaveTensorToImage<T>(this IVideoFrame videoFrame, string outPath, bool openImage = false)
        where T : unmanaged
    {
        videoFrame.Image.SaveTensorToImage<T>(outPath, openImage);
    }
}
