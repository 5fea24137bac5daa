/*
 * Declares the system state: a change event and observable, the current value, and notifications
 * for take open, take close and session end.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using System;

namespace TelnoRen.Model.Interfaces;

public interface ISystemStateModel : IControlCaptureStateService
{
    event Action<SystemStateEnum> SystemStateChanged;
    IObservable<SystemStateEnum> SystemStateObservable { get; }
    SystemStateEnum SystemState { get; }
    void NotifyCloseTake();
    void NotifyOpenTake();
    void NotifyEndSession();
}
