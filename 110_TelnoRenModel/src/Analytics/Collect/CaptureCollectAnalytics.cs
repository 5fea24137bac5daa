/*
 * Times a capture session and reports it to Firebase as a "capture" event. The stopwatch starts
 * when the object is built and stops when CollectAsync is called, so the reported duration spans
 * construction to report. It is sent with the status, the activity description and the enabled
 * capture sources.
 */
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.DomainModel.Core;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using System.Diagnostics;

namespace TelnoRen.Model.Analytics.Collect
{
    public sealed class CaptureCollectAnalytics : ICaptureCollectAnalytics, IDisposable
    {
        private readonly IFirebaseAnalytics _firebaseAnalytics;
        private readonly Stopwatch _duration;
        private bool _isDisposed;

        public CaptureCollectAnalytics(IFirebaseAnalytics firebaseAnalytics)
        {
            _firebaseAnalytics = firebaseAnalytics;

            _duration = new Stopwatch();
            _duration.Start();
        }

        public Task CollectAsync(IActiveCaptureModel activeCaptureModel, ActivityEnum activityValue, CollectStatusEnum status)
        {
            // Stop does not reset the stopwatch, so a second call reports the same elapsed time as
            // the first.
            _duration.Stop();

            return _firebaseAnalytics.CollectSafeAsync("capture", analytics =>
            {
                // Only enabled sources are listed. The query is lazy and runs when the parameter
                // list is built below, each source becoming "DeviceType: Name".
                var sources = activeCaptureModel.CaptureModel.CaptureSources.Items.Where(w => w.IsEnabled);
                var activityDescription = ActivityDescription.Activities[activityValue].Description;

                return analytics.AddEvent("capture", details =>
                {
                    details
                        .WithParam("capture_status", status.GetDescription())
                        .WithParam("capture_activity", activityDescription)
                        .WithParam("capture_duration", _duration.Elapsed.TotalSeconds)
                        .WithParam("capture_source", sources.Select(source => $"{source.DeviceType}: {source.Name}").ToList());
                }).CollectAsync();
            });
        }
        
        public void Dispose()
        {
            // Repeated Dispose calls return early. The flag is set in finally, so it is set even
            // if Stop throws.
            if (_isDisposed)
            {
                return;
            }
            
            try
            {
                _duration.Stop();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
