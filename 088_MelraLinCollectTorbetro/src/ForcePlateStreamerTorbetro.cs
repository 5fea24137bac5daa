/*
 * Streams force plate samples from the Torbetro SDK and hands them out in batches. Start fires the
 * state machine, and entering Measuring subscribes to the SDK stream. Events are buffered over 50
 * ms windows, and each matching event is appended as a sample to a shared list. Read swaps that
 * list for an empty one under the same lock and returns what had gathered. Disposing the handle
 * returned by Start leaves Measuring and disposes the subscription, while Initialize only walks
 * the machine to Stopped.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Collect.Torbetro.Wrappers;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using Stateless;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToFrequency;
using UnitsNet.Units;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;
using ForcePlateDataChannels = MelraLin.Collect.Core.ForcePlate.ForcePlateDataChannels;

namespace MelraLin.Collect.Torbetro
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Utils.Rx;

    /// <summary>
    /// A force plate which communicates with Torbetro software.
    /// </summary>
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Resources will be automatically reclaimed.")]
    public sealed partial class ForcePlateStreamerTorbetro : IForcePlateStreamer
    {
        /// <summary>
        /// Channel names requested from the SDK on start; incoming events are kept by comparing
        /// their value count with DesiredChannelIndices, not with this array.
        /// </summary>
        private static readonly string[] DesiredChannelLayout = ["fx", "fy", "fz", "mx", "my", "mz"];

        private static readonly IReadOnlyList<int> DesiredChannelIndices =
            ForcePlateDataChannels.V2Indices.AllChannels;

        private static readonly IReadOnlyList<int> DesiredChannelIndicesLookup =
            ForcePlateDataChannels.V2Indices.AllChannelsLookup;

        private static readonly Frequency SampleRate = 1000.Hertz();
        private readonly TorbetroSdkWrapper _torbetroSdk;
        private readonly TimeSpan BufferingTime = 50.ms(); // Buffer for this much time when reading device data

        private readonly ISchedulers _schedulers;

        private readonly DisposableGroup _cd = new DisposableGroup();
        private bool _isDisposed;

        // Stateless state machine
        private readonly StateMachine<ForcePlateDeviceState, ForcePlateDeviceStateTrigger>
            _state;

        private IDisposable _startScope;
        /// <summary>
        /// Current batch of samples, guarded by _syncRoot; it is replaced rather than cleared, so a
        /// list already returned by Read gets no later writes.
        /// </summary>
        private List<RawForceSample> _samples = [];

        private readonly Lock _syncRoot = new Lock();

        public ForcePlateStreamerTorbetro(ForcePlateIdentifier identifier, ForcePlateAddress address,
            TorbetroSdkWrapper torbetroSdk, ISchedulers schedulers)
        {
            Address = address;
            Identifier = identifier;
            _torbetroSdk = torbetroSdk;
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

            _state =
                new StateMachine<ForcePlateDeviceState, ForcePlateDeviceStateTrigger>(
                    ForcePlateDeviceState.Uninitialized);

            SetupStateMachine(_state);
        }

        public ForcePlateDataVersion DataVersion => ForcePlateDataVersion.V2;
        public ForcePlateIdentifier Identifier { get; }

        public ForcePlateAddress Address { get; }

        public bool Measuring => _state.IsInState(ForcePlateDeviceState.Measuring);

        /// <summary>
        /// True once initialized (Stopped or Measuring); Initialize is only allowed otherwise.
        /// </summary>
        public bool Ready => _state.State is ForcePlateDeviceState.Stopped or ForcePlateDeviceState.Measuring;

        public ZeroLevelMethod ZeroLevelMethod => ZeroLevelMethod.Normal;

        /// <summary>
        /// _isDisposed is set in finally, so a second call returns at once even if the first one
        /// threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _startScope?.Dispose();
                _cd.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public void Initialize()
        {
            _state.Fire(ForcePlateDeviceStateTrigger.Initialize);
        }

        /// <summary>
        /// Returns an empty list when not measuring or when an exception is caught. It returns null
        /// when measuring but no sample has arrived since the last read, and the gathered batch
        /// otherwise.
        /// </summary>
        public RawForceSampleList Read(TimeSpan timeout)
        {
            if (!_state.IsInState(ForcePlateDeviceState.Measuring))
            {
                return new RawForceSampleList(DataVersion, Identifier,
                    Array.Empty<RawForceSample>());
            }

            try
            {
                using var context = _syncRoot.EnterScope();

                var currentSampleList = _samples;

                if (currentSampleList.Count == 0)
                {
                    return null;
                }

                // Swapping in a fresh list lets the old one be returned after the lock is released
                // while new samples go to the new list.
                _samples = CreateNewSamplesList();

                return new RawForceSampleList(DataVersion, Identifier,
                    currentSampleList);
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Error occurred.");
                return new RawForceSampleList(DataVersion, Identifier,
                    Array.Empty<RawForceSample>());
            }
        }

        private static List<RawForceSample> CreateNewSamplesList() => new List<RawForceSample>();

        /// <summary>
        /// Called with each 50 ms buffer window; an empty window returns before taking the lock.
        /// </summary>
        private void ProcessAndStoreData(IList<DataEventForDevice> data)
        {
            if (data.Count == 0)
            {
                return;
            }

            using var context = _syncRoot.EnterScope();

            var sampleList = _samples;

            foreach (var eventForDevice in data)
            {
                // Events whose value count differs from the channel index count are dropped; for
                // example, with six indices a five-value event is skipped.
                if (eventForDevice.DataForDevice.Count != DesiredChannelIndices.Count)
                    continue;

                var sample = new RawForceSample(DesiredChannelIndices, DesiredChannelIndicesLookup,
                    eventForDevice.DataForDevice,
                    eventForDevice.FrameTime);

                sampleList.Add(sample);
            }
        }

        #region State Machine

        public IDisposable Start()
        {
            _state.Fire(ForcePlateDeviceStateTrigger.StartMeasuring);
            // Stopping is tied to disposing the returned handle; Rx's Disposable.Create runs Stop
            // at most once per handle.
            return Disposable.Create(Stop);
        }

        private void Stop()
        {
            _state.Fire(ForcePlateDeviceStateTrigger.StopMeasuring);
        }

        private void DoInitialize()
        {
            _state.Fire(ForcePlateDeviceStateTrigger.Initialized);
        }

        private void DoStart()
        {
            try
            {
                using var context = _syncRoot.EnterScope();
                // Reset under the lock so a new measurement does not return samples left from the
                // previous one.
                _samples = CreateNewSamplesList();

                // The subscription is kept in _startScope, which DoStop disposes on leaving
                // Measuring and Dispose releases as well.
                _startScope = _torbetroSdk.Start(Identifier, DesiredChannelLayout)
                    .Buffer(BufferingTime, _schedulers.Default)
                    .Subscribe(ProcessAndStoreData);

                Log.Collect.Debug("Started Torbetro device.");
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Error starting Torbetro device.");
                // Fires FatalError so a failed start ends in the FatalError state, from which
                // StartMeasuring or Initialize may be tried again.
                _state.Fire(ForcePlateDeviceStateTrigger.FatalError);
            }
        }

        private void DoStop()
        {
            try
            {
                _startScope?.Dispose();
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Error stopping Torbetro device.");
                _state.Fire(ForcePlateDeviceStateTrigger.FatalError);
            }
        }

        #endregion
    }
}
