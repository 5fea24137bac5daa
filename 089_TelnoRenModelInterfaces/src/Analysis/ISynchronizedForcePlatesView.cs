/*
 * Holds synchronized force samples as a read-only list.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ISynchronizedForcePlatesView
{
	IReadOnlyList<SynchronizedForceSamples> Samples { get; }
}
