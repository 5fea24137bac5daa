/*
 * Backs the setup wizard's microphone page: it lists every audio device as a wizard entry, records
 * from whichever entry is selected, and lets the user assign the selected entry as the trigger
 * microphone or the lesson recording microphone. The two roles are kept on different devices, so
 * assigning one role to a device that holds the other clears the other role. Each command is
 * enabled only when a device is selected and that device does not already hold the role.
 */
using System.Windows.Input;
using TelnoRen.Collect.Audio;
using TelnoRen.Collect.Common;
using TelnoRen.Common;
using TelnoRen.Model.Audio;
using TelnoRen.Common.Commands;
using TelnoRen.Utilities.Audio;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.SetupWizard;

namespace TelnoRen.ViewModel.Wizards.SetupWizard
{
    public class SetupMicrophoneVM : ViewModelBase, ISetupMicrophoneVM
    {
        private readonly AudioDevicesModel _audioDevicesModel;

        private double _calibratedTriggerVolume;
        private IWizardAudioDeviceVM _lessonRecordingDevice;
        private ICommand _setAsLessonMicCommand;
        private ICommand _setAsTriggerMicCommand;
        private IWizardAudioDeviceVM _triggerDevice;

        public SetupMicrophoneVM(AudioDevicesModel audioDevicesModel)
        {
            _audioDevicesModel = audioDevicesModel;
            // The collection tracks AllAudioDevices, creating a WizardAudioDeviceVM per
            // AudioDevice and using the AudioDevice property to match entries back to their source
            // devices.
            AvailableDevices =
                new ThreadSafeObservableViewModelCollection<IWizardAudioDeviceVM, AudioDevice>(
                    _audioDevicesModel.AllAudioDevices, a => new WizardAudioDeviceVM(a), b => b.AudioDevice);
        }

        public ThreadSafeObservableCollection<IWizardAudioDeviceVM> AvailableDevices { get; private set; }

        public IWizardAudioDeviceVM TriggerDevice
        {
            get { return _triggerDevice; }
            set { SetValue(ref _triggerDevice, value); }
        }

        public IWizardAudioDeviceVM LessonRecordingDevice
        {
            get { return _lessonRecordingDevice; }
            set { SetValue(ref _lessonRecordingDevice, value); }
        }

        private readonly MicCaptureDirectSound _capture;
        private WizardAudioDeviceVM _selectedWizardAudioDevice;

        public IWizardAudioDeviceVM SelectedWizardAudioDevice
        {
            get { return _selectedWizardAudioDevice; }
            set
            {
                // Reselecting the same entry returns early, so its recording is not stopped and
                // restarted.
                if (value == _selectedWizardAudioDevice)
                {
                    return;
                }

                if (_selectedWizardAudioDevice != null)
                {
                    // Recording stops on the old entry before the new one is stored and started,
                    // so switching never leaves the previous entry recording.
                    _selectedWizardAudioDevice.StopRecording();
                }

                // The value is cast to the concrete WizardAudioDeviceVM, so assigning another
                // IWizardAudioDeviceVM implementation throws InvalidCastException; null passes the
                // cast.
                SetValue(ref _selectedWizardAudioDevice, (WizardAudioDeviceVM)value);
                if (_selectedWizardAudioDevice != null)
                {
                    _selectedWizardAudioDevice.Record();
                }
            }
        }

        public double CalibratedTriggerVolume
        {
            get { return _calibratedTriggerVolume; }
            set { SetValue(ref _calibratedTriggerVolume, value); }
        }

        public ICommand SetAsTriggerMicCommand
        {
            get
            {
                return _setAsTriggerMicCommand ??
                       (_setAsTriggerMicCommand = new DelegateCommand(SetAsTriggerMic, CanSetAsTriggerMic));
            }
        }

        public ICommand SetAsLessonMicCommand
        {
            get
            {
                return _setAsLessonMicCommand ??
                       (_setAsLessonMicCommand = new DelegateCommand(SetAsLessonMic, CanSetAsLessonMic));
            }
        }

        private bool CanSetAsLessonMic()
        {
            // Compares references: the command is disabled when nothing is selected or the
            // selected entry is already the lesson device.
            return SelectedWizardAudioDevice != null && LessonRecordingDevice != SelectedWizardAudioDevice;
        }

        private bool CanSetAsTriggerMic()
        {
            return SelectedWizardAudioDevice != null && TriggerDevice != SelectedWizardAudioDevice;
        }

        private void SetAsTriggerMic()
        {
            // Devices are matched by ID here, while the can-execute checks compare references.
            if (LessonRecordingDevice != null && SelectedWizardAudioDevice.ID == LessonRecordingDevice.ID)
            {
                LessonRecordingDevice = null;
            }

            TriggerDevice = SelectedWizardAudioDevice;
        }

        private void SetAsLessonMic()
        {
            // Clears the trigger role first when the same device holds it, so the selected device
            // ends up with only the lesson role.
            if (TriggerDevice != null && SelectedWizardAudioDevice.ID == TriggerDevice.ID)
            {
                TriggerDevice = null;
            }

            LessonRecordingDevice = SelectedWizardAudioDevice;
        }
    }
}
