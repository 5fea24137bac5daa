/*
 * Immutable snapshot of one force-vector calibration's progress, filled once through init-only
 * properties by the calibration view model's transform and shown read-only by views.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.ForceVectors;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.ForceVectors;

namespace TelnoRen.ViewModel.Analysis.ForceVectors;

public sealed class CalibrationProgressVM : ReactiveObject, ICalibrationProgressVM
{
    public ForceVectorIdentifier Identifier { get; init; }

    public int Points { get; init; }

    public bool IsFinished { get; init; }

    public bool IsSupported { get; init; }

    public bool CanDelete { get; init; }
}
