/*
 * Registers hardware systems with an Autofac container builder, each added only when its flag on
 * the settings model is set at the moment registration runs. These include force and pressure
 * plates, cameras, launch monitors, audio, and simulated or file-driven sources.
 * RegisterHardwareSystems is the entry point: besides its own flag-gated systems, it always
 * registers the take-driven and simulated systems, then calls RegisterOptionalVideoSystems and
 * RegisterLaunchMonitorSystems. Camera and launch monitor systems are built inside a loader's
 * TryCreate and exposed through a shared interface plus ISystemComponent, so several can be
 * registered side by side. Apart from the DLL loader registrations, every registration is
 * SingleInstance.
 */
using System.Linq;
using Autofac;
using MelraLin.Collect.AxioForce;
using MelraLin.Collect.Torbetro;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.T7;
using MelraLin.Collect.Video.VideoFileCam;
using MelraLin.Collect.Zebris;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Utils.Rx;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.Halcon;
using MelraLin.Video.IDS;
using MelraLin.Video.MobileCamera;
using MelraLin.Video.PointGrey;
using MelraLin.Video.PvApi;
using MelraLin.Video.Spinnaker;
using MelraLin.Win32;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;
using ISystemComponent = MelraLin.MotionCatalyst.DomainModel.ISystemComponent;

namespace MelraLin.App;

