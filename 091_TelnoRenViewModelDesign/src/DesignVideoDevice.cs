/*
 * Acts as a video device at design time without touching hardware. It reports fixed frame counters
 * and rate and an optional fixed error, and each open, start, stop or restart call completes at
 * once. Equality and the hash code depend only on VideoSource, so two instances with the same
 * source compare equal.
 */
using System;
using System.Threading.Tasks;

using MelraLin.Video.Core;
using MelraLin.Utils.Types;

using ReactiveUI;
using System.Threading;

namespace TelnoRen.ViewModel.Design
{
    public class DesignVideoDevice : ReactiveObject, IVideoDevice, IVideoSourceConfigurator
    {
        public DesignVideoDevice(bool hasError = false)
        {
            // VideoError is created only when hasError is true; otherwise it stays null and
            // HasVideoError is false.
            HasVideoError = hasError;
            if (HasVideoError)
                VideoError = new DesignVideoError();
        }

        /// <summary>
        /// Compares the two sources with the static object.Equals, so no other device state takes
        /// part.
        /// </summary>
        public bool Equals(IVideoDevice other) => Equals(VideoSource, other?.VideoSource);
        /// <summary>
        /// Fixed display text, not computed from the frame counters.
        /// </summary>
        public string FramesPerSecond => "24,99";
        public uint FramesReceived => 100;
        public uint FramesDropped => 100;
        public bool IsBusy { get; set; }

        public IVideoError VideoError { get; }
        public bool HasVideoError { get; }
        public VideoSource VideoSource { get; set; }
        public bool IsOpen { get; set; }
        public bool IsBuffering { get; set; }

#pragma warning disable 67
        public event Action<object, IVideoError, IVideoSource> Error;
        public event Action<VideoSource> DeviceLost;
        public event Action<VideoSource> DeviceFoundAgain;
        public event Action<IVideoSource> UpdateTimer;
#pragma warning restore

        /// <summary>
        /// The device is its own configurator.
        /// </summary>
        public IVideoSourceConfigurator GetConfig() => this;

        public Task OpenAsync() => Task.CompletedTask;
        public Task CloseAsync() => Task.CompletedTask;
        public Task Restart(TimeSpan bufferingTime) => Task.CompletedTask;
        public Task StartAsync(TimeSpan bufferingTime, IMediaSinkConsumer videoSink) => Task.CompletedTask;
        public Task StopAsync() => Task.CompletedTask;
        public void SetVideoEncodingElement(IMediaSinkConsumer videoImageControl) { }
        /// <summary>
        /// Completes with a null frame set and never reads the token.
        /// </summary>
        public Task<IVideoFramesForInterval> StopWhenIntervalFull(TimeInterval captureInterval, CancellationToken cancellationToken) => Task.FromResult((IVideoFramesForInterval)null);

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps an object of a derived type from equalling this one
            // before the source comparison runs.
            if (obj.GetType() != GetType()) return false;
            return Equals((IVideoDevice)(DesignVideoDevice)obj);
        }

        /// <summary>
        /// Kept consistent with Equals: it hashes only the source and gives 0 when there is none.
        /// </summary>
        public override int GetHashCode() => VideoSource?.GetHashCode() ?? 0;

    }

}
