using EltaZa.LaunchMonitor;
using JWT.Exceptions;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Why a sign-in failed, as far as the user can be told about it.
/// </summary>
internal enum SignInFailureCause
{
    /// <summary>
    /// The computer's clock is wrong. FS KIT issues its token already expired
    /// in that case, so this is distinguishable from every other failure.
    /// </summary>
    WrongClock,

    /// <summary>
    /// The service could not be reached.
    /// </summary>
    NoNetwork,

    /// <summary>
    /// The service refused the credentials, or something unexpected happened.
    /// </summary>
    Rejected,
}

/// <summary>
/// Plain-language translation of a KIT sign-in failure.
///
/// The options screen surfaces a raised failure to the user by name and
/// message only, so the message carries the user's next action in itself
/// — and it must not name a mechanism that does not apply to them.
/// The whole point of this type is that it is testable without a sign-in.
/// </summary>
internal static class SignInFailure
{
    /// <summary>
    /// Clock text does not name WebView2: the two are unrelated.
    /// </summary>
    internal const string ClockMessage =
        "BriteTix KIT sign-in failed because this computer's clock is wrong: " +
        "the sign-in token was rejected as expired the moment it was issued. " +
        "Set the Windows date, time and time zone to update automatically, " +
        "then restart the application.";

    internal const string NetworkMessage =
        "BriteTix KIT sign-in failed. Please check your internet connection.";

    internal const string RejectedMessage =
        "BriteTix KIT sign-in was rejected or failed unexpectedly. Please contact support.";

    /// <summary>
    /// Classifies a KIT sign-in failure by the types of the exceptions it wraps:
    /// an expired token means a wrong clock, a transport error means no network,
    /// and anything else counts as a rejection.
    /// </summary>
    internal static SignInFailureCause Classify(NotAuthorizedException exception)
    {
        // A transport error is only remembered, not returned, because an expired token deeper in
        // the chain must still win.
        var networkFailure = false;

        foreach (var inner in InnerExceptions(exception))
        {
            switch (inner)
            {
                // Checked before anything else: an expired token points to the clock even when a
                // network error is also present.
                case TokenExpiredException:
                    return SignInFailureCause.WrongClock;

                case HttpRequestException:
                case SocketException:
                case System.TimeoutException:
                // Cancellation is counted as a network failure, on the assumption that it comes
                // from a timed-out request.
                case System.OperationCanceledException:
                    networkFailure = true;
                    break;
            }
        }

        return networkFailure
            ? SignInFailureCause.NoNetwork
            : SignInFailureCause.Rejected;
    }

    internal static string Describe(SignInFailureCause cause)
    {
        // Any unknown cause falls back to the rejection text.
        return cause switch
        {
            SignInFailureCause.WrongClock => ClockMessage,
            SignInFailureCause.NoNetwork => NetworkMessage,
            _ => RejectedMessage,
        };
    }

    private static IEnumerable<System.Exception> InnerExceptions(System.Exception exception)
    {
        // Depth-first walk over the whole exception tree, not just the first chain; the outer
        // exception itself is not yielded. An AggregateException contributes its InnerExceptions
        // instead of its InnerException, which avoids visiting its first child twice.
        var pending = new Stack<System.Exception>();
        if (exception.InnerException != null)
            pending.Push(exception.InnerException);

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            yield return current;

            if (current is System.AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                    pending.Push(inner);
            }
            else if (current.InnerException != null)
            {
                pending.Push(current.InnerException);
            }
        }
    }
}
