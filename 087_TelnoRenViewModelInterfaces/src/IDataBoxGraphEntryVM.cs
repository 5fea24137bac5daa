/*
 * Declares a data box sub view that wraps one analysis graph entry and supports reactive
 * notifications and disposal.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxGraphEntryVM : IDataBoxSubViewVM, IReactiveObject, IDisposable
    {
        IAnalysisEntryGraphEntry AnalysisEntryGraphEntry { get; }
    }
}
