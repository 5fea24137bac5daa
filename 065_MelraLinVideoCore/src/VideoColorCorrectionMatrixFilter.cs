/*
 * Holds colour correction settings: a mode, a sensor type, an optional custom 3x3 matrix and
 * offset, and an output clamp flag.
 */
using System.Numerics;

namespace MelraLin.Video.Core;

public sealed record VideoColorCorrectionMatrixFilter()
{
	public CcmMode Mode { get; init; } = CcmMode.Auto;

	public CameraSensorDatabase.SensorType SensorType { get; init; } = CameraSensorDatabase.SensorType.Unknown;

	public float[]? CustomMatrix3x3 { get; init; }

	public float[]? CustomOffset3 { get; init; }

	public bool ClampOutput { get; init; } = true;

	/// <summary>
	/// Custom mode with the 3x3 unit matrix and no offset.
	/// </summary>
	public static VideoColorCorrectionMatrixFilter Identity { get; } = new()
	{
		Mode = CcmMode.Custom,
		CustomMatrix3x3 = new[]
		{
			1f, 0f, 0f,
			0f, 1f, 0f,
			0f, 0f, 1f
		},
		CustomOffset3 = null,
		ClampOutput = true
	};

	public enum CcmMode
	{
		Auto,
		Custom,
		// Names the video filters' colour grade (041) uses.
		SensorProfile = Auto, // matrix from the sensor profile
		/// <summary>
		/// This equals Custom and SensorProfile equals Auto, so the enum has only two distinct
		/// values.
		/// </summary>
		CustomMatrix3x3 = Custom,
	}
}
