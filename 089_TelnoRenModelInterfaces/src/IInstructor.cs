/*
 * Instructor account holding profile and login strings, plus the students and groups assigned to
 * the instructor.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces
{
    public interface IInstructor
    {
        IList<IStudent> Students { get; set; }

        IList<IStudentGroup> Groups { get; set; }

        string FirstName { get; set; }

        string LastName { get; set; }

        string Username { get; set; }

        string PhoneNumber { get; set; }

        string Email { get; set; }

        string HomePage { get; set; }

        string Password { get; set; }

        /// <summary>
        /// Unlike Groups, this property is read-only, so the implementation decides which group it
        /// returns.
        /// </summary>
        IStudentGroup DefaultGroup { get; }
    }
}
