/*
 * Sets up the global Sentry SDK for the given environment and returns the handle whose disposal
 * shuts the SDK down again.
 */
using System;
using System.IO.Compression;
using System.Reflection;
using Sentry;

namespace MotionCatalyst.Logging;

public static class SentrySdkHelper
{
    public static IDisposable Init(SentryEnvironmentEnum environment)
    {
        var environmentTag = GetEnvironment(environment, "Production");

        // The release is the executing assembly's version, or 0.0.0 when it has none.
        var release = Assembly.GetExecutingAssembly()
                              .GetName()
                              .Version ?? new Version(0, 0, 0);

        var options = new SentryOptions
                      {
                          Dsn                     = "https://examplePublicKey@sentry.io/0",
                          Release                 = release.ToString(),
                          ServerName              = Environment.MachineName,
                          Environment             = environmentTag,
                          MaxBreadcrumbs          = 100,
                          RequestBodyCompressionLevel = CompressionLevel.Fastest,
                          AutoSessionTracking = true,
                      };

        options.AddEventProcessor(new NoAggregateExceptionSentryEventProcessor());

        // Automatic capture of unobserved task exceptions and unhandled AppDomain exceptions is
        // turned off, so only events reported through SentryErrorReporter reach Sentry.
        options.DisableUnobservedTaskExceptionCapture();
        options.DisableAppDomainUnhandledExceptionCapture();

        
        return SentrySdk.Init(options);
    }

    static string GetEnvironment(SentryEnvironmentEnum env, string configuration)
    {
        // Production and Development use the enum name; UnitTest gives "NUnit - " plus the
        // configuration, which Init passes as "Production".
        return env switch
               {
                   SentryEnvironmentEnum.Production => env.ToString(),
                   SentryEnvironmentEnum.Development => env.ToString(),
                   SentryEnvironmentEnum.UnitTest   => "NUnit - " + configuration,
                   _                                => throw new ArgumentOutOfRangeException(nameof(env), env, null)
               };
    }
}
