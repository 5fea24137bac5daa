namespace MelraLin.Video.ML.Base;

/// <summary>
/// An <see cref="ObjectDisposedException"/> for a cached ONNX inference session
/// that was freed underneath an in-flight run. See
/// <see cref="InferenceRunner.RunWithSessionRebuild"/> for how it is caught and
/// recovered from.
/// </summary>
public sealed class InferenceSessionInvalidatedException : ObjectDisposedException
{
    /// <summary>
    /// The order is objectName first, then message, which is the opposite of the other
    /// constructor's (message, inner).
    /// </summary>
    public InferenceSessionInvalidatedException(string objectName, string message)
        : base(objectName, message)
    {
    }

    /// <summary>
    /// Callers above catch this as ObjectDisposedException too, since the class derives from it.
    /// </summary>
    public InferenceSessionInvalidatedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
