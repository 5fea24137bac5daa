using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;

/// <summary>
/// A class that uniquely identifies a data visual by the source it was constructed from, the camera angle that 
/// will be used to render the visual, and the system state to show in the visual
/// </summary>
public sealed record DataVisualViewIdentifier
{
  /// <summary>
  /// Starts as empty rather than null so that record equality and hashing never meet a null
  /// identifier.
  /// </summary>
  public DataVisualViewIdentifier()
  {
    VideoSourceIdentifier = string.Empty;
  }

  public string VideoSourceIdentifier { get; init; }
  public ViewPort ViewPort { get; init; }
  public SystemStateEnum State { get; init; }
  public CameraAngleEnum CameraAngle { get; init; }
  /// <summary>
  /// As a record, every property counts toward equality, so two identifiers that differ only in
  /// rotation are different views.
  /// </summary>
  public int VideoRotation { get; init; }
}
