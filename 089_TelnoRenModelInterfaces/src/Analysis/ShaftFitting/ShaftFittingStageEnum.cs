namespace TelnoRen.Model.Interfaces.Analysis.ShaftFitting;

/// <summary>
/// Starts at 1, so a default zero is not a valid stage.
/// </summary>
public enum ShaftFittingStageEnum
{
    CheckingConnection = 1,
    NoConnection,
    Run,
    SetBookmarks,
    Processing,
    SuggestedShaft,
    ApiUnavailable,
    TakeIsReadOnly,
    DataUnavailable,

    // Stages the 110 PelviRa entry and ShaftFittingStageEvaluator report.
    Initial = 10,
    Busy,
    FirstRevolution,
    SecondRevolution,
    FittingFinished,
    Recommendation,
    Comparison,
    Report,
    IsDerivedCalculatedTake,
    RecordingResultTooShort,
    LoadingPelviRaResults,
    CalculatingAndStoringPelviRaResults,
    CalculateAndStorageFailed,

    // Stages 071 DataBoxShaftFittingVM tests: Idle is its starting stage (the model's Initial);
    // the rest are set by no model (Summary..Apply and ToleranceMode show the logo, Complete
    // the re-run button; Summary must stay before Apply).
    Idle = Initial,
    Summary = 23,
    Apply,
    ToleranceMode,
    Complete
}
