/*
 * A force plate view that also exposes synchronized force samples.
 */
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ICombinedForcePlateView : IForcePlateViewBase
{
	IReadOnlyList<SynchronizedForceSamples> SynchronizedData { get; }
}
