/*
 * Wraps one audio device for a setup wizard page so its input level can be tested. Record starts a
 * DirectSound microphone capture whose value events are scaled into CurrentValue for binding.
 * StopRecording stops that capture, detaches the handler and disposes it.
 */
using System.Windows.Input;
using TelnoRen.Collect.Audio;
using TelnoRen.Common.Commands;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Audio;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.SetupWizard;
using MelraLin.Utils;

namespace TelnoRen.ViewModel.Wizards.SetupWizard
{
    public class WizardAudioDeviceVM : ViewModelBase, IWizardAudioDeviceVM
    {
        private MicCaptureDirectSound _capture;
        private double _currentValue;
        private ICommand _recordCommand;
        private ICommand _stopRecordordingCommand;

        public WizardAudioDeviceVM(AudioDevice audioDevice)
        {
            AudioDevice = audioDevice;
        }

        public AudioDevice AudioDevice { get; set; }

        public double CurrentValue
        {
            get
            {
                return _currentValue;
            }
            set
            {
                SetValue(ref _currentValue, value);
            }
        }

        public ICommand RecordCommand
        {
            get
            {
                return _recordCommand ?? (_recordCommand = new DelegateCommand(Record));
            }
        }

        public ICommand StopRecordingCommand
        {
            get
            {
                return _stopRecordordingCommand ?? (_stopRecordordingCommand = new DelegateCommand(StopRecording));
            }
        }

        public string Name
        {
            get
            {
                // Name and ID read straight from AudioDevice, so they throw a
                // NullReferenceException if the device was set to null.
                return AudioDevice.Name;
            }
        }

        public string ID
        {
            get
            {
                return AudioDevice.ID;
            }
        }

        private void CaptureAudioValueChanged(double obj)
        {
            // Scales the reported value by 100 for display: 0.42 becomes 42.
            CurrentValue = obj * 100;
        }

        public void Record()
        {
            // Calling Record again disposes the running capture and starts a fresh one on the same
            // device.
            if (_capture != null)
                DisposeUtils.Dispose(ref _capture);
            _capture = new MicCaptureDirectSound(AudioDevice);
            _capture.AudioValueChanged += CaptureAudioValueChanged;
            _capture.Start();
        }

        public void StopRecording()
        {
            // Nothing to stop unless Record was called first, since _capture is null otherwise.
            if (_capture == null)
                return;
            _capture.Stop();
            // The handler is detached after stopping, so no further values from this capture reach
            // CurrentValue.
            _capture.AudioValueChanged -= CaptureAudioValueChanged;
            DisposeUtils.Dispose(ref _capture);
        }
    }
}
