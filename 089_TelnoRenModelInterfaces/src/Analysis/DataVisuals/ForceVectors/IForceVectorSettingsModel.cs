/*
 * A disposable settings contract for force-vector display. Each display option is an
 * IObservableProperty, and most options pair it with a Set method that writes it. IsDataAvailable
 * and CanShowMomentArm have no setter here, so callers holding only this interface can read them
 * but not change them.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForceVectorSettingsModel : IDisposable
{
    IObservableProperty<bool> IsDataAvailable { get; }
    IObservableProperty<bool> ShowForceVectors { get; }
    void SetShowForceVectors(bool value);
    IObservableProperty<Color> VectorCombinedColor { get; }
    void SetVectorCombinedColor(Color value);
    IObservableProperty<Color> VectorFrontColor { get; }
    void SetVectorFrontColor(Color value);
    IObservableProperty<Color> VectorBackColor { get; }
    void SetVectorBackColor(Color value);
    /// <summary>
    /// Unlike IsDataAvailable, this availability flag has a public setter, so code outside the
    /// implementation can switch it.
    /// </summary>
    IObservableProperty<bool> IsForcesPerFootAvailable { get; }
    void SetIsForcesPerFootAvailable(bool value);
    IObservableProperty<bool> ShowForcesPerFoot { get; }
    void SetShowForcesPerFoot(bool value);
    IObservableProperty<bool> ShowForcesCombined { get; }
    void SetShowForcesCombined(bool value);
    /// <summary>
    /// Size is chosen from DataVisualsArrowSizeEnum rather than given as a number.
    /// </summary>
    IObservableProperty<DataVisualsArrowSizeEnum> Size { get; }
    void SetSize(DataVisualsArrowSizeEnum value);
    IObservableProperty<bool> ShowCoordinateSystem { get; }
    void SetShowCoordinateSystem(bool value);
    IObservableProperty<bool> ShowForceVectorDecomposition { get; }
    void SetShowForceVectorDecomposition(bool value);
    IObservableProperty<bool> ShowMomentArm { get; }
    void SetShowMomentArm(bool value);
    IObservableProperty<bool> ShowLineOfAction { get; }
    void SetShowLineOfAction(bool value);
    IObservableProperty<bool> ShowDistanceLabel { get; }
    void SetShowDistanceLabel(bool value);
    IObservableProperty<bool> CanShowMomentArm { get; }
}
