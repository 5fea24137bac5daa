namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry showing several force curves together (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphMultipleForces : IAnalysisEntryGraphBase
{
}
