/*
 * Simulates a golf ball's flight from launch speed, angles and spin by stepping its equations of
 * motion forward in time, and returns the sampled positions. GetTrajectoryData sets fixed
 * atmosphere and ball constants. It then converts the inputs into starting velocity and spin
 * vectors held in fields, and calls CreateTrajectoryData. That method advances the state with
 * TrajEqu, whose drag and lift coefficients come from NewCD and NewCL, until the ball drops below
 * the landing height. BouncePenner then turns the landing velocity and spin into rebound values
 * that feed the next segment. All of this state lives in fields, so calls on one instance share
 * it.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.LaunchMonitor
{

	/// <summary>
	/// This class implements a trajectory calculator for a golf ball.
	/// </summary>
	public class BriteTixTrajectoryCalculator {
		private const double Pi = 3.14159265358979;
		/// <summary>
		/// Gravity in feet per second squared, so positions and speeds in the integration are in
		/// feet and feet per second.
		/// </summary>
		private const double g = 32.174048;
		private const double FeetToYards = 0.333333333;
		private const double YardsToMeters = 0.9144;

		/// <summary>
		/// Wind velocity added to the ball velocity in TrajEqu; only indexes 1 to 3 are read,
		/// matching the 1-based state arrays.
		/// </summary>
		private readonly double[] Wind;

		private double Alt;
		private double Area;
		private double BallDiam;
		private double Bpres;
		private double[] CDParam;
		private double[] CLParam;
		private double Dens;
		private double Hum;
		private double LandElev;
		private double Mass;
		private double RollFactor;
		private double Temp;

		private double BallSpeed;
		private double Visc;
		private double Vx;
		private double Vy;
		private double Vz;
		private double Wx;
		private double Wy;
		private double Wz;
		private double X0;
		private double Y0;
		private double Z0;
		/// <summary>
		/// Step counter shared by CreateTrajectoryData and its recursive calls; only
		/// GetTrajectoryData resets it, so stored times keep rising across bounce segments.
		/// </summary>
		private double count;

		public BriteTixTrajectoryCalculator() {
			Wind = new double[4];
			CDParam = new double[5];
			CLParam = new double[5];
		}

		public List<IBallTrajectoryPoint> GetTrajectoryData(
			double ballSpeed,
			double LaunchAngle,
			double DispAngle,
			double BackSpin,
			double SideSpin,
			double RifleSpin
		) {
			count = 1;
			X0 = 0;
			Y0 = 0;
			Z0 = 0;
			BallSpeed = ballSpeed;
			// Degrees to radians, e.g. 12 degrees becomes 12/180·π ≈ 0.2094.
			LaunchAngle = LaunchAngle / 180 * Pi;
			DispAngle = DispAngle / 180 * Pi;
			// Revolutions per minute to radians per second: 3000 rpm gives 3000·2π/60 ≈ 314.2.
			BackSpin = BackSpin * 2 * Pi / 60;
			SideSpin = SideSpin * 2 * Pi / 60;

			RifleSpin = 0;

			Temp = 70;
			Bpres = 30;
			Alt = 0;
			Wind[1] = 0;
			Wind[2] = 0;
			Wind[3] = 0;
			LandElev = 0;
			BallDiam = 0.14;
			Mass = 0.003146946259295693;
			// Cross-section area π/4·d².
			Area = 0.78539816339744828 * Math.Pow(BallDiam, 2);

			RollFactor = 0;

			// Axes: x downrange, y up, z sideways; LaunchAngle tilts the velocity up and DispAngle
			// turns it sideways.
			Vx =
				BallSpeed * Math.Cos(LaunchAngle) * Math.Cos(DispAngle);
			Vy = BallSpeed * Math.Sin(LaunchAngle);
			Vz =
				BallSpeed * Math.Sin(DispAngle) * Math.Cos(LaunchAngle);

			// Spin vector in the same axes; with DispAngle 0, BackSpin lies along z and SideSpin
			// splits between x and y by the launch angle.
			Wx =
				RifleSpin * Math.Cos(DispAngle) *
				Math.Cos(LaunchAngle) -
				SideSpin * Math.Cos(DispAngle) * Math.Sin(LaunchAngle) -
				BackSpin * Math.Sin(DispAngle);
			Wy =
				RifleSpin * Math.Sin(LaunchAngle) +
				SideSpin * Math.Cos(LaunchAngle);
			Wz =
				RifleSpin * Math.Sin(DispAngle) *
				Math.Cos(LaunchAngle) -
				SideSpin * Math.Sin(DispAngle) * Math.Sin(LaunchAngle) +
				BackSpin * Math.Cos(DispAngle);
			// Pressure corrected for altitude; with Alt at 0 the factor is 1 and Bpres stays 30.
			Bpres =
				Bpres *
				Math.Pow(1 - 6.8763E-06 * Alt, 5.2558);
			Dens = 0.00029014952749999775 +
				7.9305562500000139E-05 * Bpres +
				-4.9033295999999787E-06 * Temp;
			Visc = 2.329E-08 * Math.Pow(Temp + 459.90000000000003, 1.5) /
				(Temp + 675.90000000000009) / Dens;

			return CreateTrajectoryData();
		}

		private void TrajEqu(double t, double[] Y, double[] F) {

			var bndSphUnitVec = new double[4];
			var spnSphUnitVec = new double[4];

			var VRel = Math.Sqrt(
				Math.Pow(Y[4] + Wind[1], 2) +
					Math.Pow(Y[5] + Wind[2], 2) +
					Math.Pow(Y[6] + Wind[3], 2));
			var Spin = Math.Sqrt(
				Math.Pow(Wx, 2) + Math.Pow(Wy, 2) +
					Math.Pow(Wz, 2));
			// RE and Spin1 are passed on, but the coefficient functions only use SR, the ratio of
			// surface speed to airspeed.
			var RE = VRel * BallDiam / Visc / 100000;
			var SR = Spin * BallDiam / 2 / VRel;
			var Spin1 = Spin / (2 * Pi) * 60;

			var mu = Convert.ToDouble(NewCD(RE, Spin1, SR, 0));
			var lift = Convert.ToDouble(NewCL(RE, Spin1, SR, 0));

			const double CDScale = 1.0;
			const double CLScale = 1.0;
			// Drag and lift forces as ½·C·ρ·A·v²; they become accelerations when divided by Mass
			// below.
			var DragAccel = CDScale * mu * Dens * Area * Math.Pow(VRel, 2) / 2;
			var LiftAccel = CLScale * lift * Dens * Area * Math.Pow(VRel, 2) / 2;

			bndSphUnitVec[1] = (Y[4] + Wind[1]) / VRel;
			bndSphUnitVec[2] = (Y[5] + Wind[2]) / VRel;
			bndSphUnitVec[3] = (Y[6] + Wind[3]) / VRel;

			// Lift acts along spin × velocity, both normalised; with zero Spin it is left at zero.
			if (Spin > 0) {
				spnSphUnitVec[1] = Wy / Spin * bndSphUnitVec[3] - Wz / Spin * bndSphUnitVec[2];
				spnSphUnitVec[2] = Wz / Spin * bndSphUnitVec[1] - Wx / Spin * bndSphUnitVec[3];
				spnSphUnitVec[3] = Wx / Spin * bndSphUnitVec[2] - Wy / Spin * bndSphUnitVec[1];
			}

			// F holds the time derivatives of Y: slots 1–3 take the velocities, slots 4–6 the
			// accelerations, with gravity applied only to y.
			F[1] = Y[4];
			F[2] = Y[5];
			F[3] = Y[6];
			F[4] = (-bndSphUnitVec[1] * DragAccel + spnSphUnitVec[1] * LiftAccel) / Mass;
			F[5] = (-bndSphUnitVec[2] * DragAccel + spnSphUnitVec[2] * LiftAccel) / Mass - g;
			F[6] = (-bndSphUnitVec[3] * DragAccel + spnSphUnitVec[3] * LiftAccel) / Mass;
		}

		private object NewCD(double RE, double Spin, double SR, double Vel) {
			// Drag coefficient grows with spin ratio and is capped: SR 0.1 gives 0.22, while SR
			// 0.4 would give 0.52 and returns 0.5.
			var mu = 0.2 + 2 * Math.Pow(SR, 2);
			if (mu > 0.5) return 0.5;
			return mu;
		}

		private object NewCL(double RE, double Spin, double SR, double Vel) {
			// Lift coefficient is linear in SR with a cap: SR 0.2 gives 0.25, while SR 0.4 would
			// give 0.45 and returns 0.4.
			var lift = 0.05 + 1 * SR;
			if (lift > 0.4) return 0.4;
			return lift;
		}

		private List<IBallTrajectoryPoint> CreateTrajectoryData() {

			var current = new double[7];
			var slopeVec = new double[7];
			var result = new double[7];
			var step = new double[7];
			var point = new double[7];
			var landpt = new double[7];
			var flightTime = 0.0;
			var points = new List<IBallTrajectoryPoint>();

			const double NUnknown = 6;
			// Fixed 1/120 s step for explicit Euler integration: each pass adds derivative × step
			// to every state value.
			var TimeStepSize = 0.008333333;

			current[1] = X0;
			current[2] = Y0;
			current[3] = Z0;
			current[4] = Vx;
			current[5] = Vy;
			current[6] = Vz;

			var evalTime = 0.0;

			TrajEqu(evalTime, current, result);

			var STOP = false;
			while (!STOP) {

				for (var i = 1; i <= NUnknown; i++) {
					slopeVec[i] = current[i];
				}

				TrajEqu(flightTime, slopeVec, result);

				for (var i = 1; i <= NUnknown; i++) {
					step[i] = result[i] * TimeStepSize;
					point[i] = current[i];
					current[i] = current[i] + step[i];
				}

				flightTime += TimeStepSize;

				// Requiring count > 2 stops the first steps from ending the flight, so a launch
				// from the landing height still leaves the ground.
				if (count > 2 && current[2] < LandElev) STOP = true;

				if (!STOP) {

					count = count + 1;

					// x and z are divided by 3 to turn feet into yards; y stays in feet.
					var xpos = current[1] / 3;
					var zpos = current[3] / 3;
					var ypos = current[2];

					// Stored time advances one integration step (1/120 s) per point.
					var t = (count - 1.0) * TimeStepSize;

					points.Add(new BallTrajectoryPoint { Time = t, X = xpos, Y = ypos, Z = zpos });
					Log.Collect.DebugFormat("t: {0} x: {1} y: {2} z: {3}", flightTime, xpos, ypos, zpos);
					TrajEqu(flightTime, current, result);

				}

			}

			for (var i = 1; i <= NUnknown; i++) {
				// Linear interpolation to the landing height: last y 2 and new y -1 with LandElev
				// 0 gives a fraction of 2/3 of the step.
				landpt[i] = point[i] + (current[i] - point[i]) * (LandElev - point[2]) / (current[2] - point[2]);
			}
			count = count + 1;

			BouncePenner(landpt, current);
			Vx = current[4];
			Vy = current[5];
			Vz = current[6];
			X0 = landpt[1];
			Y0 = landpt[2];
			Z0 = landpt[3];
			// Another flight segment is integrated from the landing point while the bounce sends
			// the ball upward faster than 5 ft/s.
			if (Vy > 5) {
				CreateTrajectoryData();
			}

			return points;
		}

		/// <summary>
		/// Writes rebound velocity into RES and new spin into Wx, Wy and Wz from the impact state
		/// IC. The velocity is rotated into a frame tilted by D1 about the impact heading PHI. The
		/// normal part is reversed and scaled by EE, and the tangential part VXO is chosen so that
		/// WXO = -VXO/RAD, leaving the ball rolling without slip. Above 70 ft/s, EE and D1 depend
		/// on speed and impact angle; otherwise EE is 0.12 and D1 is 20 degrees.
		/// </summary>
		private void BouncePenner(double[] IC, double[] RES) {
			var RAD = BallDiam / 2;
			var VTOT = Math.Sqrt(Math.Pow(IC[4], 2) + Math.Pow(IC[5], 2) + Math.Pow(IC[6], 2));
			var THETA = Math.Abs(Math.Atan(IC[5] / Math.Sqrt(Math.Pow(IC[4], 2) + Math.Pow(IC[6], 2))));
			var PHI = -Math.Atan(IC[6] / IC[4]);
			double EE, D1;
			if (VTOT > 70) {
				EE = 0.51 - 0.037500000000000006 * VTOT / 33 + 0.000903 * Math.Pow(VTOT, 2) / 33 / 33;
				D1 = 15.4 * (IC[4] / 55.0) * (Pi / 2 - THETA) / (Pi / 2) * Pi / 180;
			} else {
				EE = 0.12;
				D1 = 20.0 * Pi / 180;
			}
			var COSDE = Math.Cos(D1) * Math.Cos(PHI);
			var SINDE = Math.Sin(D1);
			var COSPSI = -Math.Cos(D1) * Math.Sin(PHI);
			var COSTH = -Math.Sin(D1) * Math.Cos(PHI);
			var SINTH = Math.Cos(D1);
			var SINPSI = Math.Sin(D1) * Math.Sin(PHI);
			var SINPHI = Math.Sin(PHI);
			var WYI = 0.0;
			var COSPHI = Math.Cos(PHI);
			var VXI = IC[4] * COSDE + IC[5] * SINDE + IC[6] * COSPSI;
			var VYI = IC[4] * COSTH + IC[5] * SINTH + IC[6] * SINPSI;
			var WXI = Wx * SINPHI + Wy * WYI + Wz * COSPHI;
			var myTan = -EE * VYI;

			var VXO = 5.0 / 7.0 * VXI - 2.0 / 7.0 * WXI * RAD;
			var WXO = -VXO / RAD;
			RES[4] = COSDE * VXO + COSTH * myTan;
			RES[5] = SINDE * VXO + SINTH * myTan;
			RES[6] = COSPSI * VXO + SINPSI * myTan;
			Wx = SINPHI * WXO;
			Wy = 0;
			Wz = COSPHI * WXO;
			RES[2] = 0;
		}

	}

} // END namespace
