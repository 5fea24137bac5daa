/*
 * Holds a data visual's calibration progress as init-only values: identifier, point count, and
 * whether calibration is finished, supported and deletable. It raises no change notifications.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

public sealed class CalibrationProgressVM : ReactiveObject, ICalibrationProgressVM
{
    public DataVisualViewIdentifier Identifier { get; init; }

    public int Points { get; init; }

    public bool IsFinished { get; init; }

    public bool IsSupported { get; init; }

    public bool CanDelete { get; init; }
}
