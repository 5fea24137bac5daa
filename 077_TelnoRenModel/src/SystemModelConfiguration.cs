/*
 * Builds the Autofac registrations for the model layer. ConfigureAsync adds explicit registrations
 * and suffix-based assembly scans over the platform assemblies in a fixed order, then calls
 * ConfigureJobScheduling to add the Quartz modules. RegisterSubSettingsModels separately exposes
 * each part of ISettingsModel as its own service. Order matters because in Autofac the last
 * registration of a service becomes its default: scans marked PreserveExistingDefaults do not
 * displace earlier registrations, while scans and explicit registrations without it do. Most
 * services are singletons, the database context lives per lifetime scope, and a few registrations
 * with no lifetime set create a new instance on every resolve.
 */
using System;
using System.Reactive.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.LaunchMonitor;
using MelraLin.Collect.Video;
using MelraLin.Collect.Lights;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interceptors;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.MotionCatalyst.Services.Files;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Video.Branding;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFMS2;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.Video.ML.PersonPose;
using MelraLin.Video.ML.Plate;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Hardware.Lights;
using MotionCatalyst.Settings.Video;
using SharpDX.Direct3D;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Analysis.Torbetro.KineticCore;
using TelnoRen.Model.Analytics.Telemetry;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Components;
using TelnoRen.Model.DataSharing.Jobs;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Torbetro;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.Model.State;
using TelnoRen.Model.Workflow;
using TelnoRen.Model.Hardware;
using EltaZa.LightingControl;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using TelnoRen.Model.Setup;
using TelnoRen.Utilities.Threads;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Model.Interfaces.Services;
using Autofac.Extras.Quartz;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Station;
using EffectSystem = MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace TelnoRen.Model;

/// <summary>
/// Declaratively sets up dependency injection for the given set of types.
/// </summary>
public static class SystemModelConfiguration
{
    #region Static internal Methods

    /// <summary>
    /// Registers one shared TelemetryHttpClient. ConfigureAsync calls this before anything else.
    /// </summary>
    internal static void RegisterTelemetryHttpClient(ContainerBuilder builder)
    {
        // UsingConstructor() with no types selects the parameterless constructor, so no
        // dependencies are injected even if other constructors exist.
        builder
            .RegisterType<TelemetryHttpClient>()
            .UsingConstructor()
            .AsSelf()
            .SingleInstance();
    }

    #endregion

    #region Static public Methods

