using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// The class representing a list of Pressure Plate samples.
    /// </summary>
    public class PressureData : IPressureData
    {
        #region data members

        /// <summary>
        /// Gets the list of pressure samples.
        /// </summary>
        /// <remarks>
        /// Favoring <see cref="List{T}"/> over <see cref="Queue{T}"/> simply because
        /// it allows easier transfer over Silverlight WCF connections.
        /// </remarks>
        private readonly IList<IPressureSample> _pressureSamples = new List<IPressureSample>();

        /// <summary>
        /// A list holding this many samples drops the oldest one each time a new sample is added.
        /// </summary>
        private const Int32 PressureDataBufferSize = 500;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PressureData()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Returns the data contained in this class.
        /// </summary>
        private object DataLock
        {
           // The sample list itself is the lock object, so code that holds Samples can take the
           // same lock.
           get { return Samples; }
        }

        /// <summary>
        /// The list of samples in this pressure data object.
        /// </summary>
        public IList<IPressureSample> Samples
        {
            get { return _pressureSamples; }
        }

        /// <summary>
        /// Gets or sets the filter type to be used for filtering LaunchEstimates requested on this data
        /// </summary>
        private int _filterType;
        public PressureDataFilterType FilterType
        {
            // The enum is stored as an int and cast back; any int value can pass through this
            // unchecked.
            get { return (PressureDataFilterType) _filterType; }
            set { _filterType = (int) value; }
        }

        /// <summary>
        /// Gets or sets the filter parameter values to use on this data that corresponds to the FilterType being used
        /// </summary>
        public double[] FilterParameters { get; set; }

        /// <summary>
        /// Gets the number of rows in this pressure data's samples
        /// </summary>
        /// <remarks>This will be zero if there are no samples.</remarks>
        public Int32 Rows
        {
            get
            {
                if (_pressureSamples == null || _pressureSamples.Count == 0)
                {
                    return 0;
                }
                // The grid size comes from the first sample, and AddData makes every later sample
                // match it.
                return _pressureSamples[0].Rows;
            }
        }

        /// <summary>
        /// Gets the number of columns in this pressure data's samples
        /// </summary>
        /// <remarks>This will be zero if there are no samples.</remarks>
        public Int32 Columns
        {
            get
            {
                if (_pressureSamples == null || _pressureSamples.Count == 0)
                {
                    return 0;
                }
                return _pressureSamples[0].Columns;
            }
        }

        /// <summary>
        /// Gets a count of the samples in this pressure data instance.
        /// </summary>
        public Int32 Count
        {
            get
            {
                return Samples.Count;
            }
        }

        #endregion
        
        public void Clear()
        {
            // Clears under DataLock, so this is serialized with AddData.
            lock (DataLock)
            {
                Samples.Clear();
            }
        }

        /// <summary>
        /// Adds the specified sample to this pressure data.
        /// </summary>
        /// <param name="sample">The sample.</param>
        public void AddData(IPressureSample sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            // The shape check runs before the lock is taken, so two threads adding the first
            // sample can store grids of different sizes.
            if (_pressureSamples.Count > 0)
            {
                if (sample.Rows != Rows)
                {
                    throw new ArgumentException("Mismatch of rows. Expected " + Rows + " but got " + sample.Rows);
                }
                if (sample.Columns != Columns)
                {
                    throw new ArgumentException("Mismatch of columns. Expected " + Columns + " but got " + sample.Columns);
                }
            }

            lock (DataLock)
            {
                if (Samples.Count >= PressureDataBufferSize)
                {
                    // RemoveAt(0) shifts the whole list, so each add is linear in the buffer size
                    // once it is full.
                    Samples.RemoveAt(0);
                }
                Samples.Add(sample);
            }
        }

        /// <summary>
        /// Adds a range of data (samples) from the specified <paramref name="pressureData"/>
        /// to this data instance.
        /// </summary>
        /// <param name="pressureData">The pressure data containing the samples to add.</param>
        /// <param name="interval"> </param>
        public void AddDataRange(IPressureData pressureData, TimeInterval interval)
        {
            var newdata = new List<IPressureSample>();

            //extends the pressure data buffer adding as many pressure samples as were passed in - might exceed what can be stored
            List<IPressureSample> data;
            lock (DataLock)
            {
                data = new List<IPressureSample>(pressureData.Samples);
                // Copies every sample from the source before filtering, so the source's own
                // samples are never changed.
                newdata.AddRange(data.Select(sample => new PressureSample(sample)).Cast<IPressureSample>());
            }


            TimeSpan intervalStart = new TimeSpan();
            if (newdata.Count > 0)
            {
                foreach (PressureSample sample in newdata)
                {
                    // IsValid uses strict bounds, so samples stamped exactly at the start or end
                    // of the interval are skipped.
                    if (IsValid(sample, interval) == false) continue;

                    // TimeSpan.Zero means not set yet, so if the first valid sample is stamped at
                    // zero, the next valid sample becomes the base.
                    if (intervalStart == TimeSpan.Zero)
                    {
                        intervalStart = sample.TimeStamp;
                    }

                    // Moves the stamps so the first kept sample lands at zero; for example, 2.0 s,
                    // 2.1 s and 2.2 s become 0, 0.1 s and 0.2 s.
                    sample.TimeStamp = sample.TimeStamp - intervalStart;
                    AddData(sample);
                }
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public IPressureData Clone()
        {
            var clone = new PressureData();

            clone.FilterType = FilterType;
            if (FilterParameters != null)
            {
                clone.FilterParameters = (double[]) FilterParameters.Clone();
            }

            // If there are more samples than the buffer size, only the newest 500 of them end up
            // in the clone.
            foreach (IPressureSample sample in Samples)
            {
                var clonedSample = (IPressureSample) sample.Clone();
                clone.AddData(clonedSample);
            }

            return clone;
        }

        /// <summary>
        /// Returns a value indicating whether the specified sample is valid and falls within
        /// <paramref name="interval"/>.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="interval">The interval.</param>
        /// <returns>True if sample is valid and in the interval; False otherwise.</returns>
        private static Boolean IsValid(IPressureSample sample, TimeInterval interval)
        {
            if (sample == null)
            {
                return false;
            }

            TimeSpan sampleTime = sample.TimeStamp;
            return sampleTime > interval.Start && sampleTime < interval.End;
        }


        public void SetStartTime(TimeSpan startTime)
        {
            if (Samples == null || Samples.Count == 0) return;
            var originalTime = Samples[0].TimeStamp;
            // Shifts every sample by the same amount, so the first one lands on startTime; for
            // example, a first stamp of 5 s with a start of 1 s takes 4 s off each stamp.
            var skew = originalTime - startTime;
            foreach (var sample in Samples)
            {
                sample.TimeStamp -= skew;
            }
        }
    }
}
