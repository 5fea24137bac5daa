/*
 * Contract for a test set: an id, a name, a description and a replaceable collection of
 * activities.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Entities;

public interface ITestSet
{
    public int id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public ICollection<TestSetActivity> Activities { get; set; }
}
