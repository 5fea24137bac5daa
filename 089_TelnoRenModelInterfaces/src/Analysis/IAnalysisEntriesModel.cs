/*
 * Declares the analysis entries contracts: a disposable model holds its entries in a DynamicData
 * observable list of Ref wrappers. Each entry streams its titles, group, data presence and enabled
 * state as observables. A comments entry adds editable comment text.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using DynamicData;
using MotionCatalyst.Settings.Gui;
using Splat;
using System;
using System.Reactive.Disposables;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntriesModel : IDisposable
{
    IObservableList<Utilities.Ref.Ref<IAnalysisEntry>> Entries { get; }
}

/// <summary>
/// ICancelable adds IsDisposed, so holders can check whether an entry has already been disposed
/// before they use it.
/// </summary>
public interface IAnalysisEntry : IDisposable, ICancelable
{
    IObservable<string> Title { get; }
    IObservable<string> ShortTitle { get; }
    IObservable<string> OrientationTitle { get; } // Use for example for rotating texts in graphs of curves/bars (limited space)
    /// <summary>
    /// Unlike the other titles this stream has a setter, so the branding source can be swapped from
    /// outside.
    /// </summary>
    IObservable<BrandingEnum> BrandingTitle { get; set; }
    IObservable<string> Group { get; }
    IAnalysisEntryWarningsStack Warnings { get; }
    DataBoxType Type { get; }
    IObservable<bool> HasData { get; }
    IObservable<bool> IsEnabled { get; }
}

public interface IAnalysisEntryComments : IAnalysisEntry
{
    INonBlockingObservable<string> CommentText { get; }
    void Save(string newComment);
}
