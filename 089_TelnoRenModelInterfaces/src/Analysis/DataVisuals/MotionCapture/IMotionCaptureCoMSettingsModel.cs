/*
 * Holds per-viewport student gender and weight settings, with A and B variants of each value and
 * lookups that pick one by ViewPort. The gender-required flags are IObservableProperty, while the
 * weight-required flags are plain IObservable, so the two pairs are not interchangeable.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureCoMSettingsModel : IDisposable
{
    IObservableProperty<bool> IsGenderRequiredViewPortA { get; }
    IObservableProperty<bool> IsGenderRequiredViewPortB { get; }
    IObservableProperty<GenderEnum?> StudentGenderViewPortA { get; }
    IObservableProperty<GenderEnum?> StudentGenderViewPortB { get; }
    IObservableProperty<GenderEnum?> TryGetStudentGenderByViewPort(ViewPort viewPort);
    IObservable<bool> IsWeightRequiredViewPortA { get; }
    IObservable<bool> IsWeightRequiredViewPortB { get; }
    IObservableProperty<Mass?> StudentWeightViewPortA { get; }
    IObservableProperty<Mass?> StudentWeightViewPortB { get; }
    IObservableProperty<Mass?> TryGetStudentWeightByViewPort(ViewPort viewPort);
    /// <summary>
    /// Save takes the weight as a raw double?, while the weight properties carry UnitsNet Mass?, so
    /// the unit of that number is settled inside the implementation.
    /// </summary>
    void Save(ViewPort viewPort, GenderEnum? studentGender, double? studentWeight);
}
