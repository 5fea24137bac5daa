/*
 * Simulates a golf ball's flight and bounces, returning a list of sampled positions.
 * GetTrajectoryData converts launch speed in mph, angles in degrees and spins in rpm to feet,
 * radians and rad/s, fills the static state with fixed air and ball values, and then calls
 * trajdata. trajdata advances the state with Euler steps, calling TrajEqu for drag, lift and
 * gravity, and interpolates the landing point. BouncePenner then replaces velocity and spin with
 * rebound values, and trajdata recurses for the next arc. Every method reads and writes the same
 * static fields, so GetTrajectoryData must run first and only one calculation can run at a time.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace JalreRen
{
    /// <summary>
    /// Golf ball trajectory calculator.
    /// </summary>
    public class TrajectoryCalculator
    {
        private const double Pi = 3.14159265358979;
        private const double g = 32.174048;
        private const double FeetToYards = 0.3333;

        /// <summary>
        /// Static, so these are shared by every instance and method. The axes are x downrange, y up
        /// and z sideways, in feet, seconds and rad/s.
        /// </summary>
        private static double Temp, Bpres, Hum, Alt, LandElev;
        private static double Dens, Visc;
        private static double BallDiam, Mass, Area, RollFactor;
        private static double Vx, Vy, Vz;
        private static double Wx, Wy, Wz;
        private static double X0, Y0, Z0;
        private static double Velocity, LaunchAngle, DispAngle;
        private static double BackSpin, SideSpin, Riflespin;
        private static int count;
        private static double[] Wind = new double[4];

        private static double cy;

        private static object[] CDParam = new object[5];
        private static object[] CLParam = new object[5];

        private static double Carry;

        /// <summary>
        /// Runs one 95 mph, 21 degree launch with 4151 rpm backspin and -300 rpm sidespin, and
        /// writes each recorded point.
        /// </summary>
        public void Main(string[] args)
        {
            foreach (var dataPoint in GetTrajectoryData(95, 21, 0, 4151, -300))
            {
                Console.WriteLine(
                    "t: {3} x:{0} y:{1} z:{2}",
                    dataPoint[0], dataPoint[1], dataPoint[2], dataPoint[3]);
            }
            Console.ReadKey();
        }

        public List<double[]> GetTrajectoryData(
            double vel, double lAngle, double dispersion, double bs, double ss)
        {
            count = 1;
            X0 = 0;
            Y0 = 0;
            Z0 = 0;
            LandElev = 0;

            // Converts mph to ft/s: 95 mph gives about 139.3 ft/s.
            Velocity = vel * 88.0 / 60.0;
            LaunchAngle = lAngle / 180.0 * Pi;
            DispAngle = 0.0;
            // Converts rpm to rad/s by multiplying by 2*Pi/60, so 4151 rpm becomes about 434.7
            // rad/s.
            BackSpin = bs * 2.0 * Pi / 60.0;
            SideSpin = ss * 2.0 * Pi / 60.0;
            Riflespin = 0;

            Temp = 70;
            Bpres = 30;
            Alt = 0;
            Wind[1] = 0.0;
            Wind[2] = 0;
            Wind[3] = 0.0;
            BallDiam = 0.14;
            Mass = 0.003146946259295691;
            Area = 0.7853981633974475 * Math.Pow(BallDiam, 2);
            RollFactor = 0.0;

            // With DispAngle zero, 139.3 ft/s at 21 degrees splits into about 130.1 ft/s forward
            // and 49.9 ft/s up, and Vz is zero.
            Vx = Velocity * Math.Cos(Conversions.ToDouble(LaunchAngle)) * Math.Cos(Conversions.ToDouble(DispAngle));
            Vy = Velocity * Math.Sin(Conversions.ToDouble(LaunchAngle));
            Vz = Velocity * Math.Sin(Conversions.ToDouble(DispAngle)) * Math.Cos(Conversions.ToDouble(LaunchAngle));
            // Backspin lies on z, and side spin lies in the x-y plane perpendicular to the launch
            // direction, so side spin tilts the lift sideways.
            Wx = Riflespin * Math.Cos(Conversions.ToDouble(DispAngle)) * Math.Cos(Conversions.ToDouble(LaunchAngle))
                 - SideSpin * Math.Cos(Conversions.ToDouble(DispAngle)) * Math.Sin(Conversions.ToDouble(LaunchAngle))
                 - BackSpin * Math.Sin(Conversions.ToDouble(DispAngle));
            Wy = Riflespin * Math.Sin(Conversions.ToDouble(LaunchAngle))
                 + SideSpin * Math.Cos(Conversions.ToDouble(LaunchAngle));
            Wz = Riflespin * Math.Sin(Conversions.ToDouble(DispAngle)) * Math.Cos(Conversions.ToDouble(LaunchAngle))
                 - SideSpin * Math.Sin(Conversions.ToDouble(DispAngle)) * Math.Sin(Conversions.ToDouble(LaunchAngle))
                 + BackSpin * Math.Cos(Conversions.ToDouble(DispAngle));

            // Adjusts pressure in inches of mercury for altitude; with Alt zero it stays 30. At 30
            // and 70 degrees, Dens comes to about 0.00233 and Visc to about 1.64e-4 in the
            // feet-based units the force terms use.
            Bpres = (double)Bpres * Math.Pow(1 - 0.0000068763 * (double)Alt, 5.2558);
            Dens = 0.00029014952749999800 + 0.0000793055625000001 * (double)Bpres - 0.00000490332959999998 * (double)Temp;
            Visc = 0.0000000232900000000000 * Math.Pow((double)Temp + 459.9, 1.5) / ((double)Temp + 675.9) / (double)Dens;

            return trajdata();
        }

        /// <summary>
        /// Equations of motion.
        /// </summary>
        private void TrajEqu(object t, double[] Y, double[] F)
        {
            double[] T = new double[4];
            double[] Wind2 = new double[4];
            double rawCD, rawCL;
            double Cd = 1, Cl = 1;

            // Air speed relative to the ball, with the wind components added to the ball velocity.
            double PrelVel = Math.Sqrt(
                Math.Pow(Y[4] + Wind[1], 2) + Math.Pow(Y[5] + Wind[2], 2) + Math.Pow(Y[6] + Wind[3], 2));
            // Spin is held constant through the flight, so Wtot is the launch spin magnitude; with
            // all spin zero, the lift direction below is left at zero.
            double Wtot = Math.Sqrt(Math.Pow(Wx, 2) + Math.Pow(Wy, 2) + Math.Pow(Wz, 2));

            // Reynolds number in units of 100000, about 1.19 at launch.
            double RE = PrelVel * BallDiam / Visc / 100000.0;
            // Spin ratio is surface speed over air speed; with 434.7 rad/s and 139.3 ft/s it is
            // about 0.22.
            double SpinRat = Wtot * Conversions.ToDouble(BallDiam) / 2.0 / Conversions.ToDouble(PrelVel);
            double Spin = (Wtot / 2.0 / Pi) * 60.0;

            // Only the spin ratio changes these coefficients; at 0.22 they come to about 0.297 and
            // 0.27.
            rawCD = NewCD(RE, Spin, SpinRat, 0);
            rawCL = NewCL(RE, Spin, SpinRat, 0);

            // Force is the coefficient times dynamic pressure times area. At launch the drag is
            // about 0.103 lbf, a deceleration near 33 ft/s^2.
            double QBA = Cd * rawCD * Dens * Area * Math.Pow(PrelVel, 2) / 2.0;
            double QS = Cl * rawCL * Dens * Area * Math.Pow(PrelVel, 2) / 2.0;

            // Unit vector of the relative air velocity; drag acts against it.
            T[1] = (Y[4] + Wind[1]) / PrelVel;
            T[2] = (Y[5] + Wind[2]) / PrelVel;
            T[3] = (Y[6] + Wind[3]) / PrelVel;

            if (Wtot > 0)
            {
                // Lift direction is the unit spin axis crossed with that vector. Backspin along +z
                // with flight along +x gives +y, so backspin lifts.
                Wind2[1] = (Wy / Wtot * T[3] - Wz / Wtot * T[2]);
                Wind2[2] = (Wz / Wtot * T[1] - Wx / Wtot * T[3]);
                Wind2[3] = (Wx / Wtot * T[2] - Wy / Wtot * T[1]);
            }

            // The arrays are 1-based: indices 1 to 3 hold position and 4 to 6 hold velocity.
            // Gravity acts only on the vertical component.
            F[1] = Y[4];
            F[2] = Y[5];
            F[3] = Y[6];
            F[4] = ((-T[1]) * QBA + Wind2[1] * QS) / Mass;
            F[5] = ((-T[2]) * QBA + Wind2[2] * QS) / Mass - g;
            F[6] = ((-T[3]) * QBA + Wind2[3] * QS) / Mass;
        }

        private double NewCD(double RE, double Spin, double SR, double Vel)
        {
            // Drag grows with the square of the spin ratio and reaches the 0.5 cap near a spin
            // ratio of 0.39.
            double cd = 0.2 + 2.0 * Math.Pow(SR, 2);
            if (Operators.ConditionalCompareObjectGreater(cd, 0.5, false)) cd = 0.5;
            return cd;
        }

        private double NewCL(double RE, double Spin, double SR, double Vel)
        {
            // Lift rises linearly from 0.05 and reaches the 0.4 cap at a spin ratio of 0.35.
            double cl = 0.05 + 1.0 * SR;
            if (Operators.ConditionalCompareObjectGreater(cl, 0.4, false)) cl = 0.4;
            return cl;
        }

        /// <summary>
        /// Trajectory integrator.
        /// </summary>
        private List<double[]> trajdata()
        {
            List<double[]> dataList = new List<double[]>();

            int NE = 6;
            // Time step of 1/120 s.
            double h = 0.008333333;
            double t = 0;

            double[] IC = new double[7];
            double[] YY = new double[7];
            double[] d1Y = new double[7], H = new double[7], Yp = new double[7];
            double[] LandIC = new double[7];

            IC[1] = X0;
            IC[2] = Y0;
            IC[3] = Z0;
            IC[4] = Vx;
            IC[5] = Vy;
            IC[6] = Vz;

            TrajEqu(t, IC, d1Y);
            bool BallNos = false;

            while (!BallNos)
            {
                for (int i = 1; i <= NE; i++)
                {
                    // YY equals IC at this point, so the derivatives come from the start of the
                    // step, which makes this a forward Euler step.
                    YY[i] = IC[i];
                }
                t = t + h;

                TrajEqu(t, YY, d1Y);
                for (var i = 1; i <= NE; i++)
                {
                    H[i] = d1Y[i] * h;
                    // Yp keeps the previous state so the ground crossing can be interpolated after
                    // the loop.
                    Yp[i] = IC[i];
                    IC[i] = IC[i] + H[i];
                }

                // count starts at 1 and the first two steps both bring it to 3, so those steps
                // never end the flight; a ball launched at ground level can rise first.
                if ((count > 2) && (IC[2] < LandElev))
                {
                    BallNos = true;
                }

                if (!BallNos)
                {
                    count = count + 1;
                    //post record
                    double[] x = { ((count - 1) * h), ((double)IC[1] / 3.0), (double)IC[2], ((double)IC[3] / 3.0), 0.0 };
                    // Each record holds time, x in yards, height still in feet, z in yards, and a
                    // zero. Time (count - 1) * h equals t, so the first record is at 1/120 s.
                    dataList.Add(x);
                }
                TrajEqu(t, IC, d1Y);
            }

            for (int i = 1; i <= NE; i++)
            {
                // Linearly interpolates the whole state to where height equals LandElev; going
                // from 0.5 ft above to 0.3 ft below gives a fraction of 0.625.
                LandIC[i] = Yp[i] + (IC[i] - Yp[i]) * ((double)LandElev - (double)Yp[2]) / ((double)IC[2] - (double)Yp[2]);
            }

            count = count + 1;
            // Carry distance in yards.
            Carry = (LandIC[1] / 3);

            // BouncePenner writes the rebound velocities into IC and the new spin into the
            // statics; together with the landing point they become the next arc's start.
            BouncePenner(LandIC, IC);
            Vx = IC[4];
            Vy = IC[5];
            Vz = IC[6];
            X0 = LandIC[1];
            Y0 = LandIC[2];
            Z0 = LandIC[3];

            // Another arc is flown only while the rebound upward speed exceeds 5 ft/s; the
            // recursive call starts from the values set above.
            if (Operators.ConditionalCompareObjectGreater(Vy, 5, false)) trajdata();

            return dataList;
        }

        private static void BouncePenner(double[] IC, double[] RES)
        {
            double TA;
            var rad = (double)BallDiam / 2.0;

            double VEL = Math.Sqrt(Math.Pow(IC[4], 2) + Math.Pow(IC[5], 2) + Math.Pow(IC[6], 2));
            // TA is the impact angle below horizontal, and PsiXZ is the heading in the ground
            // plane.
            TA = Math.Abs(Math.Atan(IC[5] / Math.Sqrt(Math.Pow(IC[4], 2) + Math.Pow(IC[6], 2))));

            var PsiXZ = -Math.Atan(IC[6] / IC[4]);
            double Theta = 0.34906585039886556;
            double coR = 0.12;

            // Above 70 ft/s the restitution depends on speed (100 ft/s gives about 0.405), and the
            // tilt Theta depends on forward speed and impact angle: vx of 80 ft/s at 0.7 rad gives
            // about 12.4 degrees.
            if (VEL > 70)
            {
                coR = 0.51 - 0.0375 * VEL / 33.0 + 0.000903 * Math.Pow(VEL, 2) / 33.0 / 33.0;
                Theta = 15.4 * (IC[4] / 55) * (1.5707963267948950 - TA) / 1.5707963267948950 * Pi / 180;
            }
            else
            {
                coR = 0.12;
                Theta = 0.34906585039886556;
            }

            // Rows of a rotation into a frame tilted by Theta and turned by PsiXZ. Row 1 runs
            // along the surface, row 2 is the normal, and row 3 is the horizontal axis across the
            // path.
            var a11 = Math.Cos(Theta) * Math.Cos(PsiXZ);
            var a12 = Math.Sin(Theta);
            var a13 = -Math.Cos(Theta) * Math.Sin(PsiXZ);
            var a21 = -Math.Sin(Theta) * Math.Cos(PsiXZ);
            var a22 = Math.Cos(Theta);
            var a23 = Math.Sin(Theta) * Math.Sin(PsiXZ);
            var a31 = Math.Sin(PsiXZ);
            var a32 = 0.0;
            var a33 = Math.Cos(PsiXZ);

            double VELDE = IC[4] * a11 + IC[5] * a12 + IC[6] * a13;
            double VELN = IC[4] * a21 + IC[5] * a22 + IC[6] * a23;
            double OMUP = Wx * a31 + Wy * a32 + Wz * a33;

            // Normal speed reverses, scaled by coR. Tangential speed becomes the uniform-sphere
            // rolling value 5/7 v - 2/7 omega r, and the spin is set to match it, so the ball
            // leaves without slipping.
            double VelUp = -coR * VELN;
            double BackRat = 5.0 / 7.0 * VELDE - 2.0 / 7.0 * OMUP * rad;
            var VelAng = -BackRat / rad;

            // Multiplying by the transposed rows maps the results back to x, y and z. Wy becomes
            // zero because the new spin axis is horizontal.
            RES[4] = a11 * BackRat + a21 * VelUp;
            RES[5] = a12 * BackRat + a22 * VelUp;
            RES[6] = a13 * BackRat + a23 * VelUp;
            Wx = a31 * VelAng;
            Wy = 0.0;
            Wz = a33 * VelAng;

            // Resets the height to ground level.
            RES[2] = 0.0;
        }
    }
}
