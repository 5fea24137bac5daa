/*
 * Holds pressure samples in a ThreadSafeRingQueue whose length is given at construction, and takes
 * its filter type and parameters from the program's hardware settings when it is built. Samples
 * are added one at a time and read back as a list, and Clone copies the filter settings and every
 * queued sample into a plain PressureData.
 */
using System.Collections.Generic;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Common
{
    public class PressureDataRingBuffer : IPressureData
    {
        private readonly ThreadSafeRingQueue<IPressureSample> _ringBuffer;

        public PressureDataRingBuffer(int ringBufferLength)
        {
            _ringBuffer = new ThreadSafeRingQueue<IPressureSample>(ringBufferLength);

            // Filter defaults come from the configured motion plate version; custom pad settings
            // replace only the parameters, looked up by FilterType, which is why FilterType is
            // assigned first.
            var version = MotionPlateSpecifications.GetFromVersionNumber(ProgramSettings.SettingsModel.Instance.Hardware.MotionPlateVersion);
            var padSettings = ProgramSettings.SettingsModel.Instance.Hardware.PressurePad;
            
            int filterType;
            double[] filterParameters;
            version.PressurePad.GetDefaultFilterSettings(out filterType, out filterParameters);
            FilterType = (PressureDataFilterType)filterType;
            if (padSettings.UseCustomFilterSettings)
            {
                filterParameters = padSettings.GetCustomFilterSettings(FilterType);
            }
            FilterParameters = filterParameters;
        }

        public IList<IPressureSample> Samples
        {
            get
            {
                // PeekAll gives back the queued samples as a list; Clone depends on this list.
                return _ringBuffer.PeekAll();
            }
        }

        public int Count
        {
            get { return _ringBuffer.Count; }
        }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        public PressureDataFilterType FilterType { get; set; }

        public double[] FilterParameters { get; set; }

        public void Clear()
        {
            _ringBuffer.DequeueAll();
        }

        public void AddData(IPressureSample sample)
        {
            // Null samples are ignored here rather than rejected as in PressureData.AddData.
            if (sample == null) return;
            _ringBuffer.Enqueue(sample);
        }

        public IPressureData Clone()
        {
            // The copy is a PressureData, not a ring buffer, so it keeps at most 500 samples and
            // throws on a sample whose rows or columns differ from the first.
            var clone = new PressureData();

            clone.FilterType = FilterType;
            if (FilterParameters != null)
            {
                clone.FilterParameters = (double[])FilterParameters.Clone();
            }

            foreach (IPressureSample sample in Samples)
            {
                var clonedSample = (IPressureSample)sample.Clone();
                clone.AddData(clonedSample);
            }

            return clone;
        }
    }
}
