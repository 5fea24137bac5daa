/*
 * Starts the Sentry SDK with options built in code and returns the handle from SentrySdk.Init. The
 * environment name depends on whether the caller runs under tests and whether the product is a
 * development build. The release comes from the executing assembly's version, and the server name
 * comes from the machine name.
 */
using System;
using System.IO.Compression;
using System.Reflection;
using Sentry;
using TelnoRen.Installation.Info;

namespace TelnoRen.Services.Logging
{
    public static class SentrySdkHelper
    {
        public static IDisposable Init(bool isTestEnvironment)
        {
            var environment = GetEnvironment(isTestEnvironment, "Production");

            static string GetEnvironment(bool test, string configuration)
            {
                string environment;
                // The test flag wins over the development check, so tests report "NUnit -
                // Production" even on development builds.
                if (test)
                {
                    environment = $"NUnit - {configuration}";
                }
                else if (ProductInformation.IsDevelopmentVersion)
                {
                    environment = "Development";
                }
                else
                {
                    environment = configuration;
                }

                return environment;
            }

            var sentryOptions = new SentryOptions();
            sentryOptions.AddEventProcessor(new NoAggregateExceptionSentryEventProcessor());
            sentryOptions.Dsn = "https://PUBLIC_KEY@sentry.io/PROJECT_ID";
            sentryOptions.Release = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            sentryOptions.ServerName = Environment.MachineName;
            sentryOptions.Environment = environment;
            sentryOptions.MaxBreadcrumbs = 100;
            sentryOptions.RequestBodyCompressionLevel = CompressionLevel.Fastest;
            sentryOptions.AutoSessionTracking = true;

            // Dispose the returned handle at shutdown so that queued events are flushed before the
            // process exits.
            return SentrySdk.Init(sentryOptions);
        }
    }
}
