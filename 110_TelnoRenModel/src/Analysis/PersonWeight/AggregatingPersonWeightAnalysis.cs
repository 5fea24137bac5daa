/*
 * Estimates a person's weight from a stream of force-plate sample batches. Batches are handled on
 * the default scheduler by DataReceived, which runs RunAnalysis once sample time has moved more
 * than 50 ms past the last analysed sample. Each run takes the mean and standard deviation of
 * vertical force over the buffered samples, appends the mean to a 30-entry history, and raises or
 * lowers a confidence counter depending on how steady the force was. When confidence reaches 30,
 * the history average is published on FinalPersonWeight, the stage becomes ExitSuccess and the
 * force subscription is disposed. Every stage change is forwarded to the user weight model, also
 * on the default scheduler.
 */
#region

using MelraLin.Collect;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MathNet.Numerics.Statistics;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using UnitsNet;
using static System.TimeSpan;

#endregion

namespace TelnoRen.Model.Analysis.PersonWeight;

public sealed class AggregatingPersonWeightAnalysis : IAggregatingPersonWeightAnalysis, IDisposable
{
    /// <summary>
    /// Minimum gap in sample time between analysis runs. It is also multiplied by
    /// ConfidenceThreshold to give the 1.5 s duration passed to the _samples queue.
    /// </summary>
    private readonly TimeSpan _intervalBetweenRuns = FromMilliseconds(50);
    private readonly MelraLin.Collect.ThreadSafeDurationRingQueue<ForceSample> _samples;
    /// <summary>
    /// Holds the per-run mean forces, up to ConfidenceThreshold entries. The published weight is
    /// the average of whatever this holds at finalisation.
    /// </summary>
    private readonly ThreadSafeRingQueue<double> _measuredPersonWeights;
    private readonly IDisposable? _forceDataSub;
    private readonly Subject<Mass> _finalPersonWeight = new();
    /// <summary>
    /// Measured from the moment the stage enters Weighing. If confidence has not reached the
    /// threshold within 10 s, the analysis resets.
    /// </summary>
    private readonly TimeSpan _maxDuration = FromSeconds(10);

    private readonly IDisposable? _stageSub;

    private readonly BehaviorSubject<double> _progress = new(0);
    private readonly BehaviorSubject<WeighingStageEnum> _stage = new(WeighingStageEnum.SteadyingEntry);
    private readonly IUserWeightModel _userWeightModel;
    /// <summary>
    /// Number of net steady runs needed before finalising. It also sets the history length and the
    /// sample buffer duration.
    /// </summary>
    private const int ConfidenceThreshold = 30;
    /// <summary>
    /// A run counts as steady when the standard deviation of buffered force, in kilograms-force, is
    /// below this value.
    /// </summary>
    private const double DeviationThreshold = 1.0;

    private TimeSpan _lastAnalyzedFrameTime;
    private TimeSpan _weighingStartedAt;
    private ForceSample? _lastAddedFrame;
    private bool _isDisposed;
    /// <summary>
    /// Goes up on each steady run and down on each unsteady run, but never below zero.
    /// </summary>
    private int _confidence;

    public AggregatingPersonWeightAnalysis(
        IObservable<IReadOnlyList<ForceSample>> forceDataObs,
        ISchedulers schedulers,
        IUserWeightModel userWeightModel
    )
    {
        _samples = new MelraLin.Collect.ThreadSafeDurationRingQueue<ForceSample>(_intervalBetweenRuns * ConfidenceThreshold);
        _measuredPersonWeights = new ThreadSafeRingQueue<double>(ConfidenceThreshold);
        _userWeightModel = userWeightModel;

        // Observing on the scheduler moves analysis off the producer's thread. RunAnalysis and the
        // fields it touches are then driven from that scheduler.
        _forceDataSub = forceDataObs
            .ObserveOn(schedulers.Default)
            .Subscribe(DataReceived);

        _stageSub = _stage.ObserveOn(schedulers.Default).Subscribe(HandleBodyWeightStageChange);
    }

    private void HandleBodyWeightStageChange(WeighingStageEnum weighingStageEnum)
    {
        _userWeightModel.WeightStageChanged(weighingStageEnum);
    }

