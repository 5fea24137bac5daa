namespace MelraLin.Video.ML.Base;

/// <summary>
/// Wraps the raw exception thrown out of an ONNX Runtime inference run.
/// </summary>
public sealed class InferenceException : Exception
{
    /// <summary>
    /// With no kind given, the exception is classified as Unknown, so ExecutionProviderFallback
    /// will not step down for it.
    /// </summary>
    public InferenceException(string msg, Exception e)
        : this(msg, e, InferenceFailureKind.Unknown)
    {
    }

    public InferenceException(string msg, Exception e, InferenceFailureKind kind)
        : base(msg, e)
    {
        Kind = kind;
    }

    /// <summary>
    /// Coarse classification of the underlying failure — see <see cref="InferenceFailureKind"/>.
    /// </summary>
    public InferenceFailureKind Kind { get; }
}
