/*
 * Represents a session held for a student group and collects the takes matched to it by
 * Take.GroupSessionId. A new instance gets the local time at construction as Date and PERSISTENT
 * as Type. StudentGroupId is non-nullable, so each session group must belong to a student group.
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
    public class SessionGroup : ISession
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public DateTime Date { get; set; } = DateTime.Now;

        public SessionTypeEnum Type { get; set; } = SessionTypeEnum.PERSISTENT;

        public string TestSetName { get; set; }

        public int StudentGroupId { get; set; }

        [ForeignKey("StudentGroupId")]
        public virtual StudentGroup StudentGroup { get; set; }

        #region Navigation

        public virtual ICollection<Take> Takes { get; set; } = new List<Take>();

        #endregion
    }
}
