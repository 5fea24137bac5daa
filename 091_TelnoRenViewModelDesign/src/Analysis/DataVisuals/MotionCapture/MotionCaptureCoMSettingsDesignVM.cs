/*
 * Supplies the centre-of-mass settings form with the settings, gender and weight fields all
 * visible and the save button enabled, while gender, weight and unit start null and both commands
 * read as null.
 */
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureCoMSettingsDesignVM : ReactiveObject, IMotionCaptureCoMSettingsVM
{
    public bool IsSettingsVisible { get; set; } = true;
    public bool IsStudentGenderVisible { get; set; } = true;
    public GenderEnum? StudentGender { get; set; }
    public bool IsStudentWeightVisible { get; set; } = true;
    public double? StudentWeight { get; set; }
    public string? StudentWeightUnit { get; set; }
    public ICommand? CancelCommand => null;
    public ICommand? SaveCommand => null;

    public void Dispose()
    {
    }

    public bool IsSaveButtonEnabled { get; } = true;
}
