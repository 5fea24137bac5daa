/*
 * Top-level design view model for the debug viewer window. It builds one design instance for most
 * debug child views and exposes each through its interface. Some children, such as DirectXDebug,
 * AxioForce and GaldaRio, are left null. Dispose passes disposal on to the hardware status and
 * launch monitor children.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class DebugViewerDesignVM : ReactiveObject, IDebugViewerVM
{
    public IDataBoxPressureAndStanceDebugViewVM DataBoxPressureAndStance { get; set; } = new DataBoxPressureAndStanceDebugViewDesignVM();

    public ILightingControlDebugViewVM LightingControl { get; set; } = new LightingControlDebugViewDesignVM();
    /// <summary>
    /// The window state starts with the flag true and the Normal WindowState.
    /// </summary>
    public WindowStateInfo WindowState { get; set; } = new(true, System.Windows.WindowState.Normal);

    public ICommand WindowClosingCommand { get; private set;}

    public IHardwareStatusDebugViewVM HardwareDebug { get; } = new HardwareStatusDebugViewDesignVM();

    public IMemoryStatusDebugViewVM MemoryStatus { get; } = new MemoryStatusDebugViewDesignVM();

    public ICustomHardwareSettingsDebugViewVM CustomHardwareSettings { get; } = new HardwareSettingsDebugViewDesignVM();

    public IPressureZeroSetDebugViewVM PressureZeroSet { get; } = new PressureZeroSetDebugViewDesignVM();

    public IFakeHardwareSettingsDebugViewVM FakeHardwareSettings { get; private set; }

    public IForeSightDebuggingVM Foresight { get; private set; }

    public IGaldaRioDebuggingVM GaldaRio { get; private set; }

    public IStressTestingVM StressTesting { get; private set; }

    public IDataDumpViewVM DataDump { get; } = new DataDumpViewDesignVM();

    public ILaunchMonitorDebugVM LaunchMonitor { get; } = new LaunchMonitorDebugDesignVM();

    /// <summary>
    /// The children with setters can be replaced after construction, and those without are fixed to
    /// the instance created here.
    /// </summary>
    public ICaptureDebugViewVM Capture { get; set; } = new CaptureDebugViewDesignVM();

    public IActiveVideoCaptureSourcesViewVM ActiveVideoCaptureSources { get; set; }

    public IDirectXDebugViewVM DirectXDebug { get; }

    public IFeatureFlagsDebugViewVM FeatureFlags { get; } = new FeatureFlagsDebugViewDesignVM();

    public IDataVisualsDebugViewVM DataVisuals { get; } = new DataVisualsDebugViewDesignVM();

    public IAxioForceDebugViewVM AxioForce { get; }

    public IBufferedPlaybackDebugVM BufferedPlayback { get; } = new BufferedPlaybackDebugViewDesignVM();

    public IBrokerListenerDebugViewVM BrokerListener { get; } = new BrokerListenerDebugViewDesignVM();

    /// <summary>
    /// HardwareDebug.Dispose in turn disposes its pressure pad calibration view model. Other
    /// children are not disposed here.
    /// </summary>
    public void Dispose()
    {
        HardwareDebug.Dispose();
        LaunchMonitor.Dispose();
    }
}
