/*
 * Holds a COG path: timed point samples, the 2D area they lie in, a pre-cache flag, and start and
 * end times.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Common.Units;

namespace TelnoRen.ViewModel.Interfaces
{
	public class COGPathVisualData
	{
		public IList<COGPointSample> PointSamples;
		public SIDistance2D Dimensions;
		public bool DoPreCacheData;
		public TimeSpan PathStartTime;
		public TimeSpan PathEndTime;
	}
}
