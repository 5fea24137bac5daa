using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes;

namespace TelnoRen.ViewModel.Dialogs.DataBoxes;

/// <summary>
/// View model of the dialog telling the user that the key metrics of a take could not be computed;
/// it shows the analysis result code that DialogsVM copies from the request.
/// </summary>
public sealed class KeyMetricsMissingVM : ReactiveObject, IKeyMetricsMissingVM
{
    private string _analysisResultCode;

    /// <inheritdoc/>
    public string AnalysisResultCode
    {
        get => _analysisResultCode;
        set => this.RaiseAndSetIfChanged(ref _analysisResultCode, value);
    }
}
