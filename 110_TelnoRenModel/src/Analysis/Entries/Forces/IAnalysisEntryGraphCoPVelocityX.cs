using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries.Forces;

/// <summary>
/// Graph entry of the centre-of-pressure velocity along the X axis (the view model is chosen by this type).
/// </summary>
public interface IAnalysisEntryGraphCoPVelocityX : IAnalysisEntryGraphBase
{
}
