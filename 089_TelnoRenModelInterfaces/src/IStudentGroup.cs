/*
 * Named group of students, with its own sessions and an owning instructor that can be changed.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces
{
    public interface IStudentGroup
    {
        string Name { get; set; }

        IList<IStudent> Students { get; }

        IList<ISession> Sessions { get; }

        IInstructor Instructor { get; set; }
    }
}
