/*
 * Batch of raw force samples read from one force plate, tagged with the plate's data version and
 * identifier. It can validate or zero-adjust every frame in turn.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed class RawForceSampleList : IValidate
  {
    readonly IReadOnlyList<RawForceSample> _frames;

    public RawForceSampleList(ForcePlateDataVersion forcePlateDataVersion, ForcePlateIdentifier identifier, IReadOnlyList<RawForceSample> rawData )
    {
      // Null raw data is rejected here; the given list itself is kept, not copied.
      _frames = rawData ?? throw new ArgumentNullException(nameof(rawData));
      ForcePlateDataVersion = forcePlateDataVersion;
      Identifier = identifier;
    }

    public ForcePlateIdentifier Identifier { get; }
    public ForcePlateDataVersion ForcePlateDataVersion { get; }
    public IReadOnlyList<RawForceSample> Frames => _frames;

    public void Validate()
    {
      var frames = _frames;

      foreach (var frame in frames)
      {
        // Each frame's validation throws on its own, so the first invalid frame stops the loop.
        frame.Validate();
      }
    }

    public void SubtractZeroFrame(RawForceSample zeroSample)
    {
      var frames = _frames;

      for (int i = 0; i < frames.Count; i++)
      {
        var data = frames[i];
        data.Subtract(zeroSample);
      }
    }
  }
}
