/*
 * Joins the session, busy-state and state-blocking contracts with disposal. It adds the sessions
 * in use and a login by username and password. A lighting state enum is declared here as well.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces;

public interface IWorkModel : IDisposable, IWorkSessionModel, ISystemBusyStateModel, ISystemStateBlockingModel
{
    IReadOnlyList<MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession> GetSessionsInUse();
    bool Login(string username, string password);
}

public enum LightingState
{
    Unknown,
    On,
    Off,
    Dimmed
}
