/*
 * Reports license state to Google Analytics. Construction subscribes to the license service's
 * change and remote-check events and sends the current trial flag at once. Remote-check events
 * drive one tracked operation held in `_licenseVerify`: Start opens it, Valid ends it as Ok, and
 * NotFound, Offline and Acknowledge fail it with the event name. Dispose unsubscribes both
 * handlers and disposes any operation still pending.
 */
using System;
using TelnoRen.Licensing;
using TelnoRen.Utilities.WPF;

namespace TelnoRen.Model.Analytics
{
    public sealed class TrackLicenseChangesInGoogleAnalytics : IDisposable
    {
        private readonly IGoogleAnalyticsService _googleAnalytics;
        private readonly LicenseService _licensingService;
        /// <summary>
        /// Set on Start and cleared by every other event, so it is non-null only while a remote
        /// check is in progress.
        /// </summary>
        private OperationTracker? _licenseVerify;
        private bool _isDisposed;

        public TrackLicenseChangesInGoogleAnalytics(LicenseService licensingService, IGoogleAnalyticsService googleAnalytics)
        {
            _licensingService = licensingService ?? throw new ArgumentNullException(nameof(licensingService));
            _googleAnalytics = googleAnalytics ?? throw new ArgumentNullException(nameof(googleAnalytics));
            licensingService.LicenseChanged += OnLicenseChanged;
            licensingService.RemoteCheckEvent += OnRemoteCheckEvent;
            // Pushes the current trial flag right away, without waiting for the first
            // LicenseChanged event.
            OnLicenseChanged();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The finally block marks the object disposed even if unsubscribing throws, so a
            // second Dispose returns early.
            try
            {
                _licensingService.LicenseChanged -= OnLicenseChanged;
                _licensingService.RemoteCheckEvent -= OnRemoteCheckEvent;
                _licenseVerify?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void OnRemoteCheckEvent(LicenseService.RemoteCheckEventType eventType)
        {
            switch (eventType)
            {
                case LicenseService.RemoteCheckEventType.Start: 
                    _licenseVerify = _googleAnalytics.Operations.LicenseVerify();
                    break;
                case LicenseService.RemoteCheckEventType.Valid:
                    _licenseVerify?.Ok();
                    _licenseVerify = null;
                    break;
                case LicenseService.RemoteCheckEventType.NotFound:
                case LicenseService.RemoteCheckEventType.Offline:
                case LicenseService.RemoteCheckEventType.Acknowledge:
                    _licenseVerify?.Fail(eventType.ToString());
                    _licenseVerify = null;
                    break;
                // Unknown event values are logged, and the pending operation is dropped without
                // reporting Ok or Fail.
                default:
                    MotionCatalyst.Logging.Log.App.Error($"Not implemented: {eventType}");
                    _licenseVerify = null;
                    break;
            }
        }

        private void OnLicenseChanged()
        {
            var remoteCheckResponse = _licensingService.RemoteCheckResponse;

            // Until a remote check has answered there is no response, and the trial flag is left
            // as it was.
            if (remoteCheckResponse is not null)
            {
                _googleAnalytics.SetIsTrialLicense(remoteCheckResponse.License.IsTrial);
            }
        }
    }
}
