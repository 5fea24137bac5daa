/*
 * Turns a stream of pose frames into a steady, nullable focus rectangle while the zoom mode is
 * SubjectFocus, and mirrors person detection into a boolean property. Pose frames are paired with
 * the latest zoom mode, and only non-null poses in SubjectFocus mode reach the tracker. The
 * tracker's result decides whether the published rect is replaced, cleared or left unchanged. Each
 * SubjectFocus mode value also merges in a null that resets the tracker's history. Both
 * subscriptions run on the default scheduler and live in _cds until Dispose.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities;

#nullable disable

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Tracks subject focus (bounding box) for smooth zoom-follow behavior.
    /// Uses temporal state to filter outlier detections and keep the subject stable.
    /// </summary>
    public sealed class SubjectFocusModel : ISubjectFocusModel
    {
        private bool _isDisposed;

        private readonly DisposableGroup _cds = new();
        private readonly SubjectFocusTracker _tracker;
        /// <summary>
        /// Null means there is no focus rect to follow.
        /// </summary>
        private readonly ObservableProperty<FloatRect?> _subjectFocusRect = new(default);
        private readonly ObservableProperty<bool> _hasMocapData = new(false);

        public SubjectFocusModel(
            IObservable<PoseData> framePose,
            IObservable<bool> isPersonDetected,
            IObservable<VideoZoomModeEnum> zoomMode,
            ISchedulers schedulers,
            float padding = 0.2f)
        {
            ArgumentNullException.ThrowIfNull(framePose);
            ArgumentNullException.ThrowIfNull(isPersonDetected);
            ArgumentNullException.ThrowIfNull(zoomMode);
            ArgumentNullException.ThrowIfNull(schedulers);

            // Padding is a fraction of the detection's width and height, added on each side.
            _tracker = new SubjectFocusTracker(padding);

            // Track whether person is detected
            isPersonDetected
                .ObserveOn(schedulers.Default)
                .SubCatchLog(hasPerson => _hasMocapData.OnNext(hasPerson))
                .AddTo(_cds);

            // Emits one null per SubjectFocus mode value, and the handler treats that null as a
            // reset signal.
            var nonSubjectFocusPoses = zoomMode
                .Where(mode => mode == VideoZoomModeEnum.SubjectFocus)
                .Select<VideoZoomModeEnum, PoseData>(_ => null);

            // CombineLatest emits only after both streams have emitted once, and it re-sends the
            // last pose whenever the mode changes.
            var subjectFocusPoses = framePose
                .CombineLatest(zoomMode, (poseData, mode) => (poseData, mode))
                .Where(t => t.mode == VideoZoomModeEnum.SubjectFocus)
                .Select(t => t.poseData)
                .Where(poseData => poseData != null);

            // Process poses and track subject focus bounding box
            Observable.Merge(nonSubjectFocusPoses, subjectFocusPoses)
                .ObserveOn(schedulers.Default)
                .SubCatchLog(poseOrNull =>
                {
                    // Only the mode stream can produce null here, because null poses are filtered
                    // out above.
                    if (poseOrNull is null)
                    {
                        // Dropping the last accepted rect makes the next pose pass without an
                        // outlier check. The already published rect is not cleared.
                        _tracker.Reset();
                        return;
                    }

                    UpdateSubjectFocusRect(poseOrNull);
                })
                .AddTo(_cds);
        }

        public IObservableProperty<FloatRect?> SubjectFocusRect => _subjectFocusRect;

        public IObservableProperty<bool> HasMocapData => _hasMocapData;

        private void UpdateSubjectFocusRect(PoseData poseData)
        {
            var result = _tracker.Track(poseData);
            switch (result.Action)
            {
                case SubjectFocusAction.Focus:
                    _subjectFocusRect.OnNext(result.Rect);
                    break;
                case SubjectFocusAction.Clear:
                    // For FloatRect? the default is null, so the focus is removed.
                    _subjectFocusRect.OnNext(default);
                    break;
                // Hold: intentionally skip — keep last good rect
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing.
            if (_isDisposed) return;

            try
            {
                _cds?.Dispose();
                _subjectFocusRect?.Dispose();
                _hasMocapData?.Dispose();
            }
            finally
            {
                // Set in finally, so a Dispose that throws is not attempted again.
                _isDisposed = true;
            }
        }
    }
}
