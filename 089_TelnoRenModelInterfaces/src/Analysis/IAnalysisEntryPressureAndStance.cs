/*
 * Analysis entry that streams an optional centre-of-pressure view, an optional pressure-pad view
 * and bookmarks, and reports disposal through ICancelable's IsDisposed.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public interface IAnalysisEntryPressureAndStance : IAnalysisEntryPressureAndStanceBase, IAnalysisEntry, IDisposable, ICancelable
    {
        /// <summary>
        /// Wrapping the view in Optional lets the stream signal that no view is present.
        /// </summary>
        IObservable<Optional<ICenterOfPressureView>> CopViewObs { get; }
        IObservable<Bookmarks> Bookmarks { get; }

        IObservable<Optional<IPressurePadView>> PressurePad { get; }

    }
}
