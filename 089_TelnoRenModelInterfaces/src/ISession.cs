/*
 * Named and dated session made up of takes for a student; the type and the student group are
 * read-only.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces
{
    public interface ISession
    {
        IStudent Student { get; set; }

        DateTime Date { get; set; }

        string Name { get; set; }

        IList<ITake> Takes { get; }

        SessionType Type { get; }

        IStudentGroup StudentGroup { get; }
    }
}
