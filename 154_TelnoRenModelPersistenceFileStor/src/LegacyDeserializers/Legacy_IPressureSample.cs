/*
 * Legacy pressure sample contract: an integer grid of cell readings with a timestamp and cell
 * spacing in meters along X and Y. Rows and Columns can only be read.
 */
using System;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
	public enum LegacyV1_PressureDataFilterType
	{
		None,
		AreaNoiseFilter2D
	}

	public interface LegacyV1_IPressureSample : ICloneable
	{
		double CellSpacingMetersX
		{
			get;
			set;
		}

		double CellSpacingMetersY
		{
			get;
			set;
		}

		TimeSpan TimeStamp
		{
			get;
			set;
		}

		int[,] Data
		{
			get;
			set;
		}

		int Rows
		{
			get;
		}

		int Columns
		{
			get;
		}
	}
}
