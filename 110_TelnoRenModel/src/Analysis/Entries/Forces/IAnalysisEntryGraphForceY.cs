using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries.Forces;

/// <summary>
/// Graph entry of the force along the Y axis (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphForceY : IAnalysisEntryGraphBase
{
}
