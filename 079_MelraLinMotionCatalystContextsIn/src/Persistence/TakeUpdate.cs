using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

//Per-take property-delta. `ChangedProperties` is the set of CLR property names that changed;
//`ChangedOnly(...)` is true only when something changed and every change is within the given set.
public sealed record TakeUpdate(Take Take, IReadOnlySet<string> ChangedProperties)
{
	/// <summary>
	/// An empty ChangedProperties gives false even though the empty set is a subset of anything.
	/// For example {"Name"} against {"Name","Notes"} gives true.
	/// </summary>
	public bool ChangedOnly(IReadOnlySet<string> propertyNames)
	{
		return ChangedProperties is { Count: > 0 } && ChangedProperties.IsSubsetOf(propertyNames);
	}
}
