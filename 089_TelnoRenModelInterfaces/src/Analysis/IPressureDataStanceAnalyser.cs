/*
 * Stance analyser that exposes two non-blocking streams of stance-annotated pressure samples, one
 * for the current stance and one for the base stance.
 */
using DynamicData.Kernel;
using MathNet.Numerics.LinearAlgebra;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public interface IPressureDataStanceAnalyser
    {
        MelraLin.Utils.Rx.INonBlockingObservable<PressureSampleWithStanceInfo> CurrentStance { get; }
        MelraLin.Utils.Rx.INonBlockingObservable<PressureSampleWithStanceInfo> CurrentBaseStance { get; }
    }
}
