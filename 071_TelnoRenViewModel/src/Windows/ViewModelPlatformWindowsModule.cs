/*
 * Registers the WPF dispatcher service as the single IDispatcherService instance shared by
 * everything resolved from the Autofac container.
 */
using Autofac;
using TelnoRen.ViewModel.Interfaces.Platform;
using TelnoRen.ViewModel.Windows.Platform;

namespace TelnoRen.ViewModel.Windows;

public class ViewModelPlatformWindowsModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WpfDispatcherService>().As<IDispatcherService>().SingleInstance();
    }
}
