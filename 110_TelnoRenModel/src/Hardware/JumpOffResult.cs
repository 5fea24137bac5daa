/*
 * Immutable result of a jump-off capture: either a full set of statistics with the last force
 * sample, or only a success flag. Values are set once in a constructor and read through get-only
 * properties, and ToString renders them all as a multi-line text block.
 */
using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace TelnoRen.Model.Hardware
{
	public class JumpOffResult
	{
		public ForceSample LastFrame
		{
			get;
		}

		public double Factor
		{
			get;
		}

		public bool Success
		{
			get;
		}

		public double Average
		{
			get;
		}

		public double StandardDeviation
		{
			get;
		}

		public double StandardDeviationCenterOfPressureX
		{
			get;
		}

		public double StandardDeviationCenterOfPressureY
		{
			get;
		}

		public JumpOffResult(ForceSample lastFrame, double factor, bool success, double average, double standardDeviation, double standardDeviationCopX, double standardDeviationCopY)
		{
			LastFrame = lastFrame;
			Factor = factor;
			Success = success;
			Average = average;
			StandardDeviation = standardDeviation;
			StandardDeviationCenterOfPressureX = standardDeviationCopX;
			StandardDeviationCenterOfPressureY = standardDeviationCopY;
		}

		/// <summary>
		/// Leaves every other property at its default, so the doubles read 0 and LastFrame is null,
		/// which ToString copes with.
		/// </summary>
		public JumpOffResult(bool success)
		{
			Success = success;
		}

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine("--- JumpOffCaptureResult ---");
			b.AppendLine($"Success: {Success}");
			b.AppendLine($"Average: {Average}");
			b.AppendLine($"Standard Deviation: {StandardDeviation}");
			b.AppendLine($"Standard Deviation, CoP X: {StandardDeviationCenterOfPressureX}");
			b.AppendLine($"Standard Deviation, CoP Y: {StandardDeviationCenterOfPressureY}");
			b.AppendLine($"Factor: {Factor}");
			// The null-conditional keeps a result built from the success-only constructor from
			// throwing; the line then shows an empty value before "ms".
			b.AppendLine($"Last frame, timespan: {LastFrame?.Time.Milliseconds} ms");
			b.AppendLine($"Last frame, data: {LastFrame}");
			return b.ToString();
		}
	}
}
