/*
 * Root view model for the debug viewer window. It gathers one sub-view-model per debug panel,
 * covering hardware status, pressure and stance, lighting, fake and custom hardware, capture, data
 * visuals, the broker listener and more. It also exposes a window-closing command and a settable
 * WindowState. Apart from WindowState, ActiveVideoCaptureSources is the only member with a setter,
 * so it can be swapped after construction. The other panels are read-only through this interface.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.GUI;
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Input;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

/// <summary>
/// IReactiveObject lets implementations raise property change notifications through ReactiveUI, so
/// bindings to the panel properties update.
/// </summary>
public interface IDebugViewerVM : ReactiveUI.IReactiveObject, IDisposable
{
    ICommand WindowClosingCommand { get; }

    IDataBoxPressureAndStanceDebugViewVM DataBoxPressureAndStance { get; }

    ILightingControlDebugViewVM LightingControl { get; }

    WindowStateInfo WindowState { get; set; }

    IFakeHardwareSettingsDebugViewVM FakeHardwareSettings { get; }

    IHardwareStatusDebugViewVM HardwareDebug { get; }

    ICustomHardwareSettingsDebugViewVM CustomHardwareSettings { get; }

    IPressureZeroSetDebugViewVM PressureZeroSet { get; }

    IForeSightDebuggingVM Foresight { get; }

    IStressTestingVM StressTesting { get; }

    IDataDumpViewVM DataDump { get; }

    ILaunchMonitorDebugVM LaunchMonitor { get; }

    ICaptureDebugViewVM Capture { get; }

    IDirectXDebugViewVM DirectXDebug { get; }

    IFeatureFlagsDebugViewVM FeatureFlags { get; }

    IActiveVideoCaptureSourcesViewVM ActiveVideoCaptureSources { get; set; }

    IDataVisualsDebugViewVM DataVisuals { get; }

    IBufferedPlaybackDebugVM BufferedPlayback { get; }

    IBrokerListenerDebugViewVM BrokerListener { get; }

    IAxioForceDebugViewVM AxioForce { get; }
}
