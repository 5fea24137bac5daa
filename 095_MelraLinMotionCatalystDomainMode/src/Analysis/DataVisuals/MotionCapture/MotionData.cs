/*
 * Stores per-joint motion samples, each an optional translation and a rotation, together with the
 * capture frame rate.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

public sealed class MotionData
{
	public Dictionary<Joint, List<MotionDataEntry>> Data { get; } = new();
	
	public double Fps { get; set; }
	
	/// <summary>
	/// Takes the entry count of whichever joint enumerates first, so all joint lists must share one
	/// length; an empty map gives 0.
	/// </summary>
	public int FrameCount => Data.Count > 0 ? Data.FirstOrDefault().Value.Count : 0;
}

public readonly struct MotionDataEntry(Vector3? translation, Quaternion rotation)
{
	public Vector3? Translation { get; } = translation;
	
	public Quaternion Rotation { get; } = rotation;
	
	public override string ToString()
	{
		return $"Translation: {Translation}, Rotation: {Rotation}";
	}
}
