using System;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

//Payload of IUnitOfWork.WriteAbandoned.
public sealed record UnitOfWorkWriteAbandoned(TimeSpan Waited, int Attempts, Exception LastError);
