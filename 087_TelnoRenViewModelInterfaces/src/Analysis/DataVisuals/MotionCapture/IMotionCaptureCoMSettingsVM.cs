/*
 * CoM settings popup that holds the student's gender and weight with a weight unit, saved or
 * dropped through SaveCommand and CancelCommand. Gender and weight are nullable, so either can
 * stay unset until the user fills it in.
 */
using ReactiveUI;

using Splat;

using MelraLin.MotionCatalyst.DomainModel;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureCoMSettingsVM : IReactiveObject, IEnableLogger, IDisposable
{
 bool IsSettingsVisible { get; set; }

 bool IsStudentGenderVisible { get; set; }
 bool IsStudentWeightVisible { get; set; }

 bool IsSaveButtonEnabled { get; }

 GenderEnum? StudentGender { get; set; }

 double? StudentWeight { get; set; }
 string StudentWeightUnit { get; set; }

 ICommand CancelCommand { get; }
 ICommand SaveCommand { get; }

}
