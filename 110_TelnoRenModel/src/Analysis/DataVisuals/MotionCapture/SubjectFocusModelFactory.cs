/*
 * Builds SubjectFocusModel instances that share the scheduler set given at construction, with
 * padding fixed at 0.2, so callers supply only the three input streams.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Factory for creating <see cref="SubjectFocusModel"/> instances.
    /// </summary>
    public sealed class SubjectFocusModelFactory : ISubjectFocusModelFactory
    {
        private readonly ISchedulers _schedulers;

        public SubjectFocusModelFactory(ISchedulers schedulers)
        {
            // A null scheduler fails here when the factory is built, not later on each Create.
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        }

        public ISubjectFocusModel Create(
            IObservable<PoseData> framePose,
            IObservable<bool> isPersonDetected,
            IObservable<VideoZoomModeEnum> zoomMode)
        {
            // Each call returns a new model with its own subscriptions, and the caller owns its
            // disposal.
            return new SubjectFocusModel(
                framePose,
                isPersonDetected,
                zoomMode,
                _schedulers,
                0.2f);
        }
    }
}
