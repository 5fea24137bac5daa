/*
 * Lets the debug viewer fire simulated test shots on Foresight launch monitors. A live DynamicData
 * list follows the capture model's launch monitors and keeps only Foresight entries whose receiver
 * is the simulator Receiver type. The command then calls FireTestData on each receiver the list
 * holds at the time it runs.
 */
using MelraLin.Collect.ForesightGC2.Sim;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using ReactiveUI;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using Receiver = MelraLin.Collect.ForesightGC2.Sim.Receiver;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class ForesightDebuggingVM : ReactiveObject, IForeSightDebuggingVM
{
    private readonly IObservableList<Receiver> _foresightCaptureSources;
    private ICommand? _sendTestShot;
    private bool _isDisposed;

    public ForesightDebuggingVM(DevicesToCaptureModel devicesToCaptureModel)
    {
        ArgumentNullException.ThrowIfNull(devicesToCaptureModel);

        // Filter and Transform re-run as monitors are added or removed, so the list stays current
        // without resubscribing.
        _foresightCaptureSources = devicesToCaptureModel.LaunchMonitors.Connect()
            .Filter(v => v.Identifier.Type == LaunchMonitorTypeEnum.Foresight && v.Receiver is Receiver)
            .Transform(v => (Receiver)v.Receiver!)
            .AsObservableList();
    }

    public ICommand SendTestShotCommand => _sendTestShot ??= ReactiveCommand.Create(HandleSendTestData);

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Disposing the observable list ends its subscription to the capture model's launch
            // monitors.
            _foresightCaptureSources.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void HandleSendTestData()
    {
        // Items is read when the command runs, so only receivers present at that moment get test
        // data.
        foreach (var source in _foresightCaptureSources.Items)
        {
            source?.FireTestData();
        }
    }
}
