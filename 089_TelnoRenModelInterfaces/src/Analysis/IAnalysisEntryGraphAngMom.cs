namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Graph entry of the forward angular momentum (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphAngMom : IAnalysisEntryGraphBase
{
}
