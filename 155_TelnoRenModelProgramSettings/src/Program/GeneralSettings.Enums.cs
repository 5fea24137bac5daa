/*
 * Unit choices for launch monitor distance and speed, and the name field for sorting students or
 * groups.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Program
{
    public enum LaunchMonitorDistanceUnit
    {
        MeterOrCentimeter,
        YardOrFoot
    }

    public enum LaunchMonitorSpeedUnit
    {
        KilometerPerHour,
        MilePerHour
    }

    [Serializable]
    public enum StudentOrGroupSortOption
    {
        FirstName,
        LastName
    }
}