    /// <summary>
    /// Runs synchronously and only adds registrations, so nothing is created until the container is
    /// built and a service is resolved. Of settingsModel, only General.UseDxEncoding is read, and
    /// it is read here at configuration time. applicationPaths is captured by the
    /// FileStorageService and ScDbContext lambdas. Other registrations resolve ISettingsModel and
    /// IApplicationPaths from the container, so those must be registered there as well.
    /// </summary>
    public static void ConfigureAsync(
        ContainerBuilder builder,
        ISettingsModel settingsModel,
        IApplicationPaths applicationPaths)
    {
        // The telemetry HTTP client is the first service registered in the DI container.
        RegisterTelemetryHttpClient(builder);

        // Register custom dispatcher for UI thread synchronization
        builder
            .RegisterType<WindowMessagePumpDispatcher>()
            .WithParameter( "name", "WindowMessagePumpDispatcher" )
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Register key-value store
        builder
            .RegisterType<KeyValueStore>()
            .As<IKeyValueStore>()
            .SingleInstance();

        // NOTE: Register the station device filter that wraps the devices to capture model.
        // Uses .Named() instead of .Keyed() because the wrapper resolves the inner via ResolveNamed
        builder
            .RegisterType<DevicesToCaptureModelFromSystem>()
            .Named<DevicesToCaptureModel>("inner");
        // The wrapper is the default DevicesToCaptureModel and receives the "inner" instance plus
        // IStationModel. Both are resolved once, when the singleton wrapper is first created. The
        // inner registration has no lifetime of its own, so its single instance is the one held by
        // this wrapper.
        builder
            .Register(c => new StationDeviceFilter(
                c.ResolveNamed<DevicesToCaptureModel>("inner"),
                c.Resolve<IStationModel>()))
            .As<DevicesToCaptureModel>()
            .SingleInstance();

        // Register system components manager
        builder
            .RegisterType<SystemComponentsManager>()
            .As<ISystemComponentsManager>();

        // Register MotionCatalyst.Installation.Windows types (auto-register by Model/Service/Factory suffix)
        builder
            .RegisterAssemblyTypes(typeof(UniqueMachineIDService).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Register Camera Manager and related services (auto-register by Model/Service/Manager/Factory suffix)
        builder
            .RegisterAssemblyTypes(typeof(VideoDeviceConnectivityModel).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Manager", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Resolve the sensor plate models as soon as the container is built
        builder.RegisterBuildCallback(c => c.Resolve<SensorPlateParticipationDefaultModel>());
        // Build callbacks run once the container is built. Both models, and everything they depend
        // on, are therefore created during the build rather than on first use, and an exception
        // from their construction surfaces at build time.
        builder.RegisterBuildCallback(c => c.Resolve<ISensorPlateConfigurationModel>());

        // Register all Models, Services, Factories (auto-register by suffix)
        // Explicitly exclude SubjectFocusModel
        builder
            .RegisterAssemblyTypes(typeof(SystemStateModel).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Manager", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal) ||
                        t.Name.EndsWith("BusinessLogic", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Helper", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Api", StringComparison.Ordinal) ||
                        t.Name.EndsWith("SystemComponent", StringComparison.Ordinal))
            .Except<SubjectFocusModel>()
            .Except<TorbetroKcsApi>()
            .Except<MotionCaptureSettingsModel>()
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .OnActivated(e =>
            {
                // The activation hook belongs only to registrations from this scan. Because these
                // are singletons, it runs once, right after the StationModel instance is
                // constructed and before it is handed to its first consumer.
                if (e.Instance is StationModel stationModel)
                {
                    // Runs on every type in the scan but acts only when the activated instance is
                    // a StationModel.
                    stationModel.InitializeWorkModelHookup();
                }
            })
            .SingleInstance();

        // Station ops UX projection
        builder.RegisterType<StationAssignmentStateProjector>()
            .AsSelf()
            .SingleInstance();
        // Registered after the earlier scans and without PreserveExistingDefaults, so this and the
        // following explicit registrations become the default for their services even if a scan
        // also picked up the type.
        builder.RegisterType<StationAssignmentReadinessModel>()
            .AsSelf()
            .As<IStationAssignmentReadinessModel>()
            .SingleInstance();
        // Exposed both as its concrete type and as IStationSelectors through one registration, so
        // both resolve to the same instance.
        builder.RegisterType<StationSelectors>()
            .AsSelf()
            .As<IStationSelectors>()
            .SingleInstance();
        // Only AsSelf: consumers must ask for the concrete CaptureRoutingPlanProjector.
        builder.RegisterType<CaptureRoutingPlanProjector>()
            .AsSelf()
            .SingleInstance();
        // AsImplementedInterfaces plus AsSelf on one singleton registration, so every interface it
        // implements maps to the same instance.
        builder.RegisterType<PlateDistributionCoordinator>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        // Station configuration mediator
        builder.RegisterType<CalibrationSnapshotStore>()
            .AsSelf()
            .As<ICalibrationSnapshotStore>()
            .SingleInstance();
        // Its snapshot store, registered just above, is a separate singleton, so every consumer of
        // ICalibrationSnapshotStore shares one store.
        builder.RegisterType<CalibrationEventMediator>()
            .AsSelf()
            .As<ICalibrationEventMediator>()
            .SingleInstance();
        // One registration exposes four services, so the mediator, the plate configuration port
        // and the topology port all resolve to the same singleton instance.
        builder.RegisterType<StationConfigurationMediator>()
            .AsSelf()
            .As<IStationConfigurationMediator>()
            .As<IPlateConfigurationSourcePort>()
            .As<IStationTopologyPort>()
            .SingleInstance();

        // Register all Models, Services, Factories of this assembly (auto-register by suffix)
        builder
            .RegisterAssemblyTypes(typeof(SystemModelConfiguration).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Manager", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal) ||
                        t.Name.EndsWith("BusinessLogic", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Helper", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Api", StringComparison.Ordinal) ||
                        t.Name.EndsWith("SystemComponent", StringComparison.Ordinal))
            .Except<TorbetroKcsApi>()
            .Except<MotionCaptureSettingsModel>()
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();

        // TorbetroKcsApi is a singleton with a private constructor: the scans leave it out and its
        // shared instance is registered.
        builder.Register(_ => TorbetroKcsApi.Instance)
            .As<ITorbetroKcsApi>();

        // MotionCaptureSettingsModel takes the streams of the state models, not the models: the
        // scans leave it out and it is handed them here.
        builder.Register(c => new MotionCaptureSettingsModel(
                c.Resolve<ISystemStateModel>().SystemStateObservable,
                c.Resolve<IPlaybackModel>().ActivePlaybackTakeA,
                c.Resolve<IPlaybackModel>().ActivePlaybackTakeB,
                c.Resolve<IInstantReplayStateModel>().IsActive.Select(isActive => new InstantReplayState(isActive)),
                c.Resolve<MotionCaptureSettings>(),
                c.Resolve<IAnalysisLiveModel>()))
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Register memory pressure provider
        builder.RegisterType<MemoryPressureProvider>()
            .As<IMemoryPressureProvider>()
            .SingleInstance();

        // This scan has no PreserveExistingDefaults, so any interface it registers replaces an
        // earlier default for that interface. Types ending in Manager are not included here.
        builder
            .RegisterAssemblyTypes(typeof(LaunchMonitorDevice).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Helper", StringComparison.Ordinal))
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Register all factories (auto-register by suffix)
        builder
            .RegisterAssemblyTypes(typeof(VideoFramesEncoderFactory).Assembly)
            .Where(t => t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // PreserveExistingDefaults keeps earlier registrations as defaults; scanned types only
        // fill services that nothing registered before.
        builder
            .RegisterAssemblyTypes(typeof(LessonAnimationFactory).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .AsSelf()
            .PreserveExistingDefaults()
            .AsImplementedInterfaces()
            .SingleInstance();

        // No lifetime is set, so every resolve calls ShaderCompiler.Get again with the container's
        // TempDir. The singleton VideoFilterChainFactory resolves it only once for itself.
        // Resolution throws if no IApplicationPaths is registered in the container, because the
        // method's applicationPaths parameter is not used here.
        builder
            .Register(ctx => EffectSystem.ShaderCompiler.Get(ctx.Resolve<IApplicationPaths>().TempDir))
            .AsSelf()
            .AsImplementedInterfaces();

        // Without PreserveExistingDefaults, factories from this assembly become the default for
        // their interfaces, overriding earlier registrations of the same services.
        builder
            .RegisterAssemblyTypes(typeof(VideoFilterChainFactory).Assembly)
            .Where(t => t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .Except<VideoFilterChainFactory>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // The assembly scan above leaves this factory out (two constructors of equal length), so
        // this explicit registration, which picks one, is its only one. The hardware
        // implementation is fixed from settings at configuration time:
        // UseDxEncoding true selects Windows, false selects Wine. Changing that setting later has
        // no effect until the container is rebuilt.
        builder
            .RegisterType<VideoFilterChainFactory>()
            .UsingConstructor(typeof(IShaderCompiler),
                typeof(VideoFilterChainFactory.HardwareImplementation),
                typeof(DriverType),
                typeof(bool),
                typeof(bool))
            .WithParameter(
                new TypedParameter(typeof(VideoFilterChainFactory.HardwareImplementation),
                    settingsModel.General.UseDxEncoding
                        ? VideoFilterChainFactory.HardwareImplementation.Windows
                        : VideoFilterChainFactory.HardwareImplementation.Wine))
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        // Like the launch monitor scan, this one does not preserve existing defaults, so its
        // registrations win for any service already registered above.
        builder
            .RegisterAssemblyTypes(typeof(WindowsDeviceModel).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Helper", StringComparison.Ordinal))
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // The scan leaves out the encoding model and the person-pose detector: their owners and
        // factories make them with new, over services that only the factories can build (model
        // definitions, batch size).
        builder
            .RegisterAssemblyTypes(typeof(PlateBoundingBoxDetectorService).Assembly)
            .Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Service", StringComparison.Ordinal) ||
                        t.Name.EndsWith("Factory", StringComparison.Ordinal))
            .Except<MotionCaptureEncodingModel>()
            .Except<PersonPoseDetectorService>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Register lighting control factory-based instance based on settings device type.
        builder.Register(ctx => LightingControlFactory.Create(
                ctx.Resolve<ISettingsModel>().Hardware.LightingControl.DeviceType))
            .As<ILightingControl>()
            .SingleInstance();

        // Capture eligibility, status aggregation and sensor plate detection chain
        builder.RegisterType<CaptureEligibilityPolicy>()
            .As<ICaptureEligibilityPolicy>()
            .SingleInstance();
        // Exposed only as IStatusAggregator; resolving the concrete type through this registration
        // is not possible.
        builder.RegisterType<StatusAggregator>()
            .As<IStatusAggregator>()
            .SingleInstance();
        // Only AsSelf, so the filter chain is reached by its concrete type.
        builder.RegisterType<SensorPlateDetectionFilterChain>()
            .AsSelf()
            .SingleInstance();

        // Registered after the scans, so as a default it overrides any scanned registration of the
        // same services.
        builder
            .RegisterType<CaptureSources>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // No AsSelf: through this registration DeviceSetups is reachable only via its interfaces.
        builder
            .RegisterType<DeviceSetups>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // An explicit singleton placed after the factory scans, so it is the default for its
        // interfaces even if a scan also registered it.
        builder
            .RegisterType<VideoMediaEntryFactory>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Same ordering rule as the entry factory: this later registration becomes the default.
        builder
            .RegisterType<VideoPlayerFFMS2Factory>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        // Catalog services
        builder
            .RegisterType<ActivityCatalogLoaderService>()
            .As<IActivityCatalogLoaderService>()
            .SingleInstance();

        // Each loader is exposed only through its interface, one shared instance each.
        builder
            .RegisterType<BookmarkCatalogLoaderService>()
            .As<IBookmarkCatalogLoaderService>()
            .SingleInstance();

        // Consumers of IFileDeleteHelper share one instance.
        builder
            .RegisterType<FileDeleteHelper>()
            .As<IFileDeleteHelper>()
            .SingleInstance();

        // One shared instance behind ITakeDataFilesService.
        builder
            .RegisterType<TakeDataFilesService>()
            .As<ITakeDataFilesService>()
            .SingleInstance();

        // No lifetime is set, so every resolve constructs a new FileStorageService. Each one uses
        // the applicationPaths object passed to ConfigureAsync, not one resolved from the
        // container.
        builder
            .Register(_ => new FileStorageService(applicationPaths))
            .As<IFileStorageService>();

        // Supplies the connection string read when the ScDbContext options are first built.
        builder
            .RegisterType<SqliteConnectionStringProvider>()
            .As<IConnectionStringProvider>()
            .SingleInstance();

        // A singleton exposed only as IDatabaseSeeder.
        builder
            .RegisterType<DatabaseSeeder>()
            .As<IDatabaseSeeder>()
            .SingleInstance();

        // Only AsSelf, so DatabaseManager is resolved by its concrete type.
        builder
            .RegisterType<DatabaseManager>()
            .AsSelf()
            .SingleInstance();

        // One shared initializer behind IDatabaseInitializer.
        builder
            .RegisterType<DatabaseInitializer>()
            .As<IDatabaseInitializer>()
            .SingleInstance();

        // Provide IServiceProvider backed by the root Autofac scope
        builder.Register<IServiceProvider>(ctx => new AutofacServiceProvider(ctx.Resolve<ILifetimeScope>()))
            .SingleInstance();

        // A singleton, so the same file interceptor instance is attached to every ScDbContext
        // through the shared options.
        builder
            .RegisterType<ScDbContextFileInterceptor>()
            .AsSelf()
            .SingleInstance();

        // A singleton shared by the options built below and by the unit of work, which both
        // receive this one instance.
        builder
            .RegisterType<ScDbContextEventInterceptor>()
            .AsSelf()
            .SingleInstance();

        // The options are a singleton, so the connection string and interceptors are fixed when
        // the options are first resolved. A later change in what the provider returns is not
        // picked up until the container is rebuilt.
        builder
            .Register(ctx =>
            {
                var connectionProvider = ctx.Resolve<IConnectionStringProvider>();
                var optionsBuilder = new DbContextOptionsBuilder<ScDbContext>();
                // GetConnectionString is called only here, once, because the enclosing
                // registration is a singleton.
                optionsBuilder.UseSqlite(connectionProvider.GetConnectionString());
                var fileInterceptor = ctx.Resolve<ScDbContextFileInterceptor>();
                var eventInterceptor = ctx.Resolve<ScDbContextEventInterceptor>();
                // Both interceptors are added in this order to the one options object that every
                // context receives.
                optionsBuilder.AddInterceptors(fileInterceptor, eventInterceptor);
                return optionsBuilder.Options;
            })
            .AsSelf()
            .SingleInstance();

        // One database context per lifetime scope.
        builder.Register(ctx =>
            {
                // Each new context reuses the singleton options, so all contexts share the same
                // connection string and interceptor instances.
                var store = ctx.Resolve<DbContextOptions<ScDbContext>>();
                // InstancePerLifetimeScope means resolves within one scope share this context, and
                // each new scope gets its own. Resolving from the root yields one root-wide
                // context.
                return new ScDbContext(store, applicationPaths.DatabaseDir);
            })
            .AsSelf()
            .As<IScDbContext>()
            .InstancePerLifetimeScope();

        builder.Register(ctx =>
        {
            // Resolved while activating a singleton, which Autofac does in the root scope, so the
            // unit of work receives the root ILifetimeScope.
            ILifetimeScope scope = ctx.Resolve<ILifetimeScope>();
            ISettingsModel settings = ctx.Resolve<ISettingsModel>();
            // Read once when the singleton is created; changing the setting afterwards does not
            // affect this unit of work.
            int lockWaitBudgetSeconds = settings.General.DatabaseLockWaitBudgetSeconds;
            // A positive value becomes a wait budget and anything else becomes null, e.g. 30 gives
            // 30 seconds, while 0 or -5 gives null.
            TimeSpan? lockWaitBudget = lockWaitBudgetSeconds > 0
                ? TimeSpan.FromSeconds(lockWaitBudgetSeconds)
                : null;
            var unitOfWork = new EfUnitOfWork(scope, lockWaitBudget: lockWaitBudget);

            // --- Hook the interceptor to the UnitOfWork ---
            var eventInterceptor = ctx.Resolve<ScDbContextEventInterceptor>();
            // This is the same singleton event interceptor that the options attach to every
            // ScDbContext, so the unit of work is wired to the interceptor shared by all contexts.
            unitOfWork.ConnectToInterceptor(eventInterceptor);

            return unitOfWork;
        }).As<IUnitOfWork>().SingleInstance();

        // VideoProbeService and ThumbnailService (explicit registrations)
        builder
            .RegisterType<WindowsVideoProbeService>()
            .As<IVideoProbeService>()
            .SingleInstance();
        // Explicit singletons, placed after the scans, so these become the default
        // IVideoProbeService and IThumbnailService.
        builder
            .RegisterType<WindowsThumbnailService>()
            .As<IThumbnailService>()
            .SingleInstance();

        // Register persistence model
        builder.RegisterType<PersistenceModel>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // No lifetime is set, so each resolve creates a new exporter, available both as itself and
        // through its interfaces.
        builder
            .RegisterType<TsvDataExporter>()
            .AsSelf()
            .AsImplementedInterfaces();

        // The lambda returns the static Messenger.Default on every resolve; no lifetime is set,
        // but all consumers get that same static object.
        builder
            .Register(_ => Messenger.Default)
            .As<IMessenger>();

        // One shared analysis factory behind IAnalysisFactory.
        builder.RegisterType<AnalysisFactory>()
            .As<IAnalysisFactory>()
            .SingleInstance();

        // One shared factory behind ISingleThreadSchedulerFactory.
        builder.RegisterType<SingleThreadSchedulerFactory>()
            .As<ISingleThreadSchedulerFactory>()
            .SingleInstance();

        // Office365TokenService is reachable only as ITokenRefreshService through this
        // registration.
        builder.RegisterType<Office365TokenService>()
            .As<ITokenRefreshService>()
            .SingleInstance();

        // One shared authentication service for Microsoft 365.
        builder.RegisterType<Microsoft365AuthenticationService>()
            .As<IMicrosoft365AuthenticationService>()
            .SingleInstance();

        // Workflow rules and their container (scanned in the container's assembly)
        builder
            .RegisterAssemblyTypes(typeof(WorkflowContainer).Assembly)
            .Where(t => t.IsAssignableTo<IWorkflowRule>())
            .AsImplementedInterfaces();
        // No lifetime is set here or on the scanned rules, so each resolve builds a new
        // WorkflowContainer, and any IWorkflowRule it depends on is created anew with it.
        builder
            .RegisterType<WorkflowContainer>()
            .AsSelf()
            .AsImplementedInterfaces();

        // ========================================
        // Job Scheduling Infrastructure
        // ========================================

        ConfigureJobScheduling(builder);
    }

    #endregion

    #region Job Scheduling Configuration

    /// <summary>
    /// Configures Quartz.NET job scheduling with Autofac integration.
    /// </summary>
    /// <remarks>
    /// Registers the Quartz scheduler, Autofac job factory, and the jobs found
    /// in the assembly of TakeExtractionJob for dependency injection.
    /// </remarks>
    /// <param name="builder">The Autofac container builder.</param>
    public static void ConfigureJobScheduling(ContainerBuilder builder)
    {
        // Configure Quartz scheduler properties
        System.Collections.Specialized.NameValueCollection schedulerConfiguration = new()
        {
            // Critical shutdown configuration - ensures jobs terminate before DI container disposal
            { "quartz.scheduler.interruptJobsOnShutdown", "true" },
            { "quartz.scheduler.interruptJobsOnShutdownWithWait", "true" }
        };

        // The provider lambda ignores its argument and returns the collection built above, so the
        // scheduler gets both interrupt-on-shutdown properties. The jobs module registers jobs
        // found in the assembly of TakeExtractionJob so their dependencies can be injected.
        builder
            .RegisterModule(new QuartzAutofacFactoryModule
            {
                ConfigurationProvider = _ => schedulerConfiguration,
            })
            .RegisterModule(new QuartzAutofacJobsModule(typeof(TakeExtractionJob).Assembly));
    }

    #endregion

    #region Static public Methods (Sub Settings Bindings)

    /// <summary>
    /// Registers subsettings models for dependency injection.
    /// </summary>
    /// <remarks>
    /// This method registers each of the subsetting classes with the container,
    /// resolved from the settings model.
    /// </remarks>
    /// <param name="builder">The Autofac container builder.</param>
    public static void RegisterSubSettingsModels(ContainerBuilder builder)
    {
        // Capture Settings: Expose CaptureSettings (global) as itself and its implemented interfaces.
        builder.Register(c => c.Resolve<ISettingsModel>().Capture)
            .As<CaptureSettings>()
            .AsImplementedInterfaces()
            .AsSelf();

        // None of these registrations set a lifetime, so each resolve reads the property from
        // ISettingsModel at that moment. If the settings model replaces a section object, later
        // resolves see the new object while earlier consumers keep the old one.
        builder.Register(c => c.Resolve<ISettingsModel>().Debug)
            .As<DebugSettings>();

        // Program Settings
        builder.Register(c => c.Resolve<ISettingsModel>().General)
            .As<GeneralSettings>();

        // Exposed only as GuiSettings, not as its interfaces, unlike CaptureSettings above.
        builder.Register(c => c.Resolve<ISettingsModel>().Gui)
            .As<GuiSettings>();

        // Hardware Settings
        builder.Register(c => c.Resolve<ISettingsModel>().Hardware)
            .As<HardwareSettings>();

        // This and the following hardware entries reach through Hardware on every resolve, so they
        // follow whatever Hardware currently holds.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.LaunchMonitor)
            .As<LaunchMonitorSettings>();

        // Reads Hardware.SensorPlate anew on each resolve.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.SensorPlate)
            .As<SensorPlateSettings>();

        // The ILightingControl registration in ConfigureAsync reads DeviceType straight from
        // ISettingsModel and does not go through this registration.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.LightingControl)
            .As<LightingControlSettings>();

        // Reads Hardware.AudioScreenCaptureDevice anew on each resolve.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.AudioScreenCaptureDevice)
            .As<AudioScreenCaptureDeviceSettings>();

        // Reads Hardware.AudioTriggerDevice anew on each resolve.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.AudioTriggerDevice)
            .As<AudioTriggerDeviceSettings>();

        // Reads Hardware.QualisysTrackManager anew on each resolve.
        builder.Register(ctx => ctx.Resolve<ISettingsModel>().Hardware.QualisysTrackManager)
            .As<QualisysTrackManagerSettings>();

        // Exposed only as LessonSettings.
        builder.Register(c => c.Resolve<ISettingsModel>().Lesson)
            .As<LessonSettings>();

        // Exposed only as MailSettings.
        builder.Register(c => c.Resolve<ISettingsModel>().Mail)
            .As<MailSettings>();

        // Exposed only as NotificationSettings.
        builder.Register(c => c.Resolve<ISettingsModel>().Notifications)
            .As<NotificationSettings>();

        // Video Settings
        builder.Register(c => c.Resolve<ISettingsModel>().Video)
            .As<VideoCaptureSettings>();

        // UiLayout Settings
        builder.Register(c => c.Resolve<ISettingsModel>().Windows)
            .As<WindowSettings>();

        // Exposed only as DeviceLayoutSettings.
        builder.Register(c => c.Resolve<ISettingsModel>().DeviceLayout)
            .As<DeviceLayoutSettings>();

        // MotionCaptureSettingsModel, registered in ConfigureAsync, resolves
        // MotionCaptureSettings. Building it therefore fails unless this method, or another
        // registration of that type, is added to the same builder.
        builder.Register(c => c.Resolve<ISettingsModel>().MotionCaptureSettings)
            .As<MotionCaptureSettings>();

        // Station Settings
        builder.Register(c => c.Resolve<ISettingsModel>().Station)
            .As<StationSettings>();

        // Station Calibration Settings
        builder.Register(c => c.Resolve<ISettingsModel>().StationCalibration)
            .As<StationCalibrationSettings>();
    }

    #endregion
}
