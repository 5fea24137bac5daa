/*
 * Keeps recent pressure pad samples in a fixed-length ring queue, along with the filter type and
 * filter parameters for them. The constructor takes the default filter from the motion plate
 * version named in the global hardware settings. When those settings ask for custom filter
 * settings, it swaps in custom parameters for that filter type. Clone copies the filter settings
 * and deep-copies each sample into a plain PressureData.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Installation;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad
{
    public class PressureDataRingBuffer : IPressureData
    {
        /// <summary>
        /// Not readonly, because Clear swaps in a fresh queue.
        /// </summary>
        private RingQueue<IPressureSample> _ringBuffer;
        private readonly int _ringBufferLength;

        public PressureDataRingBuffer(int ringBufferLength)
        {
            _ringBufferLength = ringBufferLength;
            _ringBuffer = new RingQueue<IPressureSample>(ringBufferLength);
            // The constructor reads SettingsModel.Instance, so the hardware settings must be
            // loaded before any buffer is created.
            MotionPlateVersion version = MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion);
            var pressurePadSettings = SettingsModel.Instance.Hardware.PressurePad;
            int defaultFilterType;
            double[] defaultParams;
            version.PressurePad.GetDefaultFilterSettings(out defaultFilterType, out defaultParams);
            FilterType = (PressureDataFilterType)defaultFilterType;
            // Custom parameters are looked up for the default filter type chosen just above. The
            // filter type itself is never overridden.
            if (pressurePadSettings.UseCustomFilterSettings)
            {
                defaultParams = pressurePadSettings.GetCustomFilterSettings(FilterType);
            }
            FilterParameters = defaultParams;
        }

        public IList<IPressureSample> Samples => _ringBuffer.ToList();

        public int Count => _ringBuffer.Count;
        public int Rows
        {
            get;
            private set;
        }
        public int Columns
        {
            get;
            private set;
        }

        public PressureDataFilterType FilterType
        {
            get;
            set;
        }

        public double[] FilterParameters
        {
            get;
            set;
        }

        public void Clear()
        {
            // Allocates a new empty queue with the original length instead of emptying the old one
            // in place.
            _ringBuffer = new RingQueue<IPressureSample>(_ringBufferLength);
        }
        public void AddData(IPressureSample sample)
        {
            // Null samples are ignored silently rather than rejected.
            if (sample == null)
                return;
            _ringBuffer.Enqueue(sample);
        }
        public IPressureData Clone()
        {
            var pd = new PressureData();
            pd.FilterType = this.FilterType;
            // The array is copied so that changing the clone's parameters leaves this buffer
            // untouched.
            pd.FilterParameters = (double[])this.FilterParameters.Clone();
            foreach (var sample in Samples)
            {
                // Every stored sample must implement ICloneable, otherwise this cast throws
                // InvalidCastException.
                pd.AddData((IPressureSample)((ICloneable)sample).Clone());
            }
            return pd;
        }
    }
}
