/*
 * Keeps the Qualisys Track Manager hardware settings editable from the UI and writes every edit
 * straight back to the persisted hardware settings. The constructor copies the stored values into
 * fields, and each property setter raises change notification first and then saves. The connection
 * label is computed on each read, so every action that may change the connection raises its change
 * afterwards. A licensing feature stream controls whether the options are shown, and it
 * disconnects the client whenever the feature is reported unsupported.
 */
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Settings.Hardware;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed class QualisysTrackManagerSettingsVM : ReactiveObject, IQualisysTrackManagerSettingsVM, IDisposable
{
    private ICommand? _connectCommand;
    private ICommand? _discoverCommand;
    private readonly HardwareSettings _hardwareSettings;
    private bool _useQualisysTrackManagerTrigger;
    private string _password;
    private string _serverIp;
    private const string LocalhostIp = "127.0.0.1";
    private const string LocalhostText = "localhost";
    private readonly IQualisysRtClientModel _qualisysRtClientModel;
    private readonly ObservableAsPropertyHelper<bool> _isTrackManagerVisibleProp;

    public QualisysTrackManagerSettingsVM(
        HardwareSettings hardwareSettings,
        IQualisysRtClientModel qualisysRtClientModel,
        ILicensedProductModel productModel)
    {
        _hardwareSettings = hardwareSettings;
        _useQualisysTrackManagerTrigger = hardwareSettings.QualisysTrackManager.IsEnabled;
        _password = hardwareSettings.QualisysTrackManager.GetDecryptedPassword();
        _serverIp = _hardwareSettings.QualisysTrackManager.ServerIP.Equals(LocalhostIp)
            ? LocalhostText
            : hardwareSettings.QualisysTrackManager.ServerIP;

        _qualisysRtClientModel = qualisysRtClientModel;
        // The Do side effect runs on every emitted value, so each false value disconnects the
        // client before the visibility property updates.
        _isTrackManagerVisibleProp = productModel.Features.Hardware.IsTrackManagerSupported
            .Do(supported =>
            {
                if (!supported)
                {
                    _qualisysRtClientModel.Disconnect();
                }
            })
            .ToProperty(this, vm => vm.ShowQualisysTrackManagerOptions);
    }

    public bool ShowQualisysTrackManagerOptions => _isTrackManagerVisibleProp.Value;

    public string Password
    {
        get => _password;
        set
        {
            // The password is encrypted and saved on every assignment, even when the value is the
            // same as before.
            this.RaiseAndSetIfChanged(ref _password, value);
            _hardwareSettings.QualisysTrackManager.ChangeAndEncryptPassword(value);
            _hardwareSettings.Save();
        }
    }

    public string ServerIP
    {
        get => _serverIp;
        set
        {
            this.RaiseAndSetIfChanged(ref _serverIp, value);

            // Only the exact lowercase text "localhost" is translated; "LOCALHOST" or "::1" is
            // stored as typed.
            var actualIp = value.Equals(LocalhostText) ? LocalhostIp : value;
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.QualisysTrackManager.ServerIP, actualIp);
            
            // The connection state is not observed, so the label is refreshed by hand after the
            // address changes.
            this.RaisePropertyChanged(nameof(ConnectivityLabelText));
        }
    }

    public bool UseQualisysTrackManagerTrigger
    {
        get => _useQualisysTrackManagerTrigger;
        set
        {
            this.RaiseAndSetIfChanged(ref _useQualisysTrackManagerTrigger, value);
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.QualisysTrackManager.IsEnabled, value);
        }
    }

    /// <summary>
    /// This polls the client on every read, so it only updates in the view when PropertyChanged is
    /// raised for it.
    /// </summary>
    public string ConnectivityLabelText => _qualisysRtClientModel.IsConnected() ? "(Connected)" : "(Not connected)";

    public ICommand ConnectCommand =>
        _connectCommand ??= ReactiveCommand.Create(Connect);

    public ICommand DiscoverCommand =>
        _discoverCommand ??= ReactiveCommand.Create(Discover);

    private void Connect()
    {
        _qualisysRtClientModel.ConnectAndTakeControl();
        this.RaisePropertyChanged(nameof(ConnectivityLabelText));
    }

    private void Disconnect()
    {
        _qualisysRtClientModel.Disconnect();
        this.RaisePropertyChanged(nameof(ConnectivityLabelText));
    }

    private void Discover()
    {
        // An empty or whitespace result leaves the current address as it is. A found address goes
        // through the ServerIP setter, so it is also translated and saved.
        var serverIp = _qualisysRtClientModel.DiscoverQualisysTrackManagerServers();
        if (!serverIp.IsNullOrWhiteSpace())
        {
            ServerIP = serverIp;
        }

        this.RaisePropertyChanged(nameof(ConnectivityLabelText));
    }

    public void Dispose()
    {
        // This ends the feature subscription, so later feature changes no longer disconnect the
        // client.
        _isTrackManagerVisibleProp?.Dispose();
    }
}
