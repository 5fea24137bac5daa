namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry of the vertical velocity (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphVerticalVelocity : IAnalysisEntryGraphBase
{
}
