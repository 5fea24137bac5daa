/*
 * Forwards force-plate sample batches from a wrapped buffer to this class's subscribers, rotating
 * each batch by 180 degrees first whenever the callback reports a left-handed subject. The
 * constructor subscribes to the buffer and Dispose unsubscribes.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using UnitsNet.Extensions.NumberToAngle;

namespace TelnoRen.Model.Analysis
{
    public class ForcePlateDataBufferFiltered : IDisposable
    {
        private readonly IForcePlateDataBuffer _forcePlateDataRingBuffer;
        /// <summary>
        /// Queried on every incoming batch, so a handedness change applies from the next batch
        /// onward.
        /// </summary>
        private readonly Func<bool> _isSubjectLeftHanded;

        private bool _isDisposed;

        public ForcePlateDataBufferFiltered(IForcePlateDataBuffer forcePlateDataRingBuffer, Func<bool> isSubjectLeftHanded)
        {
            _forcePlateDataRingBuffer = forcePlateDataRingBuffer ?? throw new ArgumentNullException(nameof(forcePlateDataRingBuffer));
            _isSubjectLeftHanded = isSubjectLeftHanded ?? throw new ArgumentNullException(nameof(isSubjectLeftHanded));

            _forcePlateDataRingBuffer.DataReceived += OnDataReceived;
        }

        public event Action<ForceSampleV2List> DataReceived;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _forcePlateDataRingBuffer.DataReceived -= OnDataReceived;
            }
            finally
            {
                // Set in finally so that, even if unsubscribing throws, later Dispose calls return
                // early.
                _isDisposed = true;
            }
        }

        private void OnDataReceived(ForceSampleV2List forceDataV2)
        {
            if (_isSubjectLeftHanded())
            {
                // Right-handed batches skip this and pass through as received.
                forceDataV2 = ForcePlateHelper.Rotate(forceDataV2, 180.Degrees());
            }
            // With no subscribers, the batch is dropped.
            DataReceived?.Invoke(forceDataV2);
        }
    }
}
