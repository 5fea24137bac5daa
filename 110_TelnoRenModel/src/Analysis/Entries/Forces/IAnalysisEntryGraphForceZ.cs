using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries.Forces;

/// <summary>
/// Graph entry of the vertical force (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphForceZ : IAnalysisEntryGraphBase
{
}
