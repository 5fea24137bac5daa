/*
 * Live form of the pressure-and-stance entry, which adds the current phase stance as an optional
 * sample stream.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPressureAndStanceLive : IAnalysisEntryPressureAndStanceBase
{
	IObservable<Optional<IStanceSample>> CurrentPhaseStance { get; }
}
