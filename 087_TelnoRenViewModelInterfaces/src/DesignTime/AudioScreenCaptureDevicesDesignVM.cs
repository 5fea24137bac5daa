/*
 * Supplies fixed sample data for an audio capture device picker, so a view can show it without
 * real hardware. The constructor fills a thread-safe collection with three sample devices,
 * preselects one of them, and turns on both the device list and the audio trigger flags. Every
 * member is a plain auto-property, so setting one raises no change notification.
 */
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces;
using System.Linq;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{

    public class AudioScreenCaptureDevicesDesignVM : IAudioScreenCaptureDevicesVM
    {
        public AudioScreenCaptureDevicesDesignVM()
        {
            var collection = new ThreadSafeObservableCollection<IAudioDeviceVM>();
            collection.Add(new AudioDeviceDesignVM("ID", "Test mic 1"));
            collection.Add(new AudioDeviceDesignVM("ID", "Test mic 2"));
            collection.Add(new AudioDeviceDesignVM("ID", "Test mic 3 (HD testasdasd)"));

            CaptureDevices = collection;
            // Skip(1).First() picks the second entry, "Test mic 2". It would throw if fewer than
            // two devices had been added above.
            SelectedDevice = CaptureDevices.Skip(1).First();

            IsAudioDevicesListEnabled = true;
            IsAudioTriggerEnabled = true;
        }

        #region IAudioScreenCaptureDevices Members

        public ThreadSafeObservableCollection<IAudioDeviceVM> CaptureDevices
        {
            get;
            private set;
        }

        public IAudioDeviceVM SelectedDevice
        {
            get;
            set;
        }

        public bool CanEnableAudioTrigger
        {
            get;
            private set;
        }

        public bool IsAudioDevicesListEnabled
        {
            get;
            set;
        }

        public bool IsAudioTriggerEnabled
        {
            get;
            set;
        }

        public ICommand ShowWindowAudioConfiguration
        {
            get;
            private set;
        }

        #endregion

  }
}