    private void DataReceived(IEnumerable<ForceSample> data)
    {
        foreach (var analysisFrame in data)
        {
            _samples.Enqueue(analysisFrame);
            _lastAddedFrame = analysisFrame;

            // Throttles analysis by sample timestamps rather than wall-clock time. For example,
            // with the last analysis at 1.00 s, samples at 1.03 s and 1.05 s are only buffered,
            // and the sample at 1.06 s triggers a run. _lastAnalyzedFrameTime starts at zero, so
            // the first run happens on the first sample later than 50 ms.
            if (_lastAddedFrame.Time - _lastAnalyzedFrameTime <= _intervalBetweenRuns)
            {
                continue;
            }

            _lastAnalyzedFrameTime = _lastAddedFrame.Time;
            RunAnalysis();

            // After finalisation the rest of the batch is dropped, because the source subscription
            // has already been disposed.
            if (_stage.Value == WeighingStageEnum.ExitSuccess)
            {
                return;
            }
        }
    }

    private void RunAnalysis()
    {
        if (_stage.Value == WeighingStageEnum.Idle)
            _stage.OnNext(WeighingStageEnum.SteadyingEntry);

        var samples = _samples.PeekAll();
        var forces = new List<double>(samples.Count);
        for (var i = 0; i < samples.Count; i++)
        {
            forces.Add(samples[i].Fz.KilogramsForce);
        }

        // Uses the latest sample's force, not the buffered mean, to detect an empty or unloaded
        // plate. The reset happens only while Weighing, so a plate that is still empty in
        // SteadyingEntry simply keeps waiting.
        if (forces.IsNullOrEmpty() ||
            _lastAddedFrame!.Fz.KilogramsForce < PersonWeightConstants.MinimumPersonWeight.Kilograms)
        {
            if (_stage.Value == WeighingStageEnum.Weighing)
            {
                ResetAnalysis();
            }

            return;
        }

        // The first loaded run marks the start of weighing. Later runs check the 10 s limit
        // against that start time.
        if (_stage.Value == WeighingStageEnum.SteadyingEntry)
        {
            _weighingStartedAt = _lastAddedFrame.Time;
            _stage.OnNext(WeighingStageEnum.Weighing);
        }
        else if (_lastAddedFrame.Time - _weighingStartedAt > _maxDuration)
        {
            ResetAnalysis();
            return;
        }

        // Statistics cover every sample currently in the duration-bounded queue, not only those
        // since the last run.
        var (preliminaryMean, stDev) = forces.MeanStandardDeviation();

        _measuredPersonWeights.Enqueue(preliminaryMean);
        // Example: history values 70.2 and 70.4 give an averaged mass of 70.3 kg.
        var averagedMass = Mass.FromKilograms(_measuredPersonWeights.PeekAll().Average());

        UpdateProgress(stDev);
        if (_confidence >= ConfidenceThreshold)
        {
            Finalize(averagedMass);
        }
    }

    /// <summary>
    /// Publishes the weight before switching the stage to ExitSuccess, then stops receiving force
    /// data. Further runs happen only if DataReceived is still processing a batch.
    /// </summary>
    public void Finalize(Mass estimatedWeight)
    {
        Log.Analysis.Debug("Final weight: " + estimatedWeight);

        _finalPersonWeight.OnNext(estimatedWeight);
        _stage.OnNext(WeighingStageEnum.ExitSuccess);
        _forceDataSub!.Dispose();
    }

    /// <summary>
    /// Progress is published as confidence divided by the threshold. For example, 15 steady runs
    /// give 0.5 and 30 give 1.0.
    /// </summary>
    private void UpdateProgress(double standardDeviation)
    {
        if (standardDeviation < DeviationThreshold)
        {
            _confidence++;
            if (_confidence > _progress.Value)
            {
                _progress.OnNext((double)_confidence / ConfidenceThreshold);
            }
        }
        else
        {
            if (_confidence > 0)
            {
                _confidence--;
            }
        }
    }

    /// <summary>
    /// Clears both buffers and the confidence counter, and sets the stage back to SteadyingEntry.
    /// Resetting _lastAnalyzedFrameTime to zero lets the very next sample with a time above 50 ms
    /// trigger a run.
    /// </summary>
    private void ResetAnalysis()
    {
        Log.Analysis.Debug("Resetting person weight analysis");
        _stage.OnNext(WeighingStageEnum.SteadyingEntry);
        _samples.DequeueAll();
        _measuredPersonWeights.DequeueAll();
        _confidence = 0;
        _progress.OnNext(0);
        _lastAddedFrame = null;
        _lastAnalyzedFrameTime = default;
    }

    public IObservable<Mass> FinalPersonWeight => _finalPersonWeight;
    public IObservable<double> Progress => _progress;
    public IObservable<WeighingStageEnum> WeighingStage => _stage;

    /// <summary>
    /// Disposing the subjects completes nothing further for subscribers. The flag makes repeated
    /// calls harmless.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _forceDataSub?.Dispose();
            _finalPersonWeight.Dispose();
            _progress.Dispose();
            _stage.Dispose();
            _stageSub?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
