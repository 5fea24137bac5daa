/*
 * Turns the four corner readings of a force plate into a centre of gravity position, a total
 * weight, a mean weight over sampled buffers and a percentage offset relative to a stance. Plate
 * geometry comes from the ForcePlateVersion: its Center and its FrontRightZ and BackLeftZ corners.
 * The percentage conversion scales sideways offsets by half the stance width and front-back
 * offsets by half a fixed 0.2 m foot length.
 */
using System;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using DataInfo = TelnoRen.Model.Common.DataInfo;
using DataVector = TelnoRen.Model.Common.DataVector;

namespace TelnoRen.Model.DataComputation.Hardware
{
	public class PlatformComputation
	{
		private readonly ForcePlateVersion _fpVersion;
		private readonly SIDistance2D _center;
		private readonly SIDistance _averageFootLength = SIDistance.FromMeters(0.2);
		public PlatformComputation(ForcePlateVersion fpVersion)
		{
			_fpVersion = fpVersion;
			_center = _fpVersion.Center;
		}

		public SIDistance2D ComputeCOGPosition(bool golferIsLinks, double frontLeft, double frontRight, double backLeft, double backRight)
		{
			var right = frontRight + backRight;
			var left = frontLeft + backLeft;
			var front = frontLeft + frontRight;
			var back = backLeft + backRight;
			var totalForce = front + back;
			// Below a total of 3 the plate is treated as unloaded and the plate center is
			// returned, which also avoids dividing by a near-zero total.
			if (totalForce < 3)
				return _center;

			// Normalised balance in the range -1 to 1 for non-negative forces; e.g. FL 10, FR 30,
			// BL 10, BR 50 gives x = (80-20)/100 = 0.6 and y = (40-60)/100 = -0.2.
			var x = (right - left) / totalForce;
			var y = (front - back) / totalForce;

			// For Links golfers both axes are mirrored around the plate center.
			var flipLineFactor = golferIsLinks ? -1 : 1;
			var frontRightOfForceCenter = _fpVersion.FrontRightZ;
			var backLeftOfForceCenter = _fpVersion.BackLeftZ;
			// Half the span between the two corners, so x = ±1 lands exactly on a corner
			// coordinate.
			var halfXOffset = (frontRightOfForceCenter.X - backLeftOfForceCenter.X) / 2;
			var halfYOffset = (frontRightOfForceCenter.Y - backLeftOfForceCenter.Y) / 2;
			var xm = flipLineFactor * x * halfXOffset + _center.X;
			var ym = flipLineFactor * y * halfYOffset + _center.Y;
			return new SIDistance2D(xm, ym);
		}

		public SIMass ComputeWeight(DataInfo frontLeft, DataInfo frontRight, DataInfo backLeft, DataInfo backRight)
		{
			// Each corner may be in either force or mass units; any other unit throws before
			// conversion.
			if (
				!(SIUnits.IsForce(frontLeft.Unit) || SIUnits.IsMass(frontLeft.Unit)) ||
				!(SIUnits.IsForce(frontRight.Unit) || SIUnits.IsMass(frontRight.Unit)) ||
				!(SIUnits.IsForce(backLeft.Unit) || SIUnits.IsMass(backLeft.Unit)) ||
				!(SIUnits.IsForce(backRight.Unit) || SIUnits.IsMass(backRight.Unit)))
			{
				throw new TelnoRenException("All parameters need to be metric forces in order to calculate weight.");
			}
			double frontLeftWeight = frontLeft.ConvertTo(SIUnitTypes.Mass).Value;
			double frontRightWeight = frontRight.ConvertTo(SIUnitTypes.Mass).Value;
			double backLeftWeight = backLeft.ConvertTo(SIUnitTypes.Mass).Value;
			double backRightWeight = backRight.ConvertTo(SIUnitTypes.Mass).Value;
			return SIMass.FromKilograms(frontLeftWeight + frontRightWeight + backLeftWeight + backRightWeight);
		}

		public SIMass ComputeMeanWeight(DataVector[] samples)
		{
			// Corner channels are taken by fixed index: 4 front left, 5 front right, 2 back left,
			// 3 back right.
			var frontLeft = samples[4];
			var frontRight = samples[5];
			var backLeft = samples[2];
			var backRight = samples[3];
			if (frontLeft.Count != frontRight.Count || frontLeft.Count != backLeft.Count || frontLeft.Count != backRight.Count)
				throw new TelnoRenException("The buffers were not of equal lengths.");
			var sampleCount = frontLeft.Count;
			var totalWeight = SIMass.FromKilograms(0);
			for (int i = 0; i < sampleCount; i++)
				totalWeight += ComputeWeight(frontLeft.Get(i), frontRight.Get(i), backLeft.Get(i), backRight.Get(i));
			// Averages the summed per-sample weights.
			return totalWeight / sampleCount;

		}

		public PointD COGPositionToPercent(IStanceInfo stance, SIDistance2D cogPosition)
		{
			if (stance == null)
				throw new ArgumentNullException("stance", "Can't compute COG in percent without a stance to relate percentage to.");
			// The reference point is the midpoint between the two foot centres.
			var starPosition = (stance.LeftFoot.Analysis.Center + stance.RightFoot.Analysis.Center) / 2;
			var dif = cogPosition - starPosition;
			// Offsets are clamped to ±100; e.g. a front-back offset of 0.05 m over half the 0.2 m
			// foot length gives 0.05 / 0.1 × 100 = 50.
			var x = Math.Max(-100, Math.Min(100, dif.X.Meters / (stance.StanceWidth.Meters / 2) * 100));
			var y = Math.Max(-100, Math.Min(100, dif.Y.Meters / (_averageFootLength.Meters / 2) * 100));
			return new PointD(x, y);
		}
	}
}
