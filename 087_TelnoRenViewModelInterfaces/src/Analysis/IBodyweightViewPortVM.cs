/*
 * Bodyweight controls for a view port, with flags to show the edit or measure parts and commands
 * to measure, edit, save or cancel a new weight. EditBodyweightValue is nullable, so the edit
 * value can be empty.
 */
using System;
using System.Windows.Input;

using ReactiveUI;

using Splat;

namespace TelnoRen.ViewModel.Interfaces.Analysis;

public interface IBodyweightViewPortVM : IReactiveObject, IEnableLogger, IDisposable
{
    string BodyweightUnit { get; }
    bool BodyweightChecked { get; set; }
    bool ShowEditBodyweight { get; set; }
    bool ShowMeasureBodyweight { get; set; }
    double? EditBodyweightValue { get; set; }
    string ActiveStudentWeight { get; }

    ICommand MeasureNewBodyweightCommand { get; }
    ICommand EditBodyweightCommand { get; }
    ICommand SaveNewBodyweightCommand { get; }
    ICommand CancelNewBodyweightCommand { get; }
}
