/*
 * Keeps a live list of receivers from ForesightGC2 launch monitors and, on command, asks each one
 * to fire test data. The constructor filters the model's launch-monitor change set, casts each
 * kept entry's receiver to Receiver and materializes the result as an observable list. The
 * send-test-shot command walks that list's current items. Dispose tears the list down once.
 */
using DynamicData;
using DynamicData.Alias;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.ForesightGC2.Sim;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public sealed class ForesightDebuggingVM : ReactiveUI.ReactiveObject, IForeSightDebuggingVM, IDisposable
    {
        private readonly DynamicData.IObservableList<Receiver> _foresightCaptureSources;
        private bool _isDisposed;
        private ICommand? _sendTestShot;


        public ForesightDebuggingVM(DevicesToCaptureModel devicesToCaptureModel)
        {
            ArgumentNullException.ThrowIfNull(devicesToCaptureModel);

            // The Where keeps only entries whose receiver is a Receiver, which drops null and
            // other receiver types, so the cast in Transform cannot fail.
            _foresightCaptureSources = devicesToCaptureModel.LaunchMonitors.Connect()
                .Where(v => v.Identifier.Type == LaunchMonitorTypeEnum.ForesightGC2 && v.Receiver is Receiver)
                .Transform(v => (Receiver)v.Receiver!)
                .AsObservableList();
        }

        public ICommand SendTestShotCommand => _sendTestShot ??= new MelraLin.WPF.VM.DelegateCommand(HandleSendTestData);


        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _foresightCaptureSources.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }


        private void HandleSendTestData()
        {
            foreach (var v in _foresightCaptureSources.Items)
            {
                v?.FireTestData();
            }
        }
    }
}
