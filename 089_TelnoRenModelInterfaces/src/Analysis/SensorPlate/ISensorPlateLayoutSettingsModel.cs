/*
 * Custom sensor-plate gap settings, with GapWrapper properties for A, B and Live and a lookup by
 * ViewPort. A UnitsNet Length gap is written in one of two ways: for one take id in all view
 * ports, or keyed by a ViewPortStateEnum.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.Analysis.SensorPlate;

public interface ISensorPlateLayoutSettingsModel : IDisposable
{
    IObservableProperty<GapWrapper> CustomGapA { get; }
    IObservableProperty<GapWrapper> CustomGapB { get; }
    IObservableProperty<GapWrapper> CustomGapLive { get; }
    IObservableProperty<GapWrapper> GetCustomPlaybackGap(ViewPort viewPort);
    void UpdateTakeGapInAllViewPorts(int takeId, UnitsNet.Length customGap);
    void UpdateTakeGapByViewPortState(ViewPortStateEnum state, UnitsNet.Length customGap);
}
