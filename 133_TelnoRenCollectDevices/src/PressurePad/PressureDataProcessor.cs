using System.Windows;
using TelnoRen.Collect.Common.Pressure;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.Devices.PressurePad
{
  /// <summary>
  /// Produces a filtered copy of each pressure sample; the filter is chosen once in the constructor
  /// and never changes afterwards.
  /// </summary>
  public class PressureDataProcessor
  {
    private readonly IFilter2D _filter;

    public PressureDataProcessor(PressureDataFilterType filterType,
                                 double[] filterParameterValues, SIDistance2D cellSpacing)
    {
      // With NoFilter the constructor returns here, so FilterType, FilterParameters and
      // CellSpacing are never assigned on this path.
      if (filterType == PressureDataFilterType.NoFilter)
      {
        _filter = null;
        return;
      }

      if (filterType == PressureDataFilterType.AreaNoiseFilter2D)
      {
        var filterParams = new AreaNoiseFilter2DParameters(filterParameterValues);
        // Cell spacing is passed in meters, X then Y, as the filter's cell size.
        _filter = new AreaNoiseFilter2D(new Size(cellSpacing.Meters.X, cellSpacing.Meters.Y), filterParams, false);
      }

      FilterType = filterType;
      FilterParameters = filterParameterValues;
      CellSpacing = cellSpacing;
    }

    public SIDistance2D CellSpacing { get; private set; }

    /// <summary>
    /// Validation of the parameters will take place in the IFilter2D interface implementation,
    /// but you can check the filter object after setting them to see if it changed.
    /// </summary>
    public double[] FilterParameters
    {
      get { return _filter != null ? _filter.Parameters : null; }
      set { if (_filter != null) _filter.Parameters = value; }
    }

    public PressureDataFilterType FilterType { get; private set; }

    /// <summary>
    /// Apply any transforms and filters to the data
    /// </summary>
    /// <param name="sample">Sample to process. Will not be altered.</param>
    /// <returns>The processed sample.</returns>
    public IPressureSample Process(IPressureSample sample)
    {
      return Filter(sample);
    }

    /// <summary>
    /// A null sample gives null. Otherwise the result is always a clone, so the caller's sample
    /// keeps its original data even when no filter is set.
    /// </summary>
    private IPressureSample Filter(IPressureSample sample)
    {
      if (sample == null)
        return null;
      
      var filteredSample = (IPressureSample)sample.Clone();
      if (_filter != null)
      {
        // Reads from the original sample's data and stores the filtered result on the clone.
        filteredSample.Data = _filter.FilterNoise(sample.Data);
      }
      return filteredSample;
    }
  }
}
