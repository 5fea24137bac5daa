/*
 * Publishes unified force-vector data as three streams: two named A and B, and one for live data.
 */
using System;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;

public interface IForceVectorModel : IDisposable
{
	IObservable<ForceVectorData> UnifiedForceDataA { get; }
	IObservable<ForceVectorData> UnifiedForceDataB { get; }
	IObservable<ForceVectorData> UnifiedForceDataLive { get; }
}
