/*
 * Holds one student session's results with its takes. Outside this assembly the values can only be
 * set through the constructor.
 */
using System;
using System.Collections.Generic;

using MelraLin.DomainModel.Session;

namespace TelnoRen.Model.Interfaces.Persistence.DB;

public sealed class StudentSessionResult
{
    public StudentSessionResult() { }
    public StudentSessionResult(int id, SessionTypeEnum type, string? studentName, DateTime sessionDate, List<TakeResult> takes)
    {
        Id = id;
        Type = type;
        StudentName = studentName;
        SessionDate = sessionDate;
        Takes = takes;
    }

    public int Id { get; internal set; }
    /// <summary>
    /// Set only by the full constructor; otherwise it keeps the enum's default.
    /// </summary>
    public SessionTypeEnum Type { get; }
    public DateTime SessionDate { get; internal set; }
    public string? StudentName { get; internal set; }
    /// <summary>
    /// The default! suppresses the null warning, but the list stays null unless it is assigned.
    /// </summary>
    public List<TakeResult> Takes { get; internal set; } = default!;
}
