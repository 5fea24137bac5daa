/*
 * Builds the application's Autofac container by registering model, service, persistence, video,
 * hardware, scheduling and settings types on the given builder. Most types are found by scanning
 * assemblies for class names ending in fixed suffixes and are registered as singletons under both
 * their own type and their interfaces. Explicit registrations placed before a scan that uses
 * PreserveExistingDefaults stay the default for their services. Some values are read from
 * settings: the encoding choice once at registration, the lighting device type when it is first
 * resolved. RegisterSubSettingsModels and the Quartz job wiring expose settings sections and
 * scheduled jobs through the same builder.
 */
using System;
using Autofac;
using Autofac.Extras.Quartz;
using EltaZa.LightingControl;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.LaunchMonitor;
using MelraLin.Collect.Lights;
using MelraLin.Collect.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.Utils.Time;
using MelraLin.Video.Branding;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.FFMS2;
using MelraLin.Video.ML.Plate;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Win32.SystemEnvironment;
using MelraLin.Win32.Time;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Hardware.Lights;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using SharpDX.Direct3D;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Components;
using TelnoRen.Model.DataSharing.Jobs;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Services.Email.Providers.Microsoft365;
using TelnoRen.Model.Setup;
using TelnoRen.Model.Workflow;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model;

#pragma warning disable SA1515
#pragma warning disable VSTHRD002, VSTHRD103

