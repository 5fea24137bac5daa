/*
 * Publishes the current live stance as a stream of optional stance samples.
 */
using System;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ICurrentStanceAnalysisLive
{
    IObservable<Optional<IStanceSample>> CurrentStance { get; }
}
