/*
 * Wraps an audio trigger model as a capture source that produces no take data and only passes
 * trigger times on. The constructor subscribes to AudioTriggered, and the handler raises Trigger
 * with the reported time. StartBuffering starts the audio trigger only when settings allow it.
 * StopBuffering always stops it. Dispose removes the subscription once and then disposes the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace TelnoRen.Model.Capture
{
    public class CaptureModelSourceDeviceAudio : CaptureModelSourceBase, ITriggerSource
    {
        private readonly IAudioTriggerModel _audioTrigger;

        private readonly HardwareSettings _hardwareSettings;

        private bool _isDisposed;

        public CaptureModelSourceDeviceAudio(IAudioTriggerModel audioTrigger, HardwareSettings hardwareSettings):
            base("Microphone Trigger")
        {
            _audioTrigger = audioTrigger ?? throw new ArgumentNullException(nameof(audioTrigger));
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            // Dispose removes this subscription; until then the audio trigger model holds a
            // reference to this object.
            _audioTrigger.AudioTriggered += HandleAudioTriggered;
        }

        public event Action<TimeSpan> Trigger;

        public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval)
        {
            return Enumerable.Empty<ITakeDataCaptureSource>();
        }

        public override void Dispose()
        {
            // Repeated Dispose calls return here, so unsubscribing and base disposal happen only
            // once.
            if (_isDisposed)
            {
                return;
            }

            // The finally block still disposes the base and sets the flag if unsubscribing throws.
            try
            {
                _audioTrigger.AudioTriggered -= HandleAudioTriggered;
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        public override Task StartBuffering(CancellationToken ct = default)
        {
            if (_isDisposed)
            {
                return Task.CompletedTask;
            }

            // Both conditions must hold. If the device is enabled but DeviceID is null, the
            // trigger is not started, but base buffering still begins.
            if (_hardwareSettings.AudioTriggerDevice.IsEnabled && _hardwareSettings.AudioTriggerDevice.DeviceID != null)
            {
                _audioTrigger.Start();
            }

            return base.StartBuffering(ct);
        }

        public override Task StopBuffering()
        {
            // Stop is called even when StartBuffering skipped Start.
            _audioTrigger.Stop();
            return base.StopBuffering();
        }

        private void HandleAudioTriggered(double arg1, TimeSpan time)
        {
            Trigger?.Invoke(time);
        }

        /// <summary>
        /// This checks the trigger model's AudioDevice, while StartBuffering checks the settings'
        /// DeviceID.
        /// </summary>
        public override bool IsEnabled => _hardwareSettings.AudioTriggerDevice.IsEnabled &&
                                          !(_audioTrigger.AudioDevice is null);
    }
}
