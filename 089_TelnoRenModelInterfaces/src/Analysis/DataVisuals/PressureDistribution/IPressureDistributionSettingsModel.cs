/*
 * Display settings for pressure distribution, in which every option except IsDataAvailable pairs
 * an IObservableProperty with a setter. Transparency is a plain int with no range stated in this
 * contract, so any bounds belong to the implementation.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;

public interface IPressureDistributionSettingsModel : IDisposable
{
    IObservableProperty<bool> IsDataAvailable { get; }
    IObservableProperty<Color> Color { get; }
    void SetColor(Color value);
    IObservableProperty<bool> ShowPressureDistribution { get; }
    void SetShowPressureDistribution(bool value);
    IObservableProperty<DataVisualsArrowSizeEnum> Size { get; }
    void SetSize(DataVisualsArrowSizeEnum value);
    IObservableProperty<int> Transparency { get; }
    void SetTransparency(int value);
}
