using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Marker for the empty data box entry (021/071 DataBoxEmptyVM take a Ref of it).
/// </summary>
public interface IAnalysisEntryEmpty : IAnalysisEntry
{
}
