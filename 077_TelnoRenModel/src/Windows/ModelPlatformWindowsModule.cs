/*
 * Registers the Windows implementations of the platform services with Autofac, each as one shared
 * instance per container. The settings model given at construction is read once, when the module
 * loads, to choose which precision clock factory gets built.
 */
using Autofac;
using MelraLin.Win32.Time;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Windows.Hardware;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Windows;

public class ModelPlatformWindowsModule : Module
{
    private readonly ISettingsModel _settingsModel;

    public ModelPlatformWindowsModule(ISettingsModel settingsModel)
    {
        _settingsModel = settingsModel;
    }

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WindowsSystemEnvironmentInfo>().As<ISystemEnvironmentInfo>().SingleInstance();
        // Only the exact value QPC selects the QPC clock factory and any other value gives the
        // multimedia one. Changing the setting later has no effect on a container that is already
        // built.
        if (_settingsModel.General.PrecisionClockType == PrecisionClockType.QPC)
        {
            builder.RegisterType<PrecisionClockQPCFactory>().As<IPrecisionClockFactory>().SingleInstance();
        }
        else
        {
            builder.RegisterType<PrecisionClockMultiMediaFactory>().As<IPrecisionClockFactory>().SingleInstance();
        }
        builder.RegisterType<PrecisionTimerMultimediaFactory>().As<IPrecisionTimerFactory>().SingleInstance();
        builder.RegisterType<WpfApplicationLifecycle>().As<IApplicationLifecycle>().SingleInstance();
        builder.RegisterType<WpfSchedulerProvider>().As<ISchedulerProvider>().SingleInstance();
        builder.RegisterType<SensorPlateChangeDetectorModel>().As<ISensorPlateChangeDetectorModel>().SingleInstance();
    }
}
