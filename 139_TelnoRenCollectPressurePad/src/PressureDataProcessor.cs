/*
 * Wraps pressure samples in an optional 2D noise filter chosen once at construction. The
 * constructor picks the filter from the filter type, sizing its window from the filter parameters
 * and the cell spacing, and Process runs each sample through it.
 */
using System;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.PressurePad
{
    public class PressureDataProcessor
    {
        private readonly IFilter2D _filter;

        public PressureDataProcessor(PressureDataFilterType filterType, double[] filterParameters, SIDistance2D cellSpacing)
        {
            // With None, and with any filter type that is not matched below, _filter stays null
            // and Filter only returns the result of Clone.
            if (filterType == PressureDataFilterType.None)
            {
                _filter = null;
            }
            else if (filterType == PressureDataFilterType.AreaNoiseFilter2D)
            {
                var AreaNoiseFilterParam = new Model.ProgramSettings.Hardware.AreaNoiseFilter2DParameters(filterParameters);
                // takes sensel pitch X Y and calcs rows/cols
                short rows = Convert.ToInt16((AreaNoiseFilterParam.AreaSizeMeters) / (cellSpacing.Y.Meters));
                // Convert.ToInt16 rounds to the nearest whole number, with ties going to even. For
                // example, a 0.05 m area over a 0.02 m pitch gives 2.5, which becomes 2. A
                // quotient outside the short range throws OverflowException.
                short cols = Convert.ToInt16((AreaNoiseFilterParam.AreaSizeMeters) / (cellSpacing.X.Meters));

                _filter = new AreaNoiseFilter2D(cols, rows, AreaNoiseFilterParam.T1, AreaNoiseFilterParam.T2,
                    AreaNoiseFilterParam.MinAboveThresholdCount, false);
            }
        }

        public IPressureSample Process(IPressureSample sample)
        {
            sample = Filter(sample);
            return sample;
        }

        private IPressureSample Filter(IPressureSample sample)
        {
            if(sample == null)
            {
                return null;
            }
            var maskedSample = (IPressureSample)sample.Clone();
            if (_filter != null)
            {
                // The filter reads the passed sample's Data but writes into the clone, so the
                // passed sample's Data property is not reassigned here.
                maskedSample.Data = this._filter.FilterNoise(sample.Data);
            }
            return maskedSample;
        }

    }
}
