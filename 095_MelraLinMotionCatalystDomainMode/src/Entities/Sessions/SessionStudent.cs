/*
 * Represents a session for a single student, required through the non-nullable StudentId, with the
 * takes matched by Take.SessionId. Unlike SessionGroup, Name starts as null and Type is left at
 * the enum's default value, so callers must set Type when another kind is meant.
 */
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Sessions
{
    public class SessionStudent : ISession
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;

        public string TestSetName { get; set; }

        public int StudentId { get; set; }

        [ForeignKey("StudentId")]
        public virtual Student Student { get; set; }

        public SessionTypeEnum Type { get; set; }

        #region Navigation

        public virtual ICollection<Take> Takes { get; set; } = new List<Take>();

        #endregion
    }
}
