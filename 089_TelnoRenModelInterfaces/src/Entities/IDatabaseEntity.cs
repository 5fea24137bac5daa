/*
 * Contract for persisted rows: an integer id, the table name, and equality against other entities.
 */
using System;
namespace TelnoRen.Model.Interfaces.Entities
{
    public interface IDatabaseEntity : IEquatable<IDatabaseEntity>
    {
        int id { get; set; }

        string GetTableName();
    }
}