/// <summary>
/// Static holder of registration code; it keeps no state, so its methods only add registrations to
/// the builder they are given.
/// </summary>
public static class SystemModelConfiguration
{
    /// <summary>
    /// Runs synchronously despite its name; registrations are added in order, and that order
    /// matters wherever a scan and an explicit registration cover the same type.
    /// </summary>
    public static void ConfigureAsync(
        ContainerBuilder builder,
        ISettingsModel settingsModel,
        IApplicationPaths applicationPaths)
	{
		// One shared dispatcher, resolvable by its concrete type and by every interface it
		// implements, built with the fixed constructor argument "name".
		builder.RegisterType<WindowMessagePumpDispatcher>()
            .WithParameter("name", "WindowMessagePumpDispatcher")
            .AsSelf()
			.AsImplementedInterfaces()
            .SingleInstance();

		builder.RegisterType<BlobPersistenceLocalMachine>()
			.As<IBlobPersistence>()
			.SingleInstance();

		builder.RegisterType<PrecisionClockMultiMediaFactory>().As<IPrecisionClockFactory>().SingleInstance();
		builder.RegisterType<PrecisionTimerMultimediaFactory>().As<IPrecisionTimerFactory>().SingleInstance();
		// Not a singleton, so each resolve of DevicesToCaptureModel builds a new instance.
		builder.RegisterType<DevicesToCaptureModelFromSystem>().As<DevicesToCaptureModel>();

		// Registered before the scans, so scans using PreserveExistingDefaults cannot replace this
		// per-dependency registration as the default ISystemComponentsManager.
		builder.RegisterType<SystemComponentsManager>().As<ISystemComponentsManager>();

		// Suffix checks are ordinal and case-sensitive: "CaptureModel" matches, while "Modeling"
		// or "Capturemodel" do not.
		builder.RegisterAssemblyTypes(typeof(UniqueMachineIDService).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.PreserveExistingDefaults()
			.SingleInstance();

		builder.RegisterAssemblyTypes(typeof(VideoDeviceConnectivityModel).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Manager", StringComparison.Ordinal) ||
						t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.PreserveExistingDefaults()
			.SingleInstance();

		builder.RegisterAssemblyTypes(typeof(SystemModelConfiguration).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Manager", StringComparison.Ordinal) ||
						t.Name.EndsWith("Factory", StringComparison.Ordinal) ||
						t.Name.EndsWith("BusinessLogic", StringComparison.Ordinal) ||
						t.Name.EndsWith("Helper", StringComparison.Ordinal) ||
						t.Name.EndsWith("Api", StringComparison.Ordinal) ||
						t.Name.EndsWith("SystemComponent", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.PreserveExistingDefaults()
			.SingleInstance();

		// Without PreserveExistingDefaults, matches here become the default for any interface
		// registered earlier, because Autofac's last registration wins.
		builder.RegisterAssemblyTypes(typeof(LaunchMonitorDevice).Assembly)
			.Where(t => t.Name.EndsWith("Model",   StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Factory", StringComparison.Ordinal) ||
						t.Name.EndsWith("Helper",  StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterAssemblyTypes(typeof(VideoFramesEncoderFactory).Assembly)
			.Where(t => t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();
		builder.RegisterAssemblyTypes(typeof(LessonAnimationFactory).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.PreserveExistingDefaults()
			.SingleInstance();

		// Resolves IApplicationPaths from the container rather than using the method parameter,
		// and it is not a singleton, so ShaderCompiler.Get runs on every resolve.
		builder.Register<IShaderCompiler>((ctx => ShaderCompiler.Get(ctx.Resolve<IApplicationPaths>().TempDir)))
			.AsSelf()
			.AsImplementedInterfaces();

		// The scan also picks up VideoFilterChainFactory; the explicit registration that follows
		// comes later, so it becomes the default.
		builder.RegisterAssemblyTypes(typeof(VideoFilterChainFactory).Assembly)
			.Where(t => t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// The hardware implementation is fixed here from UseDxEncoding when the container is
		// built, so changing that setting later has no effect until the container is rebuilt. For
		// example, true selects DxEncoding and false selects VpEncoding.
		builder.RegisterType<VideoFilterChainFactory>()
			.UsingConstructor(typeof(IShaderCompiler), typeof(VideoFilterChainFactory.HardwareImplementation), typeof(DriverType), typeof(bool))
			.WithParameter(new TypedParameter(typeof(VideoFilterChainFactory.HardwareImplementation), settingsModel.General.UseDxEncoding ? VideoFilterChainFactory.HardwareImplementation.DxEncoding : VideoFilterChainFactory.HardwareImplementation.VpEncoding))
			.AsImplementedInterfaces()
			.AsSelf()
			.SingleInstance();

		builder.RegisterAssemblyTypes(typeof(WindowsDeviceModel).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
						t.Name.EndsWith("Service", StringComparison.Ordinal) ||
						t.Name.EndsWith("Helper", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterAssemblyTypes(typeof(PlateBoundingBoxDetectorService).Assembly)
			.Where(t => t.Name.EndsWith("Model", StringComparison.Ordinal) ||
				t.Name.EndsWith("Service", StringComparison.Ordinal) ||
				t.Name.EndsWith("Factory", StringComparison.Ordinal))
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// Exposes the database owned by the PersistenceModel singleton, so every consumer shares
		// that object instead of getting a new one.
		builder.Register(ctx => ctx.Resolve<PersistenceModel>().Database)
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// The device type is read on first resolve; as a singleton, the lighting control is not
		// recreated if the setting changes afterwards.
		builder.Register(ctx => LightingControlFactory.Create(ctx.Resolve<ISettingsModel>().Hardware.LightingControl.DeviceType))
			.As<ILightingControl>()
			.SingleInstance();

		builder.RegisterType<CaptureSources>()
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// Registered only under its interfaces, so resolving DeviceSetups by its concrete type
		// fails.
		builder.RegisterType<DeviceSetups>()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterType<VideoMediaEntryFactory>()
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		builder.RegisterType<VideoPlayerFFMS2Factory>()
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// Same pattern as the database registration: the repository is taken from the shared
		// persistence database.
		builder.Register(ctx => ctx.Resolve<PersistenceModel>().Database.Repository)
			.AsSelf()
			.AsImplementedInterfaces()
			.SingleInstance();

		// No lifetime is given, so each resolve creates a new exporter.
		builder.RegisterType<TsvDataExporter>()
			.AsSelf()
			.AsImplementedInterfaces();

		// No singleton scope is needed, because the delegate always returns the same static
		// Messenger.Default.
		builder.Register((_ => Messenger.Default)).As<IMessenger>();

		builder.RegisterType<AnalysisFactory>()
			.As<IAnalysisFactory>()
			.SingleInstance();

		builder.RegisterType<SingleThreadSchedulerFactory>()
			.As<ISingleThreadSchedulerFactory>()
			.SingleInstance();

		builder.RegisterType<Office365TokenService>()
			.As<ITokenRefreshService>()
			.SingleInstance();

		builder.RegisterType<Microsoft365AuthenticationService>()
			.As<IMicrosoft365AuthenticationService>()
			.SingleInstance();

		// Register workflow rules
		builder.RegisterAssemblyTypes(typeof(TelnoRen.Model.Workflow.RuleRestoreWorkspace).Assembly)
			.Where(t => t.IsAssignableTo<IWorkflowRule>())
			.AsImplementedInterfaces();

		// Register workflow container
		builder.RegisterType<WorkflowContainer>()
			.AsSelf()
			.AsImplementedInterfaces();

		ConfigureJobScheduling(builder);
	}

	/// <summary>
	/// The factory module connects Quartz scheduling to the container, and the jobs module
	/// registers the job types found in TakeExtractionJob's assembly so the container can build
	/// them.
	/// </summary>
	private static void ConfigureJobScheduling(ContainerBuilder builder)
	{
		// Scan assemblies for jobs (can accept multiple assemblies)
		builder.RegisterModule(new QuartzAutofacFactoryModule())
			.RegisterModule(new QuartzAutofacJobsModule(
				typeof(TakeExtractionJob).Assembly));
	}

	/// <summary>
	/// Needs ISettingsModel to be resolvable, and it must be called on the builder separately. Each
	/// section is resolved through its property on every request, because none of these
	/// registrations is a singleton.
	/// </summary>
	public static void RegisterSubSettingsModels(ContainerBuilder builder)
    {
		// The only section also registered under its interfaces, so consumers can ask for
		// CaptureSettings through an interface it implements.
		builder.Register<CaptureSettings>(static c => c.Resolve<ISettingsModel>().Capture).AsSelf().AsImplementedInterfaces();
		builder.Register<DebugSettings>(static c => c.Resolve<ISettingsModel>().Debug);
		builder.Register<GeneralSettings>(static c => c.Resolve<ISettingsModel>().General);
		builder.Register<GuiSettings>(static c => c.Resolve<ISettingsModel>().Gui);
		builder.Register<HardwareSettings>(static c => c.Resolve<ISettingsModel>().Hardware);
        // These hardware sub-sections are registered under the static type of each property, which
        // the compiler infers from the lambda.
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.LaunchMonitor);
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.SensorPlate);
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.LightingControl);
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.AudioScreenCaptureDevice);
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.AudioTriggerDevice);
        builder.Register(static ctx => ctx.Resolve<ISettingsModel>().Hardware.QualisysTrackManager);

        builder.Register<LessonSettings>(static c => c.Resolve<ISettingsModel>().Lesson);
        builder.Register<MailSettings>(static c => c.Resolve<ISettingsModel>().Mail);
        builder.Register<NotificationSettings>(static c => c.Resolve<ISettingsModel>().Notifications);
        builder.Register<VideoCaptureSettings>(static c => c.Resolve<ISettingsModel>().Video);
        builder.Register<WindowSettings>(static c => c.Resolve<ISettingsModel>().Windows);
        builder.Register<DeviceLayoutSettings>(static c => c.Resolve<ISettingsModel>().DeviceLayout);
        builder.Register<MotionCaptureSettings>(static c => c.Resolve<ISettingsModel>().MotionCaptureSettings);
    }
}
#pragma warning restore VSTHRD002, VSTHRD103
#pragma warning restore SA1515
