namespace MelraLin.MotionCatalyst.DomainModel.Entities;

using System.Collections.Generic;

/// <summary>
/// Implemented by the TestSet entity; Activities is the inverse side of the relationship.
/// </summary>
public interface ITestSet
{
    int id { get; set; }

    /// <summary>
    /// The title being shown to the Coach App user in the E50 Server.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Optional description Coach App user in the E50 Server.
    /// </summary>
    string Description { get; set; }

    ICollection<TestSetActivity> Activities { get; set; }
}
