/*
 * Pairs a sport value with an integer id, outside the database-entity contract.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;


using MelraLin.DomainModel.Core;

public interface IStudentSport
{
    public int id { get; set; }

    SportEnum Sport { get; set; }
}
