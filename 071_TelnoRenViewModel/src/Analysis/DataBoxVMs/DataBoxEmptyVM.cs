/*
 * A data box with no content that is ready at once and offers no help. It can wrap a given empty
 * entry or, through the second constructor, create its own.
 */
using System;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;
internal sealed class DataBoxEmptyVM
    : BaseDataBoxVM,
        IDataBoxEmptyVM
{
    private const string Title = "Empty";

    public DataBoxEmptyVM(Ref<IAnalysisEntryEmpty> analysisEntry, IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers)
        : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        IsReady = true;
    }

    /// <summary>
    /// Creates a fresh empty entry and passes it through Own() to produce the reference form the
    /// base constructor expects.
    /// </summary>
    public DataBoxEmptyVM(IObservable<DataBoxLayout> layoutObs, ISchedulers schedulers)
        : base(((IAnalysisEntry) new AnalysisEntryEmpty()).Own(), layoutObs, schedulers)
    {
        IsReady = true;
    }


    public override string Name => Title;

    public override bool HasHelp => false;
}
