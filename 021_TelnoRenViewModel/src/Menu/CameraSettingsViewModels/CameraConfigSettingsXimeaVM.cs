/*
 * Keeps the device and video source for the Ximea settings entry but exposes no settings of its
 * own. Dispose does no work except set the flag, and once the flag is set, further calls return
 * immediately.
 */
using MelraLin.Video.Core;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;
using System;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsXimeaVM : ViewModelBase, ICameraSettingsEntryXimeaConfigVM, IDisposable
    {
        private readonly IVideoDevice _videoDevice;
        private readonly VideoSource _videoSource;

        public CameraConfigSettingsXimeaVM(IVideoDevice videoDevice, VideoSource videoSource)
        {
            _videoDevice = videoDevice;
            _videoSource = videoSource;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            try
            {

            }
            finally
            {
                _isDisposed = true;
            }
        }

        private bool _isDisposed;
    }
}
