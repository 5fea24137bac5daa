/*
 * Fills an Autofac container builder with the UI's services: the current dispatcher, the main GUI
 * as a singleton, the windows, user controls and workflow rules found in given assemblies, the
 * window manager instance, dialog factories and interaction-event services. Configure must run
 * before the container is built.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using MelraLin.MotionCatalyst.DomainModel.Workflow;
using MelraLin.WpfFramework.Managers;
using MelraLin.WpfFramework.InteractionEvents;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Present.Factories;
using MotionCatalyst.Present.Utilities;
using MotionCatalyst.Present.Workflow;
using TelnoRen.ViewModel.Interfaces.Platform;
using System.Windows.Threading;

namespace MotionCatalyst.Present;

public static class GuiModelConfiguration
{
    public static void Configure(ContainerBuilder builder)
    {
            // Evaluated on each resolve, so it yields the dispatcher of whichever thread performs
            // the resolution.
            builder.Register(_ => Dispatcher.CurrentDispatcher).AsSelf();
        builder.RegisterType<TelnoRenMainGui>().AsSelf().SingleInstance();

        // No lifetime is set, so each resolve of a window or user control creates a new instance.
        builder.RegisterAssemblyTypes(typeof(TelnoRenMainGui).Assembly, typeof(LicenseDialog).Assembly)
            .Where(t => t.IsAssignableTo<Window>() || t.IsAssignableTo<UserControl>())
            .AsSelf().AsImplementedInterfaces();

        builder.Register(_ => WindowManager.Instance);

        // Register dialog factories
        builder.RegisterType<DebugViewFactory>().As<IDebugViewFactory>().SingleInstance();
        builder.RegisterType<TestDialogFactory>().As<ITestDialogFactory>().SingleInstance();

        // All matched rules share their interfaces, so resolving IEnumerable<IWorkflowRule>
        // returns every one.
        builder.RegisterAssemblyTypes(typeof(RuleShowHideDebugWindow).Assembly)
            .Where(t => t.IsAssignableTo<IWorkflowRule>())
            .AsImplementedInterfaces();
        builder.RegisterType<UserInteractionEventsProvider>().As<IUserInteractionEventsProvider>().SingleInstance();
        builder.RegisterType<UserInteractionLogger>().AsImplementedInterfaces().SingleInstance();

    }
}
