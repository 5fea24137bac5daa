using MelraLin.Win32.Audio;

using ReactiveUI;


namespace TelnoRen.Model.ProgramSettings.Hardware {
    public class AudioScreenCaptureDeviceSettings : ReactiveObject {
        public AudioScreenCaptureDeviceSettings() {
            IsEnabled = true;
        }

        /// <summary>
        /// A plain auto-property, so unlike Device it raises no change notification.
        /// </summary>
        public bool IsEnabled { get; set; }

        private AudioDevice _device;

        public AudioDevice Device {
            get => _device;
            set => this.RaiseAndSetIfChanged(ref this._device, value);
        }
    }


    public class AudioTriggerDeviceSettings {
        public AudioTriggerDeviceSettings() {
            IsEnabled = true; // Always enable audio. You can change this with sound bars instead.
            TriggerPercent = DefaultTriggerValue;
        }

        /// <summary> The device ID </summary>
        /// <value> The device id </value>
        public string DeviceID { get; set; }

        public double TriggerPercent { get; set; }

        /// <summary>
        /// Always 0.75. The constructor copies it into TriggerPercent, and later changes to
        /// TriggerPercent leave it unchanged.
        /// </summary>
        public double DefaultTriggerValue {
            get => 0.75;
        }

        public bool IsEnabled { get; set; }
    }
}
