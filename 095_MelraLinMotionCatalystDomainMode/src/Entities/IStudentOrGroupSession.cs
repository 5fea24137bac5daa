/*
 * Describes a session record with a date, a name and a test-set name. Its takes and its session
 * type can only be read through this interface.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;
using System.Collections.Generic;

using MelraLin.DomainModel.Collect;
using MelraLin.DomainModel.Session;

public interface IStudentOrGroupSession : IDatabaseEntity, IEquatable<IDatabaseEntity>
{
    DateTime Date { get; set; }

    string Name { get; set; }

    IEnumerable<Take> Takes { get; }

    SessionTypeEnum Type { get; }

    string TestSetName { get; set; }
}
