/*
 * Holds a writable analysis result code string for display.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes;

public interface IKeyMetricsMissingVM
{
    string AnalysisResultCode { get; set; } 
}
