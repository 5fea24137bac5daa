/*
 * Read-only calibration progress for one data visual view: how many points are set, whether it is
 * finished, and whether it is supported and can be deleted.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationProgressVM
{
    DataVisualViewIdentifier Identifier { get; }
    int Points { get; }
    bool IsFinished { get; }

    bool IsSupported { get; }
    bool CanDelete { get; }
}
