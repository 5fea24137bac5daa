/*
 * Supplies the bodyweight panel with constant values: kilogram unit, an 80 kg weight shown as
 * text, the checkbox ticked, the edit area hidden and all four commands null. The properties are
 * plain auto-properties, so setting one raises no change notification even though the class
 * derives from ReactiveObject.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis;
using ReactiveUI;
using UnitsNet;

namespace TelnoRen.ViewModel.Design.Analysis;

public sealed class BodyweightViewPortDesignVM : ReactiveObject, IBodyweightViewPortVM
{
    public BodyweightViewPortDesignVM()
    {
        BodyweightUnit = "kg";
        // UnitsNet formats the mass itself, so this text carries its own unit abbreviation rather
        // than reading BodyweightUnit.
        ActiveStudentWeight = Mass.FromKilograms(80.0).ToString();
        
        BodyweightChecked = true;
        ShowEditBodyweight = false;
        MeasureNewBodyweightCommand = null;
        EditBodyweightCommand = null;
        SaveNewBodyweightCommand = null;
        CancelNewBodyweightCommand = null;
    }

    public string BodyweightUnit { get; }
    public bool BodyweightChecked { get; set; }
    public bool ShowEditBodyweight { get; set; }
    public bool ShowMeasureBodyweight { get; set; }
    public double? EditBodyweightValue { get; set; }

    public string? ActiveStudentWeight { get; }

    public ICommand? MeasureNewBodyweightCommand { get; }

    public ICommand? EditBodyweightCommand { get; }

    public ICommand? SaveNewBodyweightCommand { get; }

    public ICommand? CancelNewBodyweightCommand { get; }
    public void Dispose()
    {
    }
}
