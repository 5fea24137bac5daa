using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries.Forces;

/// <summary>
/// Graph entry of the force along the X axis (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphForceX : IAnalysisEntryGraphBase
{
}
