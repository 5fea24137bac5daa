/*
 * Routes video-source requests to the registered hardware systems that support the identifier's
 * source type. CheckIsAvailable looks across every system's Types; CreateVideoSource and
 * UpdateVideoSourceAsync both use GetMatchingHardwareSystems to pick candidates and then call each
 * one's video connectivity service. Dispose releases the shared subscription container once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg.Direct;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video
{
    public sealed class DeviceConnectivityVideo : DeviceConnectivityBase<VideoSourceType, VideoSourceIdentifier, IVideoSourceStreamer>, IDeviceConnectivityVideo
    {
        private readonly CompositeDisposable _subs;
        private bool _isDisposed;

        public IObservableList<VideoError> Errors { get; }
        public IObservableList<VideoError> Warnings { get; }

        /// <summary>
        /// True when at least one hardware system lists vs among its Types; with no systems the
        /// flattened sequence is empty and the result is false.
        /// </summary>
        public bool CheckIsAvailable(VideoSourceType vs)
        {
            return HardwareSystems.Items.SelectMany(v => v.Types).Contains(vs);
        }

        public VideoSource CreateVideoSource(VideoSourceIdentifier id)
        {
            // Candidates are tried in list order and the first non-null source wins, so a later
            // system is asked only if earlier ones return null.
            foreach (var hwsv1 in GetMatchingHardwareSystems(id))
            {
                var hwsv = (IHardwareSystemVideo)hwsv1;
                
                var result = ((IHardwareSystemConnectivityServiceVideo)hwsv.ConnectivityService).CreateVideoSource(id);
                if (result != null)
                {
                    return result;
                }
            }

            // Reached when no system matches the type or every matching service returned null.
            throw new NotSupportedException();
        }

        public override void Dispose()
        {
            // Repeat calls do nothing; the finally block marks the object disposed even if
            // disposing the subscriptions throws.
            if (_isDisposed)
                return;

            try
            {
                _subs.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public async Task UpdateVideoSourceAsync(VideoSource videoSource)
        {
            var matching = GetMatchingHardwareSystems((VideoSourceIdentifier)videoSource);
            // Each matching service is awaited in turn, so updates run one after another, never in
            // parallel; with no matches the task completes without doing anything.
            foreach (var hws in matching)
            {
                await ((IHardwareSystemConnectivityServiceVideo)hws.ConnectivityService).UpdateVideoSourceAsync(videoSource, false);
            }
        }

        private ICollection<IHardwareSystemVideo> GetMatchingHardwareSystems(VideoSourceIdentifier id)
        {
            // ToList takes a snapshot at call time, so the callers' loops are not affected by
            // later changes to HardwareSystems; OfType drops systems that are not video systems,
            // which is why the cast in CreateVideoSource succeeds.
            return HardwareSystems.Items
                .Where(v => v.Types.Contains(id.Type))
                .OfType<IHardwareSystemVideo>()
                .ToList();
        }
    }
}