/// <summary>
/// Holds only static registration methods; it keeps no state of its own between calls.
/// </summary>
public static class HardwareSystemsConfiguration
{
    /// <summary>
    /// The flags on settingsModel.General are tested once, here, so the set of registered systems
    /// is fixed for the container built from this builder. The applicationPaths argument is used at
    /// registration time and captured by some factory lambdas. Other registrations resolve
    /// IApplicationPaths from the container instead.
    /// </summary>
    public static void RegisterHardwareSystems(ContainerBuilder builder, global::MotionCatalyst.Settings.ISettingsModel settingsModel, IApplicationPaths applicationPaths)
    {
        // The factory reads the static Instance property on every resolve rather than creating an
        // object, so the lack of SingleInstance does not cause new loaders to be constructed here.
        builder.Register(_ => ManagedLibLoader.Instance);

        if (settingsModel.General.UseTorbetroSDK)
        {
            // The Torbetro DLL loader is registered only together with the Torbetro system that
            // depends on it.
            builder.Register(_ => TorbetroDllLoader.Instance);
            // HardwareSystemTorbetro is registered under its own type and under every interface it
            // implements. All of these resolve to one shared object.
            builder.RegisterType<HardwareSystemTorbetro>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        if (settingsModel.General.UseAxioForce)
        {
            builder.Register(_ => AxioForceDllLoader.Instance);

            // The SDK storage folder is the AxioForce subfolder of the data directory, for example
            // DataDir/AxioForce. The path is computed once at registration.
            string axioForceSdkStoragePath = System.IO.Path.Combine(applicationPaths.DataDir.FullName, "AxioForce");
            // The settings object is captured now and handed to the constructor later. Whether
            // later edits are seen depends on that object, not on this registration.
            var axioForceSettings = settingsModel.Hardware.SensorPlate.AxioForce;
            // Casting between two enum types converts by underlying numeric value. The settings
            // enum and the AxioForce enum must therefore keep matching numbers for matching
            // members.
            var precisionClockType = (MelraLin.Collect.AxioForce.PrecisionClockType)settingsModel.General.PrecisionClockType;
            // All dependencies except the captured values are resolved from the container on first
            // resolve. The extra As<IAxioForceDiagnostics> makes the same single instance
            // available under that interface. Because of SingleInstance, the inline
            // SetupApiDeviceDriverInspector is created only once.
            builder.Register<HardwareSystemAxioForce>(ctx => new HardwareSystemAxioForce(ctx.Resolve<MelraLin.Collect.AxioForce.AxioForceDllLoader>(), ctx.Resolve<IPrecisionClockFactory>(), ctx.Resolve<ISchedulers>(), axioForceSettings, ctx.Resolve<IWindowsDeviceModel>(), precisionClockType, axioForceSdkStoragePath, new SetupApiDeviceDriverInspector()))
                .AsSelf().AsImplementedInterfaces().As<IAxioForceDiagnostics>()
                .SingleInstance();
        }

        if (settingsModel.General.UseBodiTrak)
        {
            builder.RegisterType<HardwareSystemBodiTrak>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        if (settingsModel.General.UseBrisaVo)
        {
            // The plate pairs are read from the hardware calibration directory, and one shared
            // instance is used by HardwareSystemBrisaVo.
            builder.Register(_ => new MelraLin.Collect.BrisaVo.BrisaVoCalibrationPlatePairs(applicationPaths.HardwareCalibrationDir))
                .As<MelraLin.Collect.BrisaVo.IBrisaVoPlatePairs>().SingleInstance();
            // This resolves IBrisaVoPlatePairs from the single registration above, so the system
            // and any other consumer share one plate-pair object.
            builder.RegisterType<MelraLin.Collect.BrisaVo.HardwareSystemBrisaVo>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        if (settingsModel.General.UseZebris)
        {
            builder.RegisterType<HardwareSystemZebris>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        // Registered unconditionally; every dependency is resolved inside the lambda, so nothing
        // is built until the first resolve.
        builder.Register<HardwareSystemTakes>(ctx =>
        {
            // Hardware and debug settings come from the container rather than from the
            // settingsModel parameter. The container must therefore have them registered.
            var settings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.HardwareSettings>();
            var debugSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.DebugSettings>();
            var fileDeleteHelper = ctx.Resolve<IFileDeleteHelper>();
            var precisionClockFactory = ctx.Resolve<IPrecisionClockFactory>();
            var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
            var fileStorageService = ctx.Resolve<IFileStorageService>();
            var takeDataFilesService = ctx.Resolve<ITakeDataFilesService>();
            var schedulers = ctx.Resolve<ISchedulers>();
            var applicationPaths = ctx.Resolve<IApplicationPaths>();
            var deviceLayoutSettings = ctx.Resolve<global::MotionCatalyst.Settings.Program.DeviceLayoutSettings>();
            // The take-driven file path is optional; when no named string is registered, the
            // constructor receives null.
            string takeDrivenFilePath = null;
            // The registration check comes first because ResolveNamed throws when the named
            // service is absent.
            if (ctx.IsRegisteredWithName<string>("TakeDrivenFilePath"))
            {
                takeDrivenFilePath = ctx.ResolveNamed<string>("TakeDrivenFilePath");
            }
            return new HardwareSystemTakes(settings, debugSettings, deviceLayoutSettings, fileDeleteHelper, precisionClockFactory, timerFactory, fileStorageService, takeDataFilesService, schedulers, applicationPaths, takeDrivenFilePath);
        }).AsSelf().AsImplementedInterfaces().SingleInstance();

        // The second constructor argument is passed as null. The inventory is exposed only as
        // ISimDeviceInventory, not under its own type.
        builder.Register<SimDeviceInventory>(ctx => new SimDeviceInventory(ctx.Resolve<IApplicationPaths>(), null))
            .As<ISimDeviceInventory>().SingleInstance();

        // The simulated system is always present, whatever the flags say.
        builder.RegisterType<HardwareSystemSimulated>().AsSelf().AsImplementedInterfaces().SingleInstance();

        // Registration order matters in Autofac. An IEnumerable of a shared interface lists
        // implementations in this order, and resolving a single instance returns the last one
        // registered. Moving these calls changes both.
        RegisterOptionalVideoSystems(builder, settingsModel);

        if (settingsModel.General.UseMobileCameras)
        {
            // The mobile camera system takes the applicationPaths and settingsModel parameters
            // directly from this method's closure. Only the clock, timer and schedulers come from
            // the container.
            builder.Register(ctx =>
            {
                var precisionClockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return new MelraLin.Video.MobileCamera.HwSystem(precisionClockFactory, timerFactory, schedulers, applicationPaths, settingsModel);
            }).AsSelf().AsImplementedInterfaces().SingleInstance();

            // The audio system is built from the mobile video system's Service and Connectivity.
            // Resolving it first creates the video singleton, and both then share those objects.
            // It is registered only under its interfaces.
            builder.Register(ctx =>
            {
                var mobileVideo = ctx.Resolve<MelraLin.Video.MobileCamera.HwSystem>();

                // The trigger percent is passed as a delegate. Each call reads the current
                // settings value rather than a value fixed at registration.
                return new MobileAudioHwSystem(mobileVideo.Service, mobileVideo.Connectivity, () => settingsModel.Hardware.AudioTriggerDevice.TriggerPercent);
            }).AsImplementedInterfaces().SingleInstance();
        }

        if (settingsModel.General.UseDirectShow)
        {
            // The DSGraphSettings object is built once, here. The TypedParameter supplies it for
            // the IDSGraphSettings constructor parameter, and the container fills the other
            // parameters.
            builder.RegisterType<HardwareSystemVideoDirectShow>()
                .WithParameter(new TypedParameter(typeof(IDSGraphSettings), new DSGraphSettings(settingsModel.Video, applicationPaths.DirectshowGraphDebugDir)))
                .AsSelf().AsImplementedInterfaces().SingleInstance();
        }

        {
            // The file list is loaded eagerly while registering, not when the system is first
            // resolved. The surrounding block only limits the scope of filePaths.
            var filePaths = MelraLin.Collect.Video.VideoFileCam.VideoFileCamConfigHelper.LoadNutFilesFromDefaultConfig(applicationPaths);
            // With an empty list the file camera system is not registered at all, so nothing in
            // the container refers to it.
            if (filePaths.Any())
            {
                builder.Register<HardwareSystemVideoFileCam>(ctx =>
                {
                    var precisionClockFactory = ctx.Resolve<IPrecisionClockFactory>();
                    var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                    var schedulers = ctx.Resolve<ISchedulers>();
                    return new HardwareSystemVideoFileCam(filePaths, precisionClockFactory, timerFactory, schedulers);
                }).AsSelf().AsImplementedInterfaces().SingleInstance();
            }
        }

        // Launch monitors are registered after all video systems, so their IEnumerable order
        // follows the order of the calls in that method.
        RegisterLaunchMonitorSystems(builder, settingsModel);

        if (settingsModel.General.UseCoreAudio)
        {
            // Registered under its own type and all its interfaces, with its dependencies resolved
            // by the container.
            builder.RegisterType<MelraLin.Collect.CoreAudio.HwSystem>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }
    }

    /// <summary>
    /// Each enabled vendor adds another IHardwareSystemVideo and ISystemComponent registration, not
    /// one under the concrete type. The constructor runs inside the factory passed to TryCreate,
    /// together with a display name and a VideoSourceTypeEnum value, so construction is left to
    /// TryCreate.
    /// </summary>
    public static void RegisterOptionalVideoSystems(ContainerBuilder builder, global::MotionCatalyst.Settings.ISettingsModel settingsModel)
    {
        if (settingsModel.General.UseIDSUeyeCameras)
        {
            // Dependencies are resolved before TryCreate, so the factory closure only captures
            // ready objects and does not touch the resolve context.
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();
                // The uEye system additionally needs the window message pump dispatcher and the
                // device model, and both must be registered elsewhere.
                var dispatcher = ctx.Resolve<MelraLin.Win32.CustomDispatcher.WindowMessagePumpDispatcher>();
                var windowsDeviceModel = ctx.Resolve<IWindowsDeviceModel>();

                return HardwareSystemVideoLoader.TryCreate("IDS uEye", () =>
                    new HardwareSystemVideoUEye(clockFactory, timerFactory, schedulers, dispatcher, windowsDeviceModel), MelraLin.DomainModel.Video.VideoSourceTypeEnum.uEye);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UsePointGreyCameras2)
        {
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemVideoLoader.TryCreate("PointGrey", () => new HardwareSystemVideoPointGrey(clockFactory, timerFactory, schedulers), MelraLin.DomainModel.Video.VideoSourceTypeEnum.PointGrey);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseSpinnakerCameras)
        {
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemVideoLoader.TryCreate("Spinnaker", () => new HardwareSystemVideoSpinnaker(clockFactory, timerFactory, schedulers), MelraLin.DomainModel.Video.VideoSourceTypeEnum.Spinnaker);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseProsilicaGigECameras)
        {
            // The flag is copied into a local bool at registration time, so later changes to this
            // setting do not reach the Prosilica system built from this registration.
            var useSystemClockTimestampingForProsilica = settingsModel.Video.UseSystemClockTimestampingForProsilica;
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemVideoLoader.TryCreate("Prosilica", () => new HardwareSystemVideoProsilica(useSystemClockTimestampingForProsilica, clockFactory, timerFactory, schedulers), MelraLin.DomainModel.Video.VideoSourceTypeEnum.Prosilica);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseHalconCameras)
        {
            // Read once at registration and captured by the factory, like the Prosilica flag
            // above.
            var halconDebugLogging = settingsModel.Video.HalconDebugLogging;
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemVideoLoader.TryCreate("Halcon", () => new HardwareSystemVideoHalcon(clockFactory, timerFactory, halconDebugLogging, schedulers), MelraLin.DomainModel.Video.VideoSourceTypeEnum.Halcon);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseMVSCameras)
        {
            builder.Register<IHardwareSystemVideo>(ctx =>
            {
                var clockFactory = ctx.Resolve<IPrecisionClockFactory>();
                var timerFactory = ctx.Resolve<IPrecisionTimerFactory>();
                var schedulers = ctx.Resolve<ISchedulers>();
                var windowsDeviceModel = ctx.Resolve<IWindowsDeviceModel>();

                // Unlike the Prosilica and Halcon flags, settingsModel.General is read when the
                // factory runs. The MVS system gets that object rather than a copied value.
                return HardwareSystemVideoLoader.TryCreate("MVS", () => new MelraLin.Video.MVS.HwSystem(clockFactory, timerFactory, schedulers, windowsDeviceModel, settingsModel.General), MelraLin.DomainModel.Video.VideoSourceTypeEnum.MVS);
            })
            .As<IHardwareSystemVideo>().As<ISystemComponent>().SingleInstance();
        }
    }

    /// <summary>
    /// Same pattern as the video systems, but through HardwareSystemLaunchMonitorLoader with a
    /// LaunchMonitorTypeEnum value. Several flags may be set together, and each adds its own
    /// registration of the shared interface.
    /// </summary>
    public static void RegisterLaunchMonitorSystems(ContainerBuilder builder, global::MotionCatalyst.Settings.ISettingsModel settingsModel)
    {
        if (settingsModel.General.UseTrackMan)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                var hwSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.HardwareSettings>();
                var shouldSearch = ctx.Resolve<IShouldSearchForLaunchMonitorDevicesService>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemLaunchMonitorLoader.TryCreate("TrackMan", () =>
                    new MelraLin.Collect.TrackMan.HwSystem(hwSettings, shouldSearch, schedulers), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.Trackman);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseForesight)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                // Foresight GCQuad depends only on the launch monitor settings, resolved from the
                // container.
                var launchMonitorSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.LaunchMonitorSettings>();

                return HardwareSystemLaunchMonitorLoader.TryCreate("Foresight GCQuad", () =>
                    new MelraLin.Collect.Foresight.HwSystem(launchMonitorSettings), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.ForesightGCQuad);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseForesightGc2Usb)
        {
            // This system has no dependencies, so the lambda ignores the resolve context and
            // constructs it directly.
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
                HardwareSystemLaunchMonitorLoader.TryCreate("Foresight GC2 USB", () =>
                    new MelraLin.Collect.ForesightGC2.Usb.HwSystem(), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.ForesightGC2Usb))
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseForesightSim)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                var launchMonitorSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.LaunchMonitorSettings>();
                var debugSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.DebugSettings>();

                // The simulated Foresight system is registered like real hardware. Code
                // enumerating launch monitors sees it alongside any physical ones.
                return HardwareSystemLaunchMonitorLoader.TryCreate("Foresight GC2 Sim", () =>
                    new MelraLin.Collect.ForesightGC2.Sim.HwSystem(launchMonitorSettings, debugSettings), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.ForesightGCSim);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseGaldaRio)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                var hwSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.HardwareSettings>();
                var debugSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.DebugSettings>();
                var shouldSearch = ctx.Resolve<IShouldSearchForLaunchMonitorDevicesService>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemLaunchMonitorLoader.TryCreate("GaldaRio", () =>
                    new MelraLin.Collect.GaldaRio.HwSystem(hwSettings, debugSettings, shouldSearch, schedulers), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.GaldaRio);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseBriteTix)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                var hwSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.HardwareSettings>();
                var debugSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.DebugSettings>();
                var shouldSearch = ctx.Resolve<IShouldSearchForLaunchMonitorDevicesService>();
                var schedulers = ctx.Resolve<ISchedulers>();

