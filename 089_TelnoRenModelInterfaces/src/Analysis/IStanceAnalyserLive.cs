/*
 * Publishes the current stance and the current phase stance as optional streams, and is
 * disposable.
 */
using System;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IStanceAnalyserLive : IDisposable
{
    IObservable<Optional<IStanceSample>> CurrentStance { get; }
    IObservable<Optional<IStanceSample>> CurrentPhaseStance { get; }
}
