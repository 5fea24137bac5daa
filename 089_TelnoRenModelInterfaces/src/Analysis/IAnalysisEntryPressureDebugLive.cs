/*
 * Live debug analysis entry that streams raw pressure frames and stance-annotated samples, each
 * wrapped in Optional so the stream can emit an absent value.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPressureDebugLive : IAnalysisEntry, IDisposable, ICancelable
{
    IObservable<Optional<PressureSample>> RawFrame { get; }
    IObservable<Optional<PressureSampleWithStanceInfo>> StanceSample { get; }
}
