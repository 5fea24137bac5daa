namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry of the vertical force derived from pressure data (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphVerticalForceByPressure : IAnalysisEntryGraphBase
{
}
