/*
 * Keeps a data box's rotational force figures in step with the swing analysis shown in one
 * viewport. The constructor subscribes to take-analysis changes and loads the current non-synced
 * analysis. Every assignment to SwingAnalysis, from either path, reruns UpdateAnalysis. That
 * method derives, from the spin-kick vector, the peak and minimum forces, the larger of their
 * magnitudes, the peak's timing, a force-to-weight factor and the chart data. Dispose removes the
 * event handler, so the model's event no longer reaches this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Utilities.Math;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    internal class DataBoxRotationalForceVM : BaseDataBoxVM, IDataBoxRotationalForceVM
    {
        private readonly ViewPort _viewPort;
        private readonly AnalysisModel _analysisModel;
        private readonly CaptureSettings _captureSettings;

        private RotationalForceVisualData _rotationalData;
        private TimeSpan _maxForceTiming;
        private double _maxAbsoluteForce;
        private double _maxForce;
        private double _minForce;
        private double _forceFactor;
        private SwingAnalysis _swingAnalysis;

        public DataBoxRotationalForceVM(ViewPort viewPort, AnalysisModel analysisModel, CaptureSettings captureSettings)
        {
            _viewPort = viewPort;
            _analysisModel = analysisModel;
            _captureSettings = captureSettings;

            // The handler is attached before the first analysis is loaded, and the model's event
            // keeps this view model reachable until Dispose detaches it.
            _analysisModel.WorkAnalysis.TakeAnalysisChanged += HandleTakeAnalysisChanged;
            SwingAnalysis = analysisModel.WorkAnalysis.GetNonSyncedAnalysis(viewPort);
        }

        public override void Dispose()
        {
            _analysisModel.WorkAnalysis.TakeAnalysisChanged -= HandleTakeAnalysisChanged;
        }

        private void HandleTakeAnalysisChanged(ViewPort viewport, SwingAnalysis analysis)
        {
            // Changes for other viewports are ignored; only the viewport this box was built for
            // replaces the analysis.
            if (viewport == _viewPort)
                SwingAnalysis = analysis;
        }

        public SwingAnalysis SwingAnalysis
        {
            get
            {
                return _swingAnalysis;
            }
            set
            {
                _swingAnalysis = value;
                // Even an identical or null analysis reruns UpdateAnalysis; a null one returns
                // early and leaves all previous figures and chart data in place.
                UpdateAnalysis();
            }
        }

        public override bool HasHelp
        {
            get
            {
                return true;
            }
        }

        private void UpdateAnalysis()
        {
            if (SwingAnalysis == null)
                return;
            // Without spin-kick data the figures fall back to zero, so switching to such an
            // analysis shows zeros rather than the previous swing's values.
            double maxAbsoluteForce = 0, maxForce = 0, minForce = 0;
            var maxForceTiming = TimeSpan.Zero;
            if (SwingAnalysis.DataView != null && SwingAnalysis.DataView.SpinKick != null)
                GetStatistics(SwingAnalysis.DataView.SpinKick.SpinKick, out maxAbsoluteForce, out maxForce, out minForce, out maxForceTiming);
            MaxAbsoluteForce = maxAbsoluteForce;
            MaxForce = maxForce;
            MinForce = minForce;
            MaxForceTiming = maxForceTiming;

            // Both operands are floored at 1 before dividing, which keeps a zero weight from
            // dividing by zero, and the result is rounded to two decimals. A peak of 850 over a
            // weight of 85 gives 10, and a peak of 0.4 with weight 0 gives 1 / 1 = 1.
            ForceFactor = Math.Round(Math.Max(1, MaxForce) / Math.Max(1, SwingAnalysis.PersonWeight), 2);

            if (SwingAnalysis.DataView != null && SwingAnalysis.DataView.SpinKick != null)
            {
                DataVector spinKickData = SwingAnalysis.DataView.SpinKick.SpinKick;
                // Chart sample times are shifted by the viewport's video sync offset, whereas
                // MaxForceTiming is instead shifted back by the pre-impact duration in
                // GetStatistics.
                TimeSpan videoSyncOffset = _analysisModel.WorkAnalysis.GetVideoSyncOffset(_viewPort);
                List<RotationalForceInputSample> inputSamples = ToInputSamples(spinKickData, videoSyncOffset);
                RotationalData = new RotationalForceVisualData(inputSamples, SwingAnalysis.TakeAwayPhase,
                                                               SwingAnalysis.DownSwingPhase, SwingAnalysis.FollowThroughPhase,
                                                               SwingAnalysis.PersonWeight);
            }
            else
                RotationalData = null;

        }

        public RotationalForceVisualData RotationalData
        {
            get
            {
                return _rotationalData;
            }
            private set
            {
                SetValue(ref _rotationalData, value);
            }
        }

        /// <summary>
        /// Builds a new list with each sample's time moved by the offset and its value unchanged: a
        /// sample at 1.20 s with an offset of 0.05 s becomes 1.25 s.
        /// </summary>
        private static List<RotationalForceInputSample> ToInputSamples(IEnumerable<DataInfo> spinKickData, TimeSpan offset)
        {
            return spinKickData.Select(s => new RotationalForceInputSample { Time = s.Time + offset, Value = s.Value }).ToList();
        }

        /// <summary>
        /// Single pass that needs at least one sample, because the first element seeds every
        /// result. A value above the running maximum updates the maximum and its time, and any
        /// other value is tried against the minimum. maxAbsForce is the larger magnitude of the two
        /// extremes, so max 300 and min -450 give 450. The peak time is then made relative to
        /// impact: a peak at 2.3 s with 2 s captured before impact yields 0.3 s.
        /// </summary>
        private void GetStatistics(DataVector spinKickData, out double maxAbsForce, out double maxForce, out double minForce, out TimeSpan maxForceTiming)
        {
            var maxForceSample = spinKickData.First();
            maxForceTiming = maxForceSample.Time;
            maxForce = minForce = spinKickData.First().Value;
            // Every sample, including the last, is examined.
            for (int i = 0; i < spinKickData.Count; i++)
                if (spinKickData[i].Value > maxForce)
                {
                    maxForce = spinKickData[i].Value;
                    maxForceTiming = spinKickData[i].Time;
                }
                else
                    minForce = Math.Min(minForce, spinKickData[i].Value);
            maxAbsForce = Math.Max(Math.Abs(maxForce), Math.Abs(minForce));
            maxForceTiming = maxForceTiming - _captureSettings.TakeDurationBeforeImpact;
        }

        public override DataBoxType Type
        {
            get
            {
                return DataBoxType.SpineKick;
            }
        }

        public override bool IsLiveCompatible
        {
            get
            {
                return true;
            }
        }

        public override bool IsPlaybackCompatible
        {
            get
            {
                return false;
            }
        }

        public TimeSpan MaxForceTiming
        {
            get
            {
                return _maxForceTiming;
            }
            private set
            {
                SetValue(ref _maxForceTiming, value);
            }
        }

        public double MaxAbsoluteForce
        {
            get
            {
                return _maxAbsoluteForce;
            }
            private set
            {
                SetValue(ref _maxAbsoluteForce, value);
            }
        }

        public double MaxForce
        {
            get
            {
                return _maxForce;
            }
            private set
            {
                SetValue(ref _maxForce, value);
            }
        }

        public double MinForce
        {
            get
            {
                return _minForce;
            }
            private set
            {
                SetValue(ref _minForce, value);
            }
        }

        public double ForceFactor
        {
            get
            {
                return _forceFactor;
            }
            private set
            {
                SetValue(ref _forceFactor, value);
            }
        }
    }
}
