// Stand-in for the Foresight Sports SDK (FSS): the readings a device reports and their event
// arguments, with the fields the callers read.
using System;

namespace FSS
{
	public class BallLaunch
	{
		public int ShotNumber { get; set; }
		public float BallSpeedMPH { get; set; }
		public float LaunchAngleDeg { get; set; }
		public float AzimuthDeg { get; set; }
		public float BackSpinRPM { get; set; }
		public float SideSpinRPM { get; set; }

		public override string ToString() =>
			$"Shot {ShotNumber}: {BallSpeedMPH} mph, launch {LaunchAngleDeg}°, azimuth {AzimuthDeg}°, back {BackSpinRPM} rpm, side {SideSpinRPM} rpm";
	}

	public class ClubData
	{
		public int ShotNumber { get; set; }
		public float ClubSpeedMPH { get; set; }
		public float VerticalPathDeg { get; set; }
		public float HorizontalPathDeg { get; set; }
		public float FaceAngleDeg { get; set; }
		public float LoftDeg { get; set; }

		public override string ToString() =>
			$"Shot {ShotNumber}: {ClubSpeedMPH} mph, path {HorizontalPathDeg}°, attack {VerticalPathDeg}°, face {FaceAngleDeg}°, loft {LoftDeg}°";
	}

	public class SpinData
	{
		public int ShotNumber { get; set; }
		public float BackSpinRPM { get; set; }
		public float SideSpinRPM { get; set; }

		public override string ToString() => $"Shot {ShotNumber}: back {BackSpinRPM} rpm, side {SideSpinRPM} rpm";
	}

	public class AltimeterData
	{
		public float TemperatureDegC { get; set; }
		public float PressureMbar { get; set; }

		public override string ToString() => $"{TemperatureDegC} °C, {PressureMbar} mbar";
	}

	public class StatusData
	{
		public enum ClubMode
		{
			ballOnly,
			ballAndClub
		}

		public enum Hand
		{
			right,
			left
		}

		public ClubMode BallClubMode { get; set; }

		public Hand Handedness { get; set; }
	}

	public class DisconnectData
	{
		/// <summary>Whether the device can be connected again from code.</summary>
		public bool Reconnect { get; set; }
	}

	public class StatusDataArgs : EventArgs
	{
		public StatusData Data { get; set; }
	}

	public class BallLaunchArgs : EventArgs
	{
		public BallLaunch Data { get; set; }
	}

	public class SpinDataArgs : EventArgs
	{
		public SpinData Data { get; set; }
	}

	public class ClubDataArgs : EventArgs
	{
		public ClubData Data { get; set; }
	}

	public class DisconnectDataArgs : EventArgs
	{
		public DisconnectData Data { get; set; }
	}
}
