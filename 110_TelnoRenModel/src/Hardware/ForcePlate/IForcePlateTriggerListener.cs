/*
 * Defines a callback that receives a force-plate sample time as a time span.
 */
using System;

namespace TelnoRen.Model.Hardware.ForcePlate
{
	public interface IForcePlateTriggerListener
	{
		void ForcePlateSampleTimeReached(TimeSpan time);
	}
}
