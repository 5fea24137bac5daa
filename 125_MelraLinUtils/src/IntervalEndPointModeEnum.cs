using System;

namespace MelraLin.Utils
{
	/// <summary>
	/// Flags enum: Inclusive sets both bits, giving 3; Exclusive is 0.
	/// </summary>
	[Flags]
	public enum IntervalEndPointModeEnum
	{
		Exclusive = 0,
		InclusiveStart = 1,
		InclusiveEnd = 2,
		Inclusive = InclusiveStart | InclusiveEnd
	}
}
