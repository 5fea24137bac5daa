/*
 * Registers the view-model layer's types in an Autofac container, from this assembly and from the
 * assembly holding ViewModelAssemblyMarker. Explicit registrations come before the broad
 * name-based scans, and the scans use PreserveExistingDefaults, so a type that was already
 * registered keeps its earlier registration as the default. Viewport-bound view models are
 * registered once per ViewPort value and keyed by it. Some types are left out of the scans because
 * they are registered elsewhere here or are listed in the coordinator set. One BehaviorSubject is
 * shared as both the observable and the observer for the current station tab.
 */
using Autofac;
using Autofac.Features.AttributeFilters;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WpfFramework.InteractionEvents;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Assessment;
using TelnoRen.ViewModel.Audio;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.HotKeys;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Menu;
using TelnoRen.ViewModel.Settings.Hardware;
using TelnoRen.ViewModel.Windows.DebugViewer;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using IStationModel = TelnoRen.Model.Interfaces.Station.IStationModel;
using ICaptureModel = TelnoRen.Model.Interfaces.Capture.ICaptureModel;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel
{
    public static class ViewModelConfiguration
    {
        public static void Configure(
            ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(ViewModelConfiguration).Assembly)
                .Where(t => t.Name.EndsWith(@"Factory", StringComparison.Ordinal))
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();

            // These are not SingleInstance, so each resolve builds a new object. ExternallyOwned
            // means the container never disposes them, and whoever resolves one must dispose it.
            // The later VM scan also matches these names, but PreserveExistingDefaults leaves this
            // registration as the default.
            builder.RegisterAssemblyTypes(typeof(ViewModelConfiguration).Assembly)
                .Where(t => {
                    return t.Name.StartsWith(@"DataBox", StringComparison.Ordinal) &&
                           t.Name.EndsWith(@"VM", StringComparison.Ordinal);
                })
                .AsSelf().AsImplementedInterfaces().ExternallyOwned();

            // Each pass registers the same four types again. Each registration is a separate
            // singleton, so every viewport key gets its own instance. For example, two ViewPort
            // values give two distinct VideoViewVM objects.
            foreach (var viewPort in Enum.GetValues<ViewPort>())
            {
                builder.RegisterType<VideoViewWindowOrderVM>()
                    .AsSelf().AsImplementedInterfaces()
                    .Keyed<IVideoViewWindowOrderVM>(viewPort)
                    .WithParameter(new TypedParameter(typeof(ViewPort), viewPort))
                    .SingleInstance();
                
                builder.RegisterType<BodyweightViewPortVM>()
                    .AsSelf().AsImplementedInterfaces()
                    .Keyed<IBodyweightViewPortVM>(viewPort)
                    .WithParameter(new TypedParameter(typeof(ViewPort), viewPort))
                    .SingleInstance();
    
                builder.RegisterType<ChangeStudentViewPortStatusPanelVM>()
                    .AsSelf().AsImplementedInterfaces()
                    .Keyed<IChangeStudentViewPortStatusPanelVM>(viewPort)
                    .WithParameter(new TypedParameter(typeof(ViewPort), viewPort))
                    .SingleInstance();
                
                // The window-order parameter is resolved with the same viewport key. This ensures
                // that a viewport's video view receives that viewport's window-order instance
                // rather than whichever one an unkeyed resolve would return.
                // WithAttributeFiltering lets constructor parameters carry key-filter attributes.
                builder.RegisterType<VideoViewVM>()
                    .AsSelf().AsImplementedInterfaces()
                    .WithAttributeFiltering()
                    .Keyed<IVideoViewVM>(viewPort)
                    .WithParameter(
                        (pi, ctx) => pi.ParameterType == typeof(IVideoViewWindowOrderVM), 
                        (pi, ctx) => ctx.ResolveKeyed<IVideoViewWindowOrderVM>(viewPort))
                    .WithParameter(new TypedParameter(typeof(ViewPort), viewPort))
                    .SingleInstance();
            }

            builder.RegisterTypes(
                    typeof(MultiViewVM),
                    typeof(VideoViewPortsWindowOrderVM),
                    typeof(DataBoxesVM),
                    typeof(MotionCaptureToolsMenuVM),
                    typeof(ViewPortStatusPanelVMs))
                .AsSelf().AsImplementedInterfaces()
                .WithAttributeFiltering()
                .SingleInstance();

            // Menu
            builder.RegisterType<MainMenuVM>()
                .AsSelf().AsImplementedInterfaces()
                .SingleInstance();

            // Assessment
            builder.Register(c => new StationSwitcherVM(
                                    c.Resolve<IStationModel>(),
                                    c.Resolve<ICaptureModel>(), null))
                .AsSelf().AsImplementedInterfaces()
                .SingleInstance();

            // Types in this set are excluded from both VM scans below, so the container never
            // builds them through a scan.
            var coordinatorConstructedVMs = new HashSet<Type>
            {
                typeof(StationDeviceListVM),
                typeof(StationManagementVM),
                typeof(PlateAssignmentVM),
                typeof(StationCalibrationVM),
                typeof(SetupProgressVM),
                typeof(SimulatedTorbetroNameplateVM),
                typeof(VirtualTorbetroAmpVM)
            };

            // MainMenuVM is registered explicitly above, and MemoryWarningVM below with
            // AutoActivate. Excluding both keeps the scan from adding a second registration that
            // would hold its own separate singleton.
            builder.RegisterAssemblyTypes(typeof(ViewModelConfiguration).Assembly)
                .Where(t => {
                    if (!t.Name.EndsWith(@"VM", StringComparison.Ordinal))
                        return false;
                    if (t == typeof(MainMenuVM)) return false;
                    if (t == typeof(MemoryWarningVM)) return false;
                    // StationSwitcherVM is already registered above with an explicit lambda.
                    if (t == typeof(StationSwitcherVM)) return false;
                    return !coordinatorConstructedVMs.Contains(t);
                })
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();

            builder.RegisterAssemblyTypes(typeof(ViewModelConfiguration).Assembly)
                .Where(t => t.Name.EndsWith(@"Service", StringComparison.Ordinal))
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();


            // The interface assembly is scanned with the same name rules as this one. The
            // coordinator set is applied again so those types stay unregistered here too.
            var interfaceVMAssembly = typeof(ViewModelAssemblyMarker).Assembly;
            builder.RegisterAssemblyTypes(interfaceVMAssembly)
                .Where(t => t.Name.EndsWith(@"Factory", StringComparison.Ordinal))
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();

            builder.RegisterAssemblyTypes(interfaceVMAssembly)
                .Where(t => t.Name.EndsWith(@"VM", StringComparison.Ordinal) && !coordinatorConstructedVMs.Contains(t))
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();

            builder.RegisterAssemblyTypes(interfaceVMAssembly)
                .Where(t => t.Name.EndsWith(@"Service", StringComparison.Ordinal))
                .AsSelf().AsImplementedInterfaces().SingleInstance().PreserveExistingDefaults();

            // Life time objects
            builder.RegisterType<ViewModelLifeTimeScope>()
                .AsSelf().AsImplementedInterfaces();

            // This is registered only under its interfaces, so it cannot be resolved by its
            // concrete type.
            builder.RegisterType<UserInteractionEventsProvider>()
                .AsImplementedInterfaces().SingleInstance();

            builder.RegisterType<HotKeyService>()
                .AsSelf().SingleInstance();

            // AutoActivate builds each of these singletons as soon as the container is built, even
            // if nothing ever resolves it. Anything they set up in their constructors therefore
            // starts at startup.
            builder.RegisterType<MemoryWarningVM>()
                .AsSelf()
                .SingleInstance()
                .AutoActivate();

            builder.RegisterType<SoundPreferencesCoordinator>()
                .AsSelf()
                .SingleInstance()
                .AutoActivate();

            builder.RegisterType<TakeDataLoadFailureNotifier>()
                .AsSelf()
                .SingleInstance()
                .AutoActivate();

            // The subject starts with null, so a subscriber gets null at once until a tab is
            // pushed. It keeps the latest value for late subscribers.
            var stationTabSubject = new BehaviorSubject<IStationTabVM>(null);

            // The same subject instance is registered under both interfaces, so whatever is pushed
            // through the observer reaches every subscriber of the observable.
            builder.RegisterInstance<IObservable<IStationTabVM>>(stationTabSubject)
                .As<IObservable<IStationTabVM>>()
                .SingleInstance();

            builder.RegisterInstance<IObserver<IStationTabVM>>(stationTabSubject)
                .As<IObserver<IStationTabVM>>()
                .SingleInstance();
        }
    }
}
