/*
 * Carries a name and email that are set only at initialization; NotMapped keeps the type out of
 * the database model.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Owners
{
    [NotMapped]
    public class Owner
    {
        public string Name { get; init; }

        public string Email { get; init; }
    }
}
