/*
 * Shows a force plate's connection state, sample rate, sample count and last error to bindings.
 * The constructor subscribes to the device's error, start and stop events and to its data
 * monitor's batch event. Each handler either recomputes State or raises change notifications, so
 * that bindings reread the computed properties.
 */
using MelraLin.Collect.Core.ForcePlate;
using ReactiveUI;
using System;
using System.Globalization;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <inheritdoc cref="TelnoRen.ViewModel.Interfaces.Hardware.IForcePlateStatusVM"/>
public sealed class ForcePlateStatusVM : ReactiveObject, Interfaces.Hardware.IForcePlateStatusVM
{
    private readonly IForcePlateDevice _forcePlateDevice;
    private readonly MelraLin.Collect.Core.HardwareDataMonitor _forcePlateDataMonitor;

    private string _state;

    /// <summary>Initializes a new instance of the <see cref="ForcePlateStatusVM"/> class.</summary>
    /// <param name="forcePlateDevice">The force-plate to retrieve some status from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="forcePlateDevice"/> is <see langword="null"/>.</exception>
    public ForcePlateStatusVM(IForcePlateDevice forcePlateDevice)
    {
        _forcePlateDevice = forcePlateDevice ?? throw new ArgumentNullException(nameof(forcePlateDevice));
        // The monitor is cached once, and the rate and count properties read from it on every
        // access.
        _forcePlateDataMonitor = forcePlateDevice.DataMonitor;

        forcePlateDevice.LastErrorChanged += ForcePlateModelOnLastErrorChanged;
        // The Started argument is discarded, so starting and stopping both recompute State from
        // the device flags.
        forcePlateDevice.Started += _ => UpdateState();
        forcePlateDevice.Stopped += UpdateState;

        _forcePlateDataMonitor.SampleBatchReceived += ForcePlateDataMonitorOnSampleBatchReceived;
    }

    private void UpdateState()
    {
        // Connection is checked first, so a disconnected device reads "Disconnected" whatever
        // IsBuffering says.
        if (!_forcePlateDevice.IsConnected)
        {
            State = "Disconnected";
        }
        else if (_forcePlateDevice.IsBuffering)
        {
            State = "Running";
        }
        else
        {
            State = "Stopped";
        }
    }

    /// <inheritdoc/>
    public string State
    {
        // Keeps its initial value until the first Started or Stopped event calls UpdateState.
        get => _state;
        private set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    /// <inheritdoc/>
    public string SamplingRate => $"{_forcePlateDataMonitor.AverageSamplesPerSecond:0.00} S/s";

    /// <inheritdoc/>
    public string SamplesReceived => _forcePlateDataMonitor.SamplesReceivedSinceStart.ToString(CultureInfo.InvariantCulture);

    /// <inheritdoc/>
    public bool HasError => _forcePlateDevice.LastError.Error != ForcePlateErrorType.NoError;

    /// <inheritdoc/>
    public string ErrorMessage => _forcePlateDevice.LastError.FriendlyErrorMessage;

    private void ForcePlateModelOnLastErrorChanged(ForcePlateError forcePlateError)
    {
        // HasError and ErrorMessage read LastError on demand, so the event argument goes unused
        // and only notifications are raised.
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(ErrorMessage));
    }

    private void ForcePlateDataMonitorOnSampleBatchReceived()
    {
        // An average of 999.5 samples per second is reread as "999.50 S/s"; the count is formatted
        // with invariant culture, the rate is not.
        this.RaisePropertyChanged(nameof(SamplingRate));
        this.RaisePropertyChanged(nameof(SamplesReceived));
    }
}
