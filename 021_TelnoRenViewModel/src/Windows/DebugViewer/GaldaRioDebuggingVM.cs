/*
 * Keeps a live DynamicData list of the matching launch monitor receivers, filtered and cast from
 * the capture model's launch monitor stream. The commands are created lazily, and each one loops
 * over the list's current items when it runs. Dispose ends the list's subscription to the source.
 */
using System;
using System.Windows.Input;
using System.Windows.Forms;
using MelraLin.Collect.GaldaRioNew;
using TelnoRen.Model.Capture.BusinessLogic;
using DynamicData;
using DynamicData.Alias;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.WPF.VM;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Debug commands fanned out to every connected GaldaRioX2 launch monitor whose receiver is a
/// Receiver.
/// </summary>
public sealed class GaldaRioDebuggingVM : ReactiveObject,
    IGaldaRioDebuggingVM
{
    private readonly IObservableList<Receiver> _devices;
    private bool _isDisposed;
    private ICommand? _uploadSampleFile;
    private ICommand? _triggerFakeShot;
    private ICommand? _arm;
    private ICommand? _disarm;

    public GaldaRioDebuggingVM(DevicesToCaptureModel devicesToCaptureModel)
    {
        ArgumentNullException.ThrowIfNull(devicesToCaptureModel);

        // Items that stop matching or are removed from the capture model drop out of the list
        // automatically, so each command reaches only the devices present when it runs.
        _devices =
            devicesToCaptureModel.LaunchMonitors.Connect()
                .Where(v => v.Identifier.Type == LaunchMonitorTypeEnum.GaldaRioX2
                            && v.Receiver is Receiver)
                .Transform(v => (Receiver)v.Receiver)
                .AsObservableList();
    }

    public ICommand UploadSampleFile => _uploadSampleFile ??=
        new DelegateCommand(OpenAndUploadSampleFile);

    public ICommand TriggerFakeShot => _triggerFakeShot ??=
        new DelegateCommand(FakeTrigger);

    public ICommand Arm => _arm ??=
        new DelegateCommand(ArmDevice);

    public ICommand Disarm => _disarm ??=
        new DelegateCommand(DisarmDevice);

    private void ArmDevice()
    {
        // An empty list makes this and the other commands do nothing.
        foreach (var device in _devices.Items)
        {
            device.Arm();
        }
    }

    private void DisarmDevice()
    {
        foreach (var device in _devices.Items)
        {
            device.Disarm();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Releases the connection to the launch monitor stream; the commands are not cleared
            // and would then act on whatever the list last held.
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void OpenAndUploadSampleFile()
    {
        // FilterIndex is 1-based, so 2 preselects the all-files filter. RestoreDirectory puts the
        // process's current directory back after the dialog closes.
        using var openFileDialog = new OpenFileDialog
        {
            InitialDirectory = @"c:\",
            Filter = @"txt files (*.txt)|*.txt|All files (*.*)|*.*",
            FilterIndex = 2,
            RestoreDirectory = true
        };

        // ReSharper disable once InvertIf
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
            var fileName = openFileDialog.FileName;
            // The same chosen path goes to every device; cancelling the dialog uploads nothing.
            foreach (var device in _devices.Items)
            {
                device.UploadSampleFile(fileName);
            }
        }
    }

    private void FakeTrigger()
    {
        foreach (var device in _devices.Items)
        {
            device.FakeTrigger();
        }
    }
}
