/*
 * Exposes a DynamicData observable list of referenced analysis entries for a view port.
 */
using DynamicData;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Interfaces.Gui;

public interface IAllAnalysisEntriesForViewPort
{
    IObservableList<Ref<IAnalysisEntry>> AllEntries { get; }
}