                // The type value passed is OptiShot2, and for the kit below it is OptiShotKit.
                // Code matching on the enum sees those values for these systems.
                return HardwareSystemLaunchMonitorLoader.TryCreate("BriteTix", () =>
                    new MelraLin.Collect.BriteTix.HwSystem(hwSettings, debugSettings, shouldSearch, schedulers), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.OptiShot2);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseBriteTixKit)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                var launchMonitorSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.LaunchMonitorSettings>();
                var debugSettings = ctx.Resolve<global::MotionCatalyst.Settings.Hardware.DebugSettings>();

                return HardwareSystemLaunchMonitorLoader.TryCreate("BriteTix KIT", () =>
                    new MelraLin.Collect.BriteTixKit.HwSystem(launchMonitorSettings, debugSettings), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.OptiShotKit);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseSkyTrak)
        {
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
            {
                // SkyTrak additionally resolves the application paths, the active student service
                // and the device model, and these must be registered before its first resolve.
                var appPaths = ctx.Resolve<IApplicationPaths>();
                var activeStudentService = ctx.Resolve<IActiveStudentService>();
                var windowsDeviceModel = ctx.Resolve<IWindowsDeviceModel>();
                var schedulers = ctx.Resolve<ISchedulers>();

                return HardwareSystemLaunchMonitorLoader.TryCreate("SkyTrak", () =>
                    new MelraLin.Collect.SkyTrak.HwSystem(appPaths, activeStudentService, windowsDeviceModel, schedulers), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.SkyTrak);
            })
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }

        if (settingsModel.General.UseGaldaRioNew)
        {
            // Like the GC2 USB system, this is built with no dependencies, so only the flag
            // controls whether it exists.
            builder.Register<IHardwareSystemLaunchMonitor>(ctx =>
                HardwareSystemLaunchMonitorLoader.TryCreate("GaldaRio New", () =>
                    new MelraLin.Collect.GaldaRioNew.HwSystem(), MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.GaldaRioNew))
            .As<IHardwareSystemLaunchMonitor>().As<ISystemComponent>().SingleInstance();
        }
    }
}
