namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
///     Exception type for the failure of a video analysis operation
/// </summary>
public sealed class AnalysisFailedException : BaseCustomException
{
    /// <summary>
    /// Exception that is thrown when a video analysis operation fails.
    /// </summary>
    /// <param name="message"></param>
    public AnalysisFailedException(string message) : base(message) { }

    /// <summary>   Gets the prefix placed in front of the message </summary>
    public override string Prefix => "AnalysisFailedException: ";
}
