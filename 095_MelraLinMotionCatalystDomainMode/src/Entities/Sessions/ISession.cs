/*
 * A session entity with a settable id, date, name and test set name. It also has a read-only
 * session type and its collection of Take entities.
 */
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Sessions
{
    public interface ISession
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }        
        ICollection<Take> Takes { get; }
        SessionTypeEnum Type { get; }
        string TestSetName { get; set; }
    }
}
