using System;
using System.Globalization;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Hardware;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Status of one pressure pad for the hardware views: its state, the data rate its monitor
    /// measures, and its last error. The pressure pad twin of ForcePlateStatusVM.
    /// </summary>
    public sealed class PressurePadStatusVM : ReactiveObject, IHardwareDeviceStatusVM
    {
        private readonly IPressurePadDevice _pressurePadDevice;
        private readonly HardwareDataMonitor _dataMonitor;

        /// <param name="pressurePadDevice">The pressure pad to report on.</param>
        /// <exception cref="ArgumentNullException"><paramref name="pressurePadDevice"/> is <see langword="null"/>.</exception>
        public PressurePadStatusVM(IPressurePadDevice pressurePadDevice)
        {
            _pressurePadDevice = pressurePadDevice ?? throw new ArgumentNullException(nameof(pressurePadDevice));
            _dataMonitor = pressurePadDevice.DataMonitor;

            // The handlers stay attached for the device's lifetime, as the force plate's do.
            pressurePadDevice.StateChanged += (_, _) => this.RaisePropertyChanged(nameof(State));
            pressurePadDevice.ErrorChanged += (_, _) =>
            {
                this.RaisePropertyChanged(nameof(HasError));
                this.RaisePropertyChanged(nameof(ErrorMessage));
            };
            _dataMonitor.SampleBatchReceived += () =>
            {
                this.RaisePropertyChanged(nameof(SamplingRate));
                this.RaisePropertyChanged(nameof(SamplesReceived));
            };
        }

        /// <summary>
        /// A disconnected pad reads "Disconnected" whatever state it last reported.
        /// </summary>
        public string State => _pressurePadDevice.IsConnected ? _pressurePadDevice.State.ToString() : "Disconnected";

        public string SamplingRate => $"{_dataMonitor.AverageSamplesPerSecond:0.00} S/s";

        public string SamplesReceived => _dataMonitor.SamplesReceivedSinceStart.ToString(CultureInfo.InvariantCulture);

        public bool HasError => _pressurePadDevice.LastError.Error != PressurePadErrorType.OK;

        public string ErrorMessage => _pressurePadDevice.LastError.FriendlyErrorMessage;
    }
}
