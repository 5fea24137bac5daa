/*
 * Declares a work session: start it in a session mode, open and close takes in view ports, then
 * end it. Each step is announced through events, and a BehaviorSubject streams whether a session
 * is active.
 */
using System;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Wrappers;
using System.Reactive.Subjects;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces;

public interface IWorkSessionModel
{
    INonBlockingObservable<SessionModeEnum?> SessionMode { get; }
    Task<ITakeWithData?> OpenTakeAsync(ViewPort viewPort, int takeID, bool force = false);
    event Action OpenPreviousSession;
    event Action<SessionModeEnum> WorkSessionStarted;
    Task EndWorkSessionAsync(bool force = false);
    event Action WorkSessionEnding;
    event Action WorkSessionEndedEvent;
    event TakeOpening TakeOpening;
    /// <summary>
    /// A BehaviorSubject, so each new subscriber gets the current active flag at once.
    /// </summary>
    BehaviorSubject<bool> WorkSessionActive { get; }
    event Action<TakeChangedEventArgs> TakeChanged;
    event Action<TakeOpenedEventArgs> TakeOpened;
    event Action<TakeClosedEventArgs> TakeClosed;
    List<Take> TouchedTakesInSession { get; }
    void OnOpenPreviousSession();
    Task CloseTakeAsync(ViewPort viewport);
    Task CloseTakeAsync(int takeId);
    void StartWorkSession(SessionModeEnum sessionMode);
}

public enum SessionModeEnum
{
    Analysis,
    Assessment,
    TestResult,

    // 110 Assessment/TestReportModeModel: the test report mode. ToString may print an alias.
    Report = TestResult,

    // 110 Entities/Takes/TakeExtensions: TakeResult.SessionMode of a fitting (scanned) session
    // and of any other session.
    Fitting = TestResult + 1,
    /// <summary>
    /// Values: Analysis 0, Assessment 1, TestResult and its alias Report 2, Fitting 3, so Training
    /// is 4.
    /// </summary>
    Training
}

public delegate void TakeOpening(Take take);
