/*
 * Asynchronously records a motion-capture analytics event for a take, with its stage and a
 * CollectStatusEnum outcome.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IAnalysisCollectAnalytics
{
    Task CollectMocapAsync(Take take, MotionCaptureStageEnum stage, CollectStatusEnum status);
}
