/*
 * Maps the current shaft-fitting stage and three conditions to the next stage without keeping
 * state of its own, so callers can evaluate it again whenever the busy flag, the fitted shaft or
 * the bookmarks change.
 */
using System;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

namespace TelnoRen.Model.Analysis.Entries
{
    public static class ShaftFittingStageEvaluator
    {
        /// <summary>
        /// Pure stage-transition function: from current stage plus the three degradation
        /// triggers derive the new stage. Precedence is busy > shaft-set > bookmarks-cleared
        /// > keep.
        /// </summary>
        public static ShaftFittingStageEnum Evaluate(ShaftFittingStageEnum currentStage, bool bookmarksAreSet,
                                                     Optional<PelviRaShaftDescription> shaft, bool isBusy)
        {
            if (isBusy)
                return ShaftFittingStageEnum.Busy;
            if (shaft.HasValue)
                return ShaftFittingStageEnum.FittingFinished;
            if (!bookmarksAreSet)
                return ShaftFittingStageEnum.FirstRevolution;
            // With bookmarks set, no shaft and not busy, the three late stages are kept as they
            // are, and every other stage, FirstRevolution for example, moves to SecondRevolution.
            if (currentStage != ShaftFittingStageEnum.Recommendation &&
                currentStage != ShaftFittingStageEnum.Comparison &&
                currentStage != ShaftFittingStageEnum.Report)
                return ShaftFittingStageEnum.SecondRevolution;
            return currentStage;
        }
    }
}
