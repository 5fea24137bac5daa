/*
 * Turns a dictionary of channel values into a RawForceSample that carries every V1 channel, and
 * keeps a list of force samples together with its zero sample. Create copies the input, fills the
 * channels it lacks, then flattens the result into parallel channel and value arrays.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Collect.Core.ForcePlate
{
  public static class ForceSampleFactory
  {
    /// <summary>
    /// The V1 data channels followed by the reserved channels, built once when the class is first
    /// used.
    /// </summary>
    static readonly int[] AllChannels = BuildAllChannels();

    static int[] BuildAllChannels()
    {
      var v1 = ForcePlateDataChannels.V1Indices.AllChannels;
      var v1R = ForcePlateDataChannels.V1Indices.ReservedChannels;
      var combined = new int[v1.Count + v1R.Count];
      for (int i = 0; i < v1.Count; i++) combined[i] = v1[i];
      for (int i = 0; i < v1R.Count; i++) combined[v1.Count + i] = v1R[i];
      return combined;
    }

    public static RawForceSample Create(Dictionary<int, float> values, TimeSpan time)
    {
      if (time == TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException(nameof(time), $"{nameof(TimeSpan)}.{nameof(TimeSpan.Zero)} is not a valid timespan for a {nameof(ForceSample)}");
      }

      // Copied so that filling in the missing channels leaves the caller's dictionary unchanged.
      var filled = new Dictionary<int, float>(values);

      // Each channel of AllChannels missing from the input is added with 0, and input channels
      // outside AllChannels are kept.
      for (int i = 0; i < AllChannels.Length; i++)
      {
        var channel = AllChannels[i];
        if (!filled.ContainsKey(channel))
        {
          filled.Add(channel, 0.0f);
        }
      }

      int n = filled.Count;
      int[] channels = new int[n];
      float[] data = new float[n];

      int k = 0;
      // One pass fills both arrays, so channels[k] and data[k] always belong to the same channel.
      foreach (var kvp in filled)
      {
        channels[k] = kvp.Key;
        data[k] = kvp.Value;
        k++;
      }

      return new RawForceSample(channels, data, time);
    }
  }

  public class ForceSampleList
  {
    public static ForceSampleList Empty { get; } =
      new ForceSampleList(Array.Empty<ForceSample>(), ForceSample.Empty);

    public ForceSampleList(IReadOnlyList<ForceSample> frames, ForceSample zero)
    {
      Samples = frames ?? throw new ArgumentNullException(nameof(frames));
      Zero = zero ?? throw new ArgumentNullException(nameof(zero));
    }

    public ForceSampleList(IEnumerable<ForceSample> frames, ForceSample zero)
      : this(frames as IReadOnlyList<ForceSample> ?? frames.ToList().AsReadOnly(), zero)
    {
    }

    /// <summary>
    /// A null predicate keeps every sample. The zero sample is carried over unchanged, and the
    /// constructor materializes the filtered sequence into a list.
    /// </summary>
    public ForceSampleList Copy(Func<ForceSample, bool> predicate = null)
    {
      static bool All(ForceSample s) => true;
      return new ForceSampleList(Samples.Where(predicate ?? All), Zero);
    }

    public int Count => Samples.Count;

    public IReadOnlyList<ForceSample> Samples { get; }
    public ForceSample Zero { get; }

    public ForceSample this[int index] => Samples[index];
  }
}
