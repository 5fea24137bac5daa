/*
 * Loads one take with its data by ID, and lists the plain takes that belong to a given active
 * session.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Interfaces.Assessment;

public interface ITakeGetModel
{
    ITakeWithData OpenTakeWithData(int takeID);
    List<Take> GetAllTakesForCurrentSession(MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession activeSession);
}
