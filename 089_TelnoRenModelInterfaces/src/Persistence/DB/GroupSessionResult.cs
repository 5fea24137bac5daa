/*
 * Holds one group session's results and its takes. Values are filled through the full constructor
 * or, from inside this assembly, through the internal setters.
 */
using System;
using System.Collections.Generic;

using MelraLin.DomainModel.Session;

namespace TelnoRen.Model.Interfaces.Persistence.DB;

public sealed class GroupSessionResult
{
    public GroupSessionResult() { }
    public GroupSessionResult(int groupID, int groupSessionID, SessionTypeEnum type, string? groupName, DateTime groupSessionDate, List<TakeResult> takes)
    {
        GroupID = groupID;
        GroupSessionID = groupSessionID;
        Type = type;
        GroupName = groupName;
        GroupSessionDate = groupSessionDate;
        Takes = takes;
    }

    public int GroupID { get; internal set; }
    /// <summary>
    /// Get-only, so the parameterless constructor leaves it at the enum's default value.
    /// </summary>
    public SessionTypeEnum Type { get; }
    public string? GroupName { get; internal set; }
    public DateTime GroupSessionDate { get; internal set; }
    public int GroupSessionID { get; internal set; }
    /// <summary>
    /// Null after the parameterless constructor until it is assigned.
    /// </summary>
    public List<TakeResult> Takes { get; internal set; } = default!;
}
