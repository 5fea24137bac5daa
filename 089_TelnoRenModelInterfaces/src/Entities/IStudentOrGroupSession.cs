/*
 * Contract for a session entity that has a date, a name, a type and a test-set name, and exposes
 * its takes as a read-only sequence.
 */
using MelraLin.DomainModel.Session;
using MelraLin.VelsaNo.DomainModel.Entities;

namespace TelnoRen.Model.Interfaces.Entities;
public interface IStudentOrGroupSession : IDatabaseEntity
{
    DateTime Date { get; set; }
    string Name { get; set; }
    IEnumerable<Take> Takes { get; }
    SessionTypeEnum Type { get; }
    string TestSetName { get; set; }
}
