/*
 * Holds one immutable sample at a single time: three force values, three moment values and two Cop
 * coordinates.
 */
using System;

namespace TelnoRen.Model.ExportRawData.DataTypes
{
	public class ForceFrame
	{
		/// <summary>
		/// Time comes first in the parameter list but is assigned last; callers must keep the
		/// positional order.
		/// </summary>
		public ForceFrame(TimeSpan time, double fx, double fy, double fz, double mx, double my, double mz, double copx, double copy)
		{
			this.Fx = fx;
			this.Fy = fy;
			this.Fz = fz;
			this.Mx = mx;
			this.My = my;
			this.Mz = mz;
			this.CopX = copx;
			this.CopY = copy;
			this.Time = time;
		}

		public TimeSpan Time { get; }

		public double Fx { get; }

		public double Fy { get; }

		public double Fz { get; }

		public double Mx { get; }

		public double My { get; }

		public double Mz { get; }

		public double CopX { get; }

		public double CopY { get; }
	}
}
