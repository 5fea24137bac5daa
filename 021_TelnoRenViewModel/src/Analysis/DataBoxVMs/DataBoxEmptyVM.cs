/*
 * Data box named "Empty" that offers no help and sets IsReady to true as soon as it is built.
 */
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxEmptyVM : BaseDataBoxVM, IDataBoxEmptyVM
{
    private const string Title = "Empty";

    /// <summary>
    /// Wraps a supplied empty entry.
    /// </summary>
    public DataBoxEmptyVM(
        Ref<IAnalysisEntryEmpty> analysisEntry, 
        IObservable<DataBoxLayout> layoutObs, 
        MelraLin.Utils.Rx.ISchedulers schedulers) : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        IsReady = true;
    }

    /// <summary>
    /// Used without an entry: creates a fresh AnalysisEntryEmpty and wraps it with Own instead of
    /// Cast.
    /// </summary>
    public DataBoxEmptyVM(
        IObservable<DataBoxLayout> layoutObs, 
        MelraLin.Utils.Rx.ISchedulers schedulers) : base(new AnalysisEntryEmpty().Own<IAnalysisEntry>(), layoutObs, schedulers)
    {
        IsReady = true;
    }

    public override string Name => Title;

    public override bool HasHelp => false;
}
