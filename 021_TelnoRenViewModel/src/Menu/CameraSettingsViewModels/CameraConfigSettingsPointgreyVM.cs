/*
 * Holds the video device and source passed in for a Pointgrey camera settings entry, and owns a
 * CompositeDisposable that Dispose releases once.
 */
using System;
using System.Reactive.Disposables;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common.Core;
using MelraLin.Video.Core;
using MelraLin.Video.Halcon;
using MelraLin.Video.PvApi;
using MelraLin.Video.Spinnaker;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Spinnaker;
using TelnoRen.ViewModel.Services;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraConfigSettingsPointgreyVM : ViewModelBase, ICameraSettingsEntryPointGreyConfigVM, IDisposable
    {
        private readonly IVideoDevice _videoDevice;
        private readonly VideoSource _videoSource;

        public CameraConfigSettingsPointgreyVM(IVideoDevice videoDevice, VideoSource videoSource)
        {
            _videoDevice = videoDevice;
            _videoSource = videoSource;
        }

        private readonly CompositeDisposable _sub = new CompositeDisposable();
        private bool _isDisposed;


        public void Dispose()
        {
            // Repeated calls return here, so the composite is disposed at most once.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _sub.Dispose();
            }
            finally
            {
                // Set in finally so a throwing dispose still marks the object disposed and later
                // calls do nothing.
                _isDisposed = true;
            }
        }
    }
}
