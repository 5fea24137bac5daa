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
    DataUnavailable
}
