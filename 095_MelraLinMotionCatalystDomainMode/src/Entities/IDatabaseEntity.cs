/*
 * Defines a persisted entity as an integer id plus a table name, comparable with other entities.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System;

public interface IDatabaseEntity : IEquatable<IDatabaseEntity>
{
    string GetTableName();

    int id { get; set; }
}
