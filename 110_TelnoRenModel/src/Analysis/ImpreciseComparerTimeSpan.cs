using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis
{
	/// <summary>
	/// Times closer than the tolerance compare as equal; this equality is not transitive.
	/// </summary>
	internal class ImpreciseComparerTimeSpan : IComparer<TimeSpan>, IEqualityComparer<TimeSpan>
	{
		private readonly long _tolerance;
		public ImpreciseComparerTimeSpan( TimeSpan tolerance ) { _tolerance = tolerance.Ticks; }
		public int Compare( TimeSpan x, TimeSpan y ) {
			if ( Math.Abs( ( x - y ).Ticks ) < _tolerance ) return 0;
			return x.CompareTo( y );
		}
		public bool Equals( TimeSpan x, TimeSpan y ) { return Compare( x, y ) == 0; }
		public int GetHashCode( TimeSpan obj ) {
			// Times within tolerance chain across any bucket edge, so only an exact comparer can
			// hash by value; otherwise every time gets the same hash.
			var i = _tolerance == 0 ? obj.Ticks : 0L;
			return (int) i ^ (int) ( i >> 32 );
		}
	}
}
