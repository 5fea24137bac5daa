/*
 * Student record holding the owning instructor, sessions, groups, personal details kept as
 * strings, and arrays of recorded and imported takes.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces
{
    public interface IStudent
    {
        IInstructor Instructor { get; }

        IList<ISession> Sessions { get; }

        IList<IStudentGroup> Groups { get; }

        string FirstName { get; set; }

        string LastName { get; set; }

        /// <summary>
        /// BirthYear and Handicap are strings rather than numbers, so any parsing is left to the
        /// caller.
        /// </summary>
        string BirthYear { get; set; }

        string Handicap { get; set; }

        string Phone { get; set; }

        string Email { get; set; }

        string Address { get; set; }

        string Address2 { get; set; }

        string Address3 { get; set; }

        string Info { get; set; }

        bool IsLinks { get; set; }

        /// <summary>
        /// Takes and ImportedTakes are read-only array properties, unlike the list-typed Sessions
        /// and Groups.
        /// </summary>
        ITake[] Takes { get; }

        ITake[] ImportedTakes { get; }

        string FullName { get; }
    }
}
