/*
 * Saves a newly captured take in two steps. First it resolves or creates the active student and
 * session. Then it builds and saves the take using a write-scope factory over the hardware data.
 * It also carries a rating.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils;
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface ITakeSaveModel : IDisposable
{
    /// <summary>
    /// The session in the tuple may be null, yet CreateAndSaveTake takes a non-null session.
    /// </summary>
    Task<(Student activeStudent, MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession? activeSession)> GetOrCreateStudentAndSessionForNewTake();
    Task<Take> CreateAndSaveTake(MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession activeSession, Student activeStudent, Func<TypedLock<HardwareData>> dataHolderWriteScope, DateTime captureDate);
    RatingEnum Rating { get; set; }
}
