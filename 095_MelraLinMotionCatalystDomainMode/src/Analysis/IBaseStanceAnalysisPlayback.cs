/*
 * Exposes a disposable stream of base stances; each value either carries a stance or is empty.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using DynamicData.Kernel;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis;

public interface IBaseStanceAnalysisPlayback: IDisposable
{
	IObservable<Optional<IStanceInfo>> BaseStance { get; }
}
