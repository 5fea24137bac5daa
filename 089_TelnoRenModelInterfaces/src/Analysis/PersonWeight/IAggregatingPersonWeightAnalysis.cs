/*
 * Weighing-session contract that streams the final weight, progress and weighing stage. Finalize
 * takes an estimated Mass.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Types;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.PersonWeight;

public interface IAggregatingPersonWeightAnalysis: IDisposable
{
    IObservable<Mass> FinalPersonWeight { get; }
    IObservable<double> Progress { get; }
    IObservable<WeighingStageEnum> WeighingStage { get; }
    void Finalize(Mass estimatedWeight);
}
