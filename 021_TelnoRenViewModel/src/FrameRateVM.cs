/*
 * Exposes four capture statistics from a video frame-rate measurement as bindable properties:
 * device frames per second, received frames per second, frames received and frames dropped. Each
 * source stream goes through SampleResponsive with 50.ms() on the default scheduler. A Catch then
 * logs any error and completes the stream, and ToProperty delivers changes on the UI dispatcher
 * scheduler. The four pipelines share only the schedulers, and Dispose releases each helper's
 * subscription.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Provides information / statistics about the performance of a video capture device.
    /// </summary>
    public sealed class FrameRateVM : ReactiveObject, IFrameRateVM
    {
        #region Private Fields
        /// <summary>
        /// Until a source emits, each helper's Value is the type default: 0 for the counts and null
        /// for the rates.
        /// </summary>
        private readonly ObservableAsPropertyHelper<int> _framesDroppedProp;
        private readonly ObservableAsPropertyHelper<double?> _framesPerSecondReceivedProp;
        private readonly ObservableAsPropertyHelper<double?> _framesPerSecondDeviceProp;

        private readonly ObservableAsPropertyHelper<int> _framesReceivedProp;
        #endregion

        #region Constructors
        public FrameRateVM(IVideoFrameRateMeasurement videoDeviceFrameRate, ISchedulers schedulers)
        {
            ArgumentNullException.ThrowIfNull(schedulers);

            // Catch swaps a failing stream for an empty one. The error is logged once, and after
            // it the property stops updating and keeps its last value.
            _framesPerSecondDeviceProp =
                (
                    (videoDeviceFrameRate.FramesPerSecondDevice)
                    .SampleResponsive(50.ms(), schedulers.Default)
                        .Catch<double?, Exception>(e =>
                        {
                            Log.VM.Error(e, "Error when determining number of frames pr second");
                            return Observable.Empty<double?>();
                        })

                )
                .ToProperty(this, vm => vm.FramesPerSecondDevice, scheduler: schedulers.UiDispatcher);

            _framesPerSecondReceivedProp =
                (
                    (videoDeviceFrameRate.FramesPerSecondReceived)
                    .SampleResponsive(50.ms(), schedulers.Default)
                        .Catch<double?, Exception>(e =>
                        {
                            Log.VM.Error(e, "Error when determining number of frames pr second received");
                            return Observable.Empty<double?>();
                        })
                )
                .ToProperty(this, vm => vm.FramesPerSecondReceived, scheduler: schedulers.UiDispatcher);

            // The counts use the int form of Catch to match the stream's element type, unlike the
            // nullable rates above.
            _framesReceivedProp =
                (
                    (videoDeviceFrameRate.FramesReceived)
                    .SampleResponsive(50.ms(), schedulers.Default)
                        .Catch<int, Exception>(e =>
                        {
                            Log.VM.Error(e, "Error when determining frames received");
                            return Observable.Empty<int>();
                        })
                )
                .ToProperty(this, vm => vm.FramesReceived, scheduler: schedulers.UiDispatcher);

            _framesDroppedProp =
                (
                    (videoDeviceFrameRate.FramesDropped)
                    .SampleResponsive(50.ms(), schedulers.Default)
                        .Catch<int, Exception>(e =>
                        {
                            Log.VM.Error(e, "Error when determining number of frames dropped");
                            return Observable.Empty<int>();
                        })
                )
                .ToProperty(this, vm => vm.FramesDropped, scheduler: schedulers.UiDispatcher);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Each property reads its helper's latest value; the helpers raise PropertyChanged for
        /// these names on the UI dispatcher scheduler.
        /// </summary>
        public int FramesDropped => _framesDroppedProp.Value;
        public double? FramesPerSecondReceived => _framesPerSecondReceivedProp.Value;
        public double? FramesPerSecondDevice => _framesPerSecondDeviceProp.Value;
        public int FramesReceived => _framesReceivedProp.Value;
        #endregion

        #region IDisposable

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The finally flags the instance even if a helper throws, so later calls skip
            // disposal. Disposing a helper ends its subscription to the measurement stream.
            try
            {
                _framesPerSecondDeviceProp.Dispose();

                _framesPerSecondReceivedProp.Dispose();

                _framesReceivedProp.Dispose();

                _framesDroppedProp.Dispose();

            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion
    }
}
