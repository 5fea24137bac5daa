/*
 * Holds four mutable percentage values for left, right, heel and toe. It prints them as whole
 * percentages and copies them field by field.
 */
using System;

namespace TelnoRen.Model.Interfaces.Analysis
{
	public sealed class WeightDistribution
	{
		public double Heel;
		public double LeftFoot;
		public double RightFoot;
		public double Toe;

		public override string ToString()
		{
			// Convert.ToInt32 rounds to the nearest whole number with ties to even, so 12.5 prints
			// as 12 and 13.5 as 14.
			return "Left: " + Convert.ToInt32(this.LeftFoot) + "% " + "Right: " + Convert.ToInt32(this.RightFoot) + "% " + "Heel: " + Convert.ToInt32(this.Heel) + "% " + "Toe: " + Convert.ToInt32(this.Toe) + "%";
		}

		/// <summary>
		/// Creates a clone of the current weight distribution
		/// </summary>
		public WeightDistribution Clone()
		{
			WeightDistribution clone = new WeightDistribution();
			clone.Heel = this.Heel;
			clone.LeftFoot = this.LeftFoot;
			clone.RightFoot = this.RightFoot;
			clone.Toe = this.Toe;

			return clone;
		}
	}
}
