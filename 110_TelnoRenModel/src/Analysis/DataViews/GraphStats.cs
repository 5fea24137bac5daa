/*
 * Computes summary statistics over a non-empty series of time samples, each at most once and only
 * when first read. The constructor copies the samples into parallel value and seconds arrays and
 * sets up three lazy computations. Min, Max, Average and AbsMax come from one pass over the
 * samples. RatesOfChange come from a cubic spline through the arrays. The rate extremas are then
 * taken from that list, so reading them also builds the rates. Create turns null or empty input
 * into a null result instead of an exception.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelnoRen.Model.Analysis.DataViews;
public sealed class GraphStats
{
   /// <summary>
   /// Parallel to Samples: index i of both arrays holds the data and time of Samples[i], in the
   /// order given, and both are fed to the spline.
   /// </summary>
   private readonly double[] _values;
   private readonly double[] _timeSeconds;
   /// <summary>
   /// All four results come from a single loop, run on the first read of any of Min, Max, Average
   /// or AbsMax.
   /// </summary>
   private readonly Lazy<(TimeSample<double> Min, TimeSample<double> Max, double Avg, TimeSample<double> AbsMax)> _statsLazy;
   private readonly Lazy<List<TimeSample<double>>> _ratesOfChangeLazy;
   /// <summary>
   /// Reads RatesOfChange, so the spline is built first if it has not been already.
   /// </summary>
   private readonly Lazy<(TimeSample<double> MaxRateOfChange, TimeSample<double> MinRateOfChange)> _rateOfChangeExtremasLazy;

   public GraphStats(IEnumerable<TimeSample<double>> values)
   {
      ArgumentNullException.ThrowIfNull(values);
      Samples = values.ToList();

      // Empty input is rejected here because every lazy computation starts from element 0 with no
      // further guard.
      if (Samples.Count == 0)
      {
         throw new ArgumentException("Cannot be empty.", nameof(values));
      }

      int sampleCount = Samples.Count;

      _values = new double[sampleCount];
      _timeSeconds = new double[sampleCount];

      for (int i = 0; i < _timeSeconds.Length; ++i)
      {
         _values[i] = Samples[i].Data;
         _timeSeconds[i] = Samples[i].Time.TotalSeconds;
      }

      // Stats
      //
      _statsLazy = new Lazy<(TimeSample<double> Min, TimeSample<double> Max, double Avg, TimeSample<double> AbsMax)>(() =>
      {
         // Seeded with the first sample and compared strictly, so ties keep the earliest sample.
         // For data 3, 1, 3, Max is the sample at index 0.
         var min = Samples[0];
         var max = Samples[0];
         var sum = Samples[0].Data;

         for (int i = 1; i < Samples.Count; ++i)
         {
            var s = Samples[i];
            sum += s.Data;

            if (s.Data < min.Data)
               min = s;

            if (s.Data > max.Data)
               max = s;
         }

         var avg = sum / Samples.Count;
         // A tie in magnitude picks the minimum. For min -5 and max 5, AbsMax is the -5 sample.
         var absMax = Math.Abs(min.Data) >= Math.Abs(max.Data) ? min : max;
         return (min, max, avg, absMax);
      });

      // Rates of change
      //
      _ratesOfChangeLazy = new Lazy<List<TimeSample<double>>>(CalcRatesOfChange);

      // Rates of change extremas
      //
      _rateOfChangeExtremasLazy = new Lazy<(TimeSample<double> MaxRateOfChange, TimeSample<double> MinRateOfChange)>(() =>
      {
         var roc = RatesOfChange;
         // The list is never empty, because CalcRatesOfChange returns one entry per sample and
         // there is at least one sample.
         var max = roc[0];
         var min = roc[0];

         for (int i = 1; i < roc.Count; ++i)
         {
            if (roc[i].Data > max.Data)
               max = roc[i];

            if (roc[i].Data < min.Data)
               min = roc[i];
         }
         return (max, min);
      });
   }

   public TimeSample<double> Min => _statsLazy.Value.Min;
   public TimeSample<double> Max => _statsLazy.Value.Max;
   public double Average => _statsLazy.Value.Avg;

   /// <summary>
   /// The sample with largest absolute max value.
   /// </summary>
   public TimeSample<double> AbsMax => _statsLazy.Value.AbsMax;

   public TimeSample<double> MaxRateOfChange => _rateOfChangeExtremasLazy.Value.MaxRateOfChange;
   public TimeSample<double> MinRateOfChange => _rateOfChangeExtremasLazy.Value.MinRateOfChange;

   public List<TimeSample<double>> Samples { get; }

   public List<TimeSample<double>> RatesOfChange => _ratesOfChangeLazy.Value;

   private List<TimeSample<double>> CalcRatesOfChange()
   {
      // The rates are slopes of a cubic spline through every sample, taken at each sample time,
      // rather than differences between neighbours. A single sample has a rate of zero.
      if (_timeSeconds.Length < 2)
      {
         // The zero rate is stamped with that sample's own time.
         return new List<TimeSample<double>> { new TimeSample<double>(TimeSpan.FromSeconds(_timeSeconds[0]), 0.0) };
      }

      var spline = MathNet.Numerics.Interpolate.CubicSpline(_timeSeconds, _values);

      var t = new List<TimeSample<double>>(_timeSeconds.Length);

      for (int i = 0; i < _timeSeconds.Length; ++i)
      {
         // The slope is in data units per second, because the spline's x values are TotalSeconds.
         var value = spline.Differentiate(_timeSeconds[i]);
         t.Add(new TimeSample<double>(TimeSpan.FromSeconds(_timeSeconds[i]), value));
      }

      return t;
   }

   public override string ToString()
   {
      var sb = new StringBuilder();

      sb.AppendLine("--- GraphStats ---");
      // Building this text reads every property, so it triggers all three lazy computations.
      sb.AppendLine($"Abs max: {AbsMax}");
      sb.AppendLine($"Average: {Average}");
      sb.AppendLine($"Maximum: {Max}");
      sb.AppendLine($"Maximum rate of change: {MaxRateOfChange}");
      sb.AppendLine($"Minimum: {Min}");
      sb.AppendLine($"Minimum rate of change: {MinRateOfChange}");
      sb.AppendLine($"# of rates of change: {RatesOfChange.Count}");
      sb.AppendLine($"# Samples: {Samples.Count}");
      sb.AppendLine($"# time seconds: {_timeSeconds.Length}");
      sb.AppendLine($"# values: {_values.Length}");

      return sb.ToString();
   }

   public static GraphStats? Create(IList<TimeSample<double>>? values)
   {
      // When IsNullOrEmpty reports false, the constructor runs. Otherwise null is returned rather
      // than letting the constructor throw.
      return values.IsNullOrEmpty() == false ? new GraphStats(values!) : null;
   }
}
