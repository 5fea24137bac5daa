/*
 * Binds to FlightEquation.dll through a packed trajectory-point struct and one call that fills a
 * caller-supplied point array plus carry.
 */
using System.Runtime.InteropServices;

namespace MelraLin.Collect.ForesightGC2.FlightEquationLib
{
	/// <summary>
	/// Pack = 1 puts the fields back to back with no padding, so each point is 8 + 7×4 + 2×2 = 40
	/// bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BallPosition
	{
		public double Time;
		public float X;
		public float Y;
		public float Z;
		public float Vx;
		public float Vy;
		public float Vz;
		public float S;
		public ushort Spin;
		public ushort InUse;
	}

	public static class FlightEquationAPI
	{
		/// <summary>
		/// The bool result marshals as a 4-byte Win32 BOOL, and [In][Out] copies the filled points
		/// back into the managed array.
		/// </summary>
		[DllImport("FlightEquation.dll",
				   CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetTrajectory(
			double ballSpeedMps,
			double elevationDeg,
			double azimuthDeg,
			double totalSpinRpm,
			double spinAxisDeg,
			ref float carryMeters,
			[In][Out] BallPosition[] flightDatabuffer,
			ref int numberPoints
		);
	}
}
