/*
 * Exposes the device list and error stream of a CoreAudioDeviceModel that it creates and owns,
 * disposes that model at most once, and looks devices up by id in the current list.
 */
using System;
using System.Linq;
using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Win32.Audio;

namespace TelnoRen.Model.Audio
{
    public sealed class AudioDevicesModel : IAudioDevicesModel
    {
        private readonly IAudioDeviceModel _coreAudioDeviceModel;
        private bool _isDisposed;

        public AudioDevicesModel(ISchedulers schedulers)
        {
            _coreAudioDeviceModel = new CoreAudioDeviceModel(schedulers);

            AudioDevices = _coreAudioDeviceModel.Devices;
            Error = _coreAudioDeviceModel.Error;
        }

        
        public IObservableList<AudioDevice> AudioDevices { get; }
        public IObservable<Exception> Error { get; }
     


        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _coreAudioDeviceModel.Dispose();
            }
            finally
            {
                // The flag is set in finally, so even if the inner Dispose throws, a second call
                // returns at once and does not retry.
                _isDisposed = true;
            }
        }

        public AudioDevice GetDevice(string deviceId)
        {
            // Scans the current snapshot of items and returns the first whose Equals accepts the
            // id string, or the default value when none matches or the list is empty.
            return AudioDevices.Items.FirstOrDefault(a => a.Equals(deviceId));
        }
    }
}
