/*
 * View model for a sensor plate setup dialog that turns the force plates and flips or mirrors the
 * pressure pad data. The constructor subscribes to each device's IsEnabled and IsConnected flags
 * and raises the availability and flip/mirror notifications again on every change. The rotation
 * step comes from the latest sensor plate version. The rotate commands shift each force plate's
 * RotateCcw by that step. The flip, mirror and 180° operations write the per-pad settings in
 * HardwareSettings, save them and notify. Dispose ends the subscriptions and disposes every device
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.VM.ViewModelExtensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration
{
    public class SensorPlateConfigurationMirrorRotateVM : ViewModelBase, ISensorPlateConfigurationMirrorRotateVM, IDisposable
    {
        private readonly HardwareSettings _hardwareSettings;
        /// <summary>
        /// Holds every device flag subscription made in the constructor; Dispose releases them all
        /// together.
        /// </summary>
        private readonly CompositeDisposable _cd = new CompositeDisposable();
        private bool _isDisposed;
        private readonly IEnumerable<IForcePlateDevice> _forcePlates;
        internal readonly IEnumerable<IPressurePadDevice> PressurePads;

        public SensorPlateConfigurationMirrorRotateVM(HardwareSettings hardwareSettings, IEnumerable<IForcePlateDevice> forcePlates, IEnumerable<IPressurePadDevice> pressurePads, ISensorPlateVersionModel sensorPlateVersionModel)
        {
            if (sensorPlateVersionModel == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateVersionModel));
            }

            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            // Null collections become empty lists, so the later Any, All and foreach calls need no
            // null checks.
            _forcePlates = forcePlates ?? new List<IForcePlateDevice>();
            PressurePads = pressurePads ?? new List<IPressurePadDevice>();

            // The flag's value is ignored: any change of either flag on any device re-raises every
            // sensor-related notification.
            void UpdateAction(bool d)
            {
                UpdateSensorOptions();
            }

            foreach (var forcePlate in _forcePlates)
            {
                // WhenAnyValue also emits the current value when subscribed, so
                // UpdateSensorOptions already runs once per subscription during construction.
                _cd.Add(forcePlate.WhenAnyValue(v => v.IsEnabled).Subscribe(UpdateAction));
                _cd.Add(forcePlate.WhenAnyValue(v => v.IsConnected).Subscribe(UpdateAction));
            }

            foreach (var pressurePad in PressurePads)
            {
                _cd.Add(pressurePad.WhenAnyValue(v => v.IsEnabled).Subscribe(UpdateAction));
                _cd.Add(pressurePad.WhenAnyValue(v => v.IsConnected).Subscribe(UpdateAction));
            }

            var version = sensorPlateVersionModel.SensorPlateVersion.Latest();

            // The step is 90 when the version has no pressure pad, otherwise 180; with a pressure
            // pad present, each rotate command turns the force plates by 180.
            SupportedRotationDegrees = version.PressurePad == null ? 90 : 180;

            RotateEntireCwCommand = new DelegateCommand(RotateEntireCw);
            RotateEntireCcwCommand = new DelegateCommand(RotateEntireCcw);
            RotatePressureData180DegreesCommand = new DelegateCommand(RotatePressureData180Degrees);

            UpdateSensorOptions();
        }

        public int SupportedRotationDegrees { get; }

        public string RotationText
        {
            get
            {
                if (!_forcePlates.Any())
                {
                    // Without force plates the text is empty.
                    return "";
                }

                var rotation = string.Empty;
                // Each pass overwrites rotation, so only the last force plate's value is returned.
                foreach(var forcePlate in _forcePlates)
                {
                    var rotAmount = forcePlate.RotateCcw;

                    // Examples: RotateCcw 90 gives "90º CCW", 270 gives "90º CW" (360 - 270), and
                    // 0 or 180 are shown as they are.
                    if (rotAmount > 0 && rotAmount < 180)
                    {
                        rotation = $"{rotAmount}º CCW";
                    }
                    else if(rotAmount > 180)
                    {
                        rotation = $"{360 - rotAmount}º CW";
                    }
                    else
                    {
                        rotation = $"{rotAmount}º";
                    }
                }

                return rotation;
            }
        }

        /// <summary>
        /// A 180° turn is represented as flip and mirror both set, so this is true only when both
        /// getters are true.
        /// </summary>
        public bool IsPressureDataRotated180Degrees => IsPressureDataFlipped && IsPressureDataMirrored;

        public ICommand RotatePressureData180DegreesCommand { get; }

        public bool IsPressureDataFlipped
        {
            // True if any pad's settings has Flip set; pads whose settings lookup returns null
            // count as not flipped.
            get => PressurePads.Select(v => _hardwareSettings.GetPressurePadSettings(v.Identifier)).Any(deviceSettings => deviceSettings?.Flip == true);
            set
            {
                // Writes the same value to every pad that has settings. It then saves and notifies
                // both this flag and the combined 180° flag, which depends on it.
                foreach (var pressurePad in PressurePads)
                {
                    var pressurePadSettings = _hardwareSettings.GetPressurePadSettings(pressurePad.Identifier);
                    if (pressurePadSettings != null)
                    {
                        pressurePadSettings.Flip = value;
                    }
                }

                _hardwareSettings.Save();
                RaisePropertyChanged(() => IsPressureDataFlipped);
                RaisePropertyChanged(() => IsPressureDataRotated180Degrees);
            }
        }

        public bool IsPressureDataMirrored
        {
            // True if any pad's settings has Mirror set; pads without settings count as not
            // mirrored.
            get => PressurePads.Select(v => _hardwareSettings.GetPressurePadSettings(v.Identifier)).Any(deviceSettings => deviceSettings?.Mirror == true);
            set
            {
                // Applies the value to every pad with settings, then saves and notifies this flag
                // and the combined 180° flag.
                foreach (var pressurePad in PressurePads)
                {
                    var pressurePadSettings = _hardwareSettings.GetPressurePadSettings(pressurePad.Identifier);
                    if (pressurePadSettings != null)
                    {
                        pressurePadSettings.Mirror = value;
                    }
                }

                _hardwareSettings.Save();
                RaisePropertyChanged(() => IsPressureDataMirrored);
                RaisePropertyChanged(() => IsPressureDataRotated180Degrees);
            }
        }

        public bool IsForceSensorAvailable
        {
            get
            {
                // No force plates gives false; otherwise every plate must be both enabled and
                // connected, so one disconnected plate makes this false.
                if (_forcePlates.Count() != 0)
                {
                    return _forcePlates.All(forcePlate => forcePlate.IsEnabled && forcePlate.IsConnected);
                }
                return false;
            }
        }

        public bool IsPressureSensorAvailable
        {
            get
            {
                // Same rule as the force plates: false when the list is empty, else every pad must
                // be enabled and connected.
                if (PressurePads.Count() != 0)
                {
                    return PressurePads.All(pressurePad => pressurePad.IsEnabled && pressurePad.IsConnected);
                }
                return false;
            }
        }

        public bool IsNoSensorPlateAvailable
        {
            // True only when neither kind of sensor passes its availability check.
            get => !IsForceSensorAvailable && !IsPressureSensorAvailable;
        }

        public ICommand RotateEntireCwCommand { get; }

        public ICommand RotateEntireCcwCommand { get; }

        private void RotatePressureData180Degrees()
        {
            foreach (var pressurePad in PressurePads)
            {
                var pressurePadSettings = _hardwareSettings.GetPressurePadSettings(pressurePad.Identifier);
                if (pressurePadSettings != null)
                {
                    // Each pad's two flags are toggled on their own, so pads keep their own state;
                    // for example Flip true, Mirror false becomes Flip false, Mirror true.
                    pressurePadSettings.Flip = !pressurePadSettings.Flip;
                    pressurePadSettings.Mirror = !pressurePadSettings.Mirror;
                }
            }

            _hardwareSettings.Save();
            RaisePropertyChanged(() => IsPressureDataFlipped);
            RaisePropertyChanged(() => IsPressureDataMirrored);
            RaisePropertyChanged(() => IsPressureDataRotated180Degrees);
        }

        /// <summary>
        /// Runs at the end of construction and on every device flag change; subclasses may override
        /// it to raise more notifications.
        /// </summary>
        protected virtual void UpdateSensorOptions()
        {
            RaisePropertyChanged(() => IsForceSensorAvailable);
            RaisePropertyChanged(() => IsPressureSensorAvailable);
            RaisePropertyChanged(() => IsNoSensorPlateAvailable);
            RaisePropertyChanged(() => IsPressureDataFlipped);
            RaisePropertyChanged(() => IsPressureDataMirrored);
            RaisePropertyChanged(() => IsPressureDataRotated180Degrees);
        }

        private void RotateEntireCcw()
        {
            // With no force plates this does nothing, and RotationText is not raised again.
            if (!_forcePlates.Any())
            {
                return;
            }

            foreach (var forcePlate in _forcePlates)
            {
                // Counter-clockwise adds the step; with a step of 90, RotateCcw goes from 0 to 90,
                // shown as "90º CCW".
                forcePlate.RotateCcw += SupportedRotationDegrees;
            }

            RaisePropertyChanged(() => RotationText);
        }

        private void RotateEntireCw()
        {
            if (!_forcePlates.Any())
            {
                return;
            }

            foreach (var forcePlate in _forcePlates)
            {
                // Clockwise subtracts the step from each plate's RotateCcw.
                forcePlate.RotateCcw -= SupportedRotationDegrees;
            }

            RaisePropertyChanged(() => RotationText);
        }

        public void Dispose()
        {
            // A second call does nothing. The finally block marks the object disposed even if a
            // device's Dispose throws, so a later call does not try again.
            if (_isDisposed == false)
            {
                try
                {
                    _cd.Dispose();
                    foreach (var forcePlate in _forcePlates)
                    {
                        forcePlate.Dispose();
                    }
                    foreach (var pressurePad in PressurePads)
                    {
                        pressurePad.Dispose();
                    }
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }
    }
}
