/*
 * Signs in to the launch monitor SDK during base-class initialization and reports the outcome as a
 * boolean. The sign-in delegate runs on the thread pool and is waited on synchronously. An
 * authorization exception is classified and logged at a severity chosen by its cause, and the
 * message is stored in Error. Otherwise the SDK's authorization flag decides success, and claims
 * are logged when they can be read.
 */
using MelraLin.Collect.Core;
using MotionCatalyst.Logging;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Initializer for BriteTix Kit SDK.
/// </summary>
public sealed class Initializer : HardwareSystemInitializerBase
{
    private const string AccountId = "YOUR_ACCOUNT_ID";
    private const string AccountKey = "YOUR_ACCOUNT_KEY";

    private readonly System.Func<Task> _signIn;
    public Initializer() : this(() => EltaZa.LaunchMonitor.Connect.Initialize(AccountId, AccountKey))
    {
    }

    private readonly System.Threading.Lock _syncRoot = new();

    /// <summary>
    /// Accepts any sign-in delegate and throws on null; the public constructor supplies one that
    /// calls Connect.Initialize.
    /// </summary>
    internal Initializer(System.Func<Task> signIn)
    {
        _signIn = signIn ?? throw new System.ArgumentNullException(nameof(signIn));
    }

    /// <inheritdoc/>
    protected override bool InitializeInternal()
    {
        // Serializes concurrent initialization attempts so only one sign-in runs at a time.
        lock (_syncRoot)
        {
            try
            {
                // GetResult rethrows the original exception rather than an AggregateException, so
                // the catch below can match NotAuthorizedException.
                Task.Run(_signIn).GetAwaiter().GetResult();
            }
            catch (EltaZa.LaunchMonitor.NotAuthorizedException e)
            {
                var cause = SignInFailure.Classify(e);
                string message = SignInFailure.Describe(cause);

                if (cause == SignInFailureCause.Rejected)
                {
                    Log.Collect.Error(e, message);
                }
                else
                {
                    Log.Collect.Warn(e, message);
                }

                Error = message;
                return false;
            }

            // Sign-in can finish without throwing yet leave the SDK unauthorized; this check fails
            // initialization in that case.
            if (!EltaZa.LaunchMonitor.Connect.Authorization.IsAuthorized)
            {
                Log.Collect.Warn("BriteTix Kit SDK authorization failed");
                Error = "BriteTix KIT sign-in failed. Please check your internet connection.";
                return false;
            }

            // Claims only feed a log line, so failing to read them is logged at debug level and
            // does not fail initialization.
            try
            {
                var claims = EltaZa.LaunchMonitor.Connect.Authorization.Claims;
                if (claims != null)
                {
                    Log.Collect.Info($"BriteTix KIT SDK claims: {string.Join(", ", claims.Select(c => $"{c.Key}={c.Value}"))}");
                }
            }
            catch (Exception e)
            {
                Log.Collect.Debug(e, "Could not read SDK authorization claims");
            }

            Log.Collect.Info("BriteTix KIT SDK initialized successfully");
            return true;
        }
    }
}
