/*
 * Mutable record of swing event times, scalar swing metrics and a club type. The parameterless
 * constructor leaves zero times, zero metrics and a null ClubType, so values can be set one by one
 * afterwards.
 */
using System;

namespace TelnoRen.Model.ExportRawData.DataTypes
{
	public class GolfFacts
	{
		public GolfFacts()
		{
		}

		/// <summary>
		/// MaxRotationalForceTiming is a double, unlike the TimeSpan event times, so nothing here
		/// ties it to their units.
		/// </summary>
		public GolfFacts(TimeSpan startOfTakeAway, TimeSpan topOfBackSwing, TimeSpan impact, double tempo,
			double rhythm, double maxRotationalForce, double maxRotationalForceTiming, string clubType)
		{
			this.StartOfTakeAway = startOfTakeAway;
			this.TopOfBackSwing = topOfBackSwing;
			this.Impact = impact;
			this.Tempo = tempo;
			this.Rhythm = rhythm;
			this.MaxRotationalForce = maxRotationalForce;
			this.MaxRotationalForceTiming = maxRotationalForceTiming;
			this.ClubType = clubType;
		}

		public string ClubType
		{
			get; set;
		}

		public TimeSpan Impact
		{
			get; set;
		}

		public double MaxRotationalForce
		{
			get; set;
		}

		public double MaxRotationalForceTiming
		{
			get; set;
		}

		public double Rhythm
		{
			get; set;
		}

		public TimeSpan StartOfTakeAway
		{
			get; set;
		}

		public double Tempo
		{
			get; set;
		}

		public TimeSpan TopOfBackSwing
		{
			get; set;
		}
	}
}
