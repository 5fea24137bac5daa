/*
 * Describes a student group as a database entity with a settable name.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;

public interface IStudentGroupInfo : IDatabaseEntity, IEquatable<IDatabaseEntity>
{
    string Name { get; set; }
}
