/*
 * Builds the Autofac container used at startup. The registry service depends on whether a hive
 * directory is given, application paths are read through that service, and logging is built from
 * those paths. Resolving IApplicationPaths is where bad registry data stops startup: the failure
 * is logged through fixed fallback directories, then AppStartupBlockedException is thrown. Most
 * registrations are singletons.
 */
using Autofac;
using Autofac.Core.Lifetime;
using MelraLin.App.Exceptions;
using MelraLin.App.Hive;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Logging;
using MotionCatalyst.Logging.Serilog;
using TelnoRen.Installation.Info;
using TelnoRen.Model;

namespace MelraLin.App;

public static class ProgramConfiguration
{
    internal static ILifetimeScope Configure(string? hiveDir, int[]? takeIdsToPlay = null)
    {
        var builder = new ContainerBuilder();

        // A null, empty or whitespace hiveDir selects the normal registry service; any other value
        // wraps that directory in a hive-based registry service.
        if (string.IsNullOrWhiteSpace(hiveDir))
        {
            builder.RegisterType<AppRegistryService>()
                   .As<IAppRegistryService>()
                   .SingleInstance();
        } else
        {
            builder.Register(_ => new AppRegistryServiceForHive(new(hiveDir)))
                   .As<IAppRegistryService>()
                   .SingleInstance();
        } 

        // Register ILogConfigurationService as SerilogConfigurationService
        builder.RegisterType<SerilogConfigurationService>()
               .As<ILogConfigurationService>()
               .SingleInstance();

        // Register LoggingService with dependency on IApplicationPaths
        builder.Register(c => CreateLoggingService(c.Resolve<IApplicationPaths>()))
               .SingleInstance();

        builder.Register(c =>
        {
            try
            {
                return ApplicationPaths.FromRegistry(c.Resolve<IAppRegistryService>()); 
            }
            catch (Exception ex)
            {
                // The registered LoggingService cannot be used here because it depends on
                // IApplicationPaths, the registration that just failed, so a logger over hardcoded
                // paths is built directly.
                CreateLoggingService(CreateFallBackApplicationPathsForLogging())
                    .CreateLogger("App")
                    .Error(ex, "Unable to create Application Paths, possibly due to bad registry values");

                throw new AppStartupBlockedException();
            }
        })
           .As<IApplicationPaths>()
           .SingleInstance();

        // Autofac's default lifetime applies here, so each resolve creates a new migrator.
        builder.RegisterType<ApplicationPathsMigrator>().AsSelf();

        // takeIdsToPlay may be null; the instance is created now and the same object is returned
        // for every resolve.
        builder
            .RegisterInstance(new GrandCollectionTestInProcess(takeIdsToPlay));

        return builder.Build();
    }

    private static LoggingService CreateLoggingService(IApplicationPaths appPaths)
    {
        return new LoggingService(LoggingService.LogServiceType.SerilogService, appPaths.LogsDir, appPaths.SettingsDir);
    }

    private static ApplicationPaths CreateFallBackApplicationPathsForLogging()
    {
        return new ApplicationPaths(databaseDir: @"C:\ProgramData\TelnoRen\database",
                                    dataDir: @"C:\ProgramData\TelnoRen",
                                    installDir: @"C:\Program Files\MelraLin\TelnoRen\");
    }
}
