/*
 * Carries one force plate failure: an error category, a message for users, a technical message and
 * the exception behind it. Record equality compares all four fields, the exception by reference.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities;

namespace MelraLin.Collect.Core.ForcePlate;

public readonly record struct ForcePlateError : IEquatable<ForcePlateError>
{
    public readonly ForcePlateErrorType Error;
    public readonly string FriendlyErrorMessage;
    public readonly string TechnicalErrorMessage;
    public readonly Exception Exception;

    public ForcePlateError(
        ForcePlateErrorType error,
        string friendlyErrorMessage,
        string technicalErrorMessage,
        Exception exception)
    {
        Error = error;
        FriendlyErrorMessage = friendlyErrorMessage;
        TechnicalErrorMessage = technicalErrorMessage;
        Exception = exception;
    }
}
