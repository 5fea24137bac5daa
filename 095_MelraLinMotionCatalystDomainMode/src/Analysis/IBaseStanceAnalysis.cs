/*
 * Exposes a disposable stream of the base stance, which may be absent.
 */
using System;

using DynamicData.Kernel;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis
{
    public interface IBaseStanceAnalysis : IDisposable
    {
        IObservable<Optional<FootPrints.IStanceInfo>> BaseStance { get; }
    }
}
