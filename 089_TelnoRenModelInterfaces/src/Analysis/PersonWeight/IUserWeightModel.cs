/*
 * User weight contract. It streams the selected mass unit, A and B availability flags and nullable
 * weights. It stores a weight by ViewPort and reads one by user id. It tracks the weighing stage
 * as a stream and through WeightStageChanged, which takes the new stage.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Interfaces.Analysis.PersonWeight;

public interface IUserWeightModel : IDisposable
{
    IObservable<MassUnit> SelectedMassUnit { get; }

    IObservable<bool> UserWeightAAvailable { get; }
    IObservable<bool> UserWeightBAvailable { get; }
    IObservable<Mass?> UserWeightA { get; }
    IObservable<Mass?> UserWeightB { get; }
    void SaveWeightForViewPort(ViewPort viewPort, Mass weight);
    Mass? GetUserWeight(int userId);
    bool HasMassForActiveStudent();
    bool HasForceDataForMeasure();
    IObservable<WeighingStageEnum> WeighingStage { get; }
    void WeightStageChanged(WeighingStageEnum weighingStageEnum);
}
