/*
 * Entity for a named golf club with its ClubTypeEnum type; Name defaults to empty, not null.
 */
using MelraLin.DomainModel.Core;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Golf
{
    public class Club
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public ClubTypeEnum Type { get; set; }
    }
}
