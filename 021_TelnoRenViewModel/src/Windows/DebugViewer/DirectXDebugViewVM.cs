/*
 * Exposes DirectX debug flags from the hardware debug settings as bindable read/write properties
 * that pass straight through to the settings object, without raising change notifications. It also
 * offers a command that logs the SharpDX object tracker's report when it finds active objects. It
 * owns nothing, so Dispose does nothing.
 */
using System;
using System.Windows.Input;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using SharpDX.Diagnostics;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class DirectXDebugViewVM : IDirectXDebugViewVM
{
    private readonly DebugSettings _settingsDebug;

    public DirectXDebugViewVM(DebugSettings settingsDebug)
    {
        _settingsDebug = settingsDebug ?? throw new ArgumentNullException(nameof(settingsDebug));
    }

    public ICommand ReportLiveObject { get; } = new DelegateCommand(() =>
    {
        // Nothing is logged when the tracker finds no active objects.
        if (ObjectTracker.FindActiveObjects().Count > 0)
        {
            Log.Video.Error("Detected active objects:\n" + ObjectTracker.ReportActiveObjects());
        }
    });

    public void Dispose()
    {
    }

    public bool EnableDxDebug
    {
        get => _settingsDebug.EnableDxDebug;
        set => _settingsDebug.EnableDxDebug = value;
    }

    public bool EnableSharpDxLeakDetection
    {
        get => _settingsDebug.EnableSharpDxLeakDetection;
        set => _settingsDebug.EnableSharpDxLeakDetection = value;
    }

    public bool EnableDxReportLiveObjects
    {
        get => _settingsDebug.EnableDxReportLiveObjects;
        set => _settingsDebug.EnableDxReportLiveObjects = value;
    }
}
