/*
 * Publishes the initial center of mass and lets callers replace it.
 */
using System;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IInitialCenterOffMassAnalysis: IDisposable
{
	IObservable<Length3> InitialCenterOfMass { get; }

	void SetInitialCenterOfMass(Length3 newCom);
}
