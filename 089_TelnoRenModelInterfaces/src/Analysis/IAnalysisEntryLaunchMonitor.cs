/*
 * A playback entry that pairs the take's bookmarks with launch monitor data; the data stream
 * carries an Optional, so it may have no value.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryLaunchMonitor : IAnalysisEntryPlayback
{
    IObservable<BookmarkList> Bookmarks { get; }

    IObservable<Optional<LaunchMonitorData>> LaunchMonitorData { get; }
}
