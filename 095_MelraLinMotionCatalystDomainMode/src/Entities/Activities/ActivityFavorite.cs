/*
 * Stores one favorited activity as a database row keyed by Id, holding a single ActivityEnum
 * value.
 */
using MelraLin.DomainModel.Core;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Activities
{
    public class ActivityFavorite
    {
        [Key]
        public int Id { get; set; }
        public ActivityEnum Activity { get; set; }
    }
}
