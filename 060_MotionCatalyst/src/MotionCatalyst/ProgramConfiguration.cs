/*
 * Builds the Autofac container for startup from the parsed start command. The registry service is
 * backed by a hive directory when one was given, and by the default service otherwise. Application
 * paths are read through that registry service, and the logging service is built from those paths.
 * Most registrations are singletons. If the paths cannot be built, the error is logged to fixed
 * fallback directories and startup is blocked with AppStartupBlockedException.
 */
using System;
using System.IO;
using Autofac;
using Autofac.Builder;
using MotionCatalyst.Exceptions;
using MotionCatalyst.Hive;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model;

namespace MotionCatalyst
{
    public static class ProgramConfiguration
    {
        internal static ILifetimeScope Configure(StartAppCommand startAppCommand)
        {
            var builder = new ContainerBuilder();

            // If a hive directory is defined, manage all data access through it.
            var hiveDir = startAppCommand.HiveDir;
            if (!string.IsNullOrWhiteSpace(hiveDir))
            {
                // The lambda captures hiveDir, so the DirectoryInfo is created on the first
                // resolve and then reused, because the registration is SingleInstance.
                builder.Register(_ => new AppRegistryServiceForHive(new DirectoryInfo(hiveDir)))
                    .As<IAppRegistryService>()
                    .SingleInstance();
            }
            else // others, we use the default
            {
                builder.RegisterType<AppRegistryService>()
                    .As<IAppRegistryService>()
                    .SingleInstance();
            }

            // Resolving the logging service first resolves IApplicationPaths, which triggers the
            // registry lookup registered below. Autofac resolves lazily, so the order of
            // registration does not matter. There is no As, so consumers resolve the concrete
            // LoggingService.
            builder.Register(c =>CreateLoggingService(c.Resolve<IApplicationPaths>()))
                .SingleInstance();

            builder.Register(c =>
            {
                try { return ApplicationPaths.FromRegistry(c.Resolve<IAppRegistryService>()); }

                
                catch (Exception ex)
                {
                    // The container's logging service cannot be used here, because it depends on
                    // the paths that just failed to build, so a separate logger is created on
                    // hardcoded directories.
                    CreateLoggingService(CreateFallBackApplicationPathsForLogging())
                        .CreateLogger("App")
                        .Error(ex, "Unable to create Application Paths, possibly due to bad registry values");

                    throw new AppStartupBlockedException();
                }
            })
            .As<IApplicationPaths>()
            .SingleInstance();

            

            // There is no SingleInstance, so each resolve yields a new migrator.
            builder.RegisterType<ApplicationPathsMigrator>()
            .AsSelf();

            // TakeIds is null when the takes option was not given.
            builder.RegisterInstance(new GrandCollectionTestInProcess(startAppCommand.TakeIds));

            return builder.Build();
        }

        private static LoggingService CreateLoggingService(IApplicationPaths appPaths)
        {
            return new LoggingService(LoggingService.LogServiceType.Debug,appPaths.LogsDir,appPaths.SettingsDir);
        }

        private static IApplicationPaths CreateFallBackApplicationPathsForLogging()
        {
            var programFilesDir = @"C:\Program Files\MelraLin\TelnoRen\";
            var programDataDir = @"C:\ProgramData\TelnoRen";
            var databaseFilePath = Path.Combine(programDataDir, "database");

            return new ApplicationPaths(databaseFilePath, programDataDir, programFilesDir);
        }
    }
}
