// Stand-in for the Foresight Sports SDK (FSS): the ball flight model. The model lives in the
// vendor's native library, which is not present, so the stand-in keeps the environment it is given
// and computes no trajectory (an empty one).
using System;

namespace FSS
{
	public class BallPosition
	{
		public double Time_seconds { get; set; }
		public double X_meters { get; set; }
		public double Y_meters { get; set; }
		public double Z_meters { get; set; }
		public double Vx_mps { get; set; }
		public double Vy_mps { get; set; }
		public double Vz_mps { get; set; }
		public double Spin_revminute { get; set; }
	}

	public class FlightEquation
	{
		public double MetersAboveSeaLevel { get; private set; }
		public double WindBearing { get; private set; }
		public double AirTemperature { get; private set; }
		public double AirPressure { get; private set; }
		public double RelativeHumidity { get; private set; }

		/// <summary>Temperature in °F, pressure in psi.</summary>
		public void SetEnvironment(double MetersAboveSeaLevels, double WindBearing, double AirTemperature, double AirPressure, double RelativeHumidity)
		{
			MetersAboveSeaLevel = MetersAboveSeaLevels;
			this.WindBearing = WindBearing;
			this.AirTemperature = AirTemperature;
			this.AirPressure = AirPressure;
			this.RelativeHumidity = RelativeHumidity;
		}

		public BallPosition[] GetTrajectorySynchronous(BallLaunch launch, int nSamples = 0, double deltaTime = 0)
		{
			ArgumentNullException.ThrowIfNull(launch);
			return Array.Empty<BallPosition>();
		}
	}
}
