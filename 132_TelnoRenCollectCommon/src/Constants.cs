/*
 * Shared read-only limits on zero-set mass, its allowed variation, and the minimum sample count.
 */
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.Common
{
	public static class Constants
	{
		/// <summary>
		/// Static readonly rather than const because SIMass values come from a runtime factory
		/// call.
		/// </summary>
		public static readonly SIMass MaximumAcceptedZeroSet = SIMass.FromKilograms(70);
		public static readonly SIMass MaximumAcceptedZeroSetVariation = SIMass.FromKilograms(1);
		public static readonly int MinimumZeroSetSampleCount = 10;
	}
}
