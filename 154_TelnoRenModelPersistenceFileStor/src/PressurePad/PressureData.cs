/*
 * Keeps a rolling buffer of pressure samples that all share one grid size, together with filter
 * settings, and writes or reads the whole object to a file with binary serialization. Samples come
 * in through AddData, which checks their dimensions against the stored samples and drops the
 * oldest once the buffer is full. AddDataRange copies another set's samples, keeps those strictly
 * inside a time interval, and rebases their timestamps to the first one kept. SetDefaultValues
 * runs from the constructor and before deserialization, so files written without the filter fields
 * load with no filter. Saving and loading log failures and report them as false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Installation;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad
{
    [Serializable]
    public class PressureData : IPressureData
    {
        /// <summary>
        /// Buffer limit. When 500 samples are held, adding one more removes index 0 first, so the
        /// count stays at 500.
        /// </summary>
        private const int PressureDataBufferSize = 500;

        /// <summary>
        /// Marked optional so streams written without these fields still deserialize; such objects
        /// keep the defaults set in SetDefaultValues.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        private double[] _filterParameters;
        [OptionalField(VersionAdded = 2)]
        private int
            _filterType;
        private readonly IList<IPressureSample> _pressureSamples = new List<IPressureSample>();

        public PressureData()
        {
            SetDefaultValues(new StreamingContext(StreamingContextStates.All));
        }

        /// <summary>
        /// The sample list itself is the lock object, so code that locks on DataLock or on Samples
        /// uses the same monitor.
        /// </summary>
        public object DataLock
        {
            get
            {
                return Samples;
            }
        }

        public IList<IPressureSample> Samples
        {
            get
            {
                return _pressureSamples;
            }
        }

        public PressureDataFilterType FilterType
        {
            get
            {
                return (PressureDataFilterType)_filterType;
            }
            set
            {
                _filterType = (int)value;
            }
        }

        public double[] FilterParameters
        {
            get
            {
                return _filterParameters;
            }
            set
            {
                _filterParameters = value;
            }
        }

        /// <summary>
        /// Read from the first sample. AddData keeps every later sample at the same size, so index
        /// 0 stands for all of them. An empty list gives 0.
        /// </summary>
        public int Rows
        {
            get
            {
                if (_pressureSamples == null || _pressureSamples.Count == 0)
                {
                    return 0;
                }
                return _pressureSamples[0].Rows;
            }
        }
        public int Columns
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

        public int Count
        {
            get
            {
                return Samples.Count;
            }
        }

        public void Clear()
        {
            Samples.Clear();
        }

        /// <summary>
        /// The first sample skips the dimension check and sets Rows and Columns for all later
        /// samples. Null throws ArgumentNullException, and a size mismatch throws ArgumentException
        /// before the list changes.
        /// </summary>
        public void AddData(IPressureSample sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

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
                    Samples.RemoveAt(0);
                }
                Samples.Add(sample);
            }
        }

        /// <summary>
        /// Each source sample is copied into a new PressureSample, so the timestamp edits below
        /// leave the source untouched. Example: interval (1s, 10s) with samples at 0.5s, 2s, 3s and
        /// 12s keeps 2s and 3s, stored as 0s and 1s.
        /// </summary>
        public void AddDataRange(IPressureData pressureData, TimeInterval interval)
        {
            var arrayCopy = new List<IPressureSample>();
            lock (DataLock)
            {
                List<IPressureSample> dataCopy = new List<IPressureSample>(pressureData.Samples);

                foreach (IPressureSample sample in dataCopy)
                {
                    arrayCopy.Add(new PressureSample(sample));
                }
            }

            // The offset starts at zero and takes the timestamp of the first sample that passes
            // IsValid. Every later kept sample subtracts that same value.
            TimeSpan offset = default(TimeSpan);

            if (arrayCopy.Count > 0)
            {
                foreach (var sample in arrayCopy)
                {
                    if (IsValid(sample, interval))
                    {
                        if (offset == TimeSpan.Zero)
                        {
                            offset = sample.TimeStamp;
                        }
                        sample.TimeStamp = sample.TimeStamp - offset;
                        AddData(sample);
                    }
                }
            }
        }

        /// <summary>
        /// Makes a deep copy of the filter array and of each sample. Every sample must implement
        /// ICloneable, or the cast throws InvalidCastException. Going through AddData applies the
        /// size checks and the buffer limit again.
        /// </summary>
        public IPressureData Clone()
        {
            PressureData pd = new PressureData();
            pd.FilterType = this.FilterType;
            pd.FilterParameters = this.FilterParameters != null ? (double[])this.FilterParameters.Clone() : null;
            foreach (var sample in Samples)
            {
                pd.AddData((IPressureSample)((ICloneable)sample).Clone());
            }
            return pd;
        }

        /// <summary>
        /// Shifts every timestamp by one amount so the first sample lands on startTime and the
        /// spacing stays the same. Example: if the first sample is at 5s and startTime is 2s, the
        /// difference is 3s, so a sample at 7s becomes 4s. An empty list is left as it is.
        /// </summary>
        public void SetStartTime(TimeSpan startTime)
        {
            if (Samples == null || Samples.Count == 0)
            {
                return;
            }
            var sampleTime = Samples[0].TimeStamp;
            var difference = sampleTime - startTime;
            foreach (IPressureSample sample in Samples)
            {
                sample.TimeStamp -= difference;
            }
        }


        /// <summary>
        /// Returns the path only when student and session are both non-null and the write succeeds;
        /// otherwise it returns null. The path comes from FileStorage.
        /// </summary>
        public string SaveDataToDisk(IStudent student, ISession session, DateTime takeDateTime)
        {
            if (student != null && session != null)
            {
                string filepath = FileStorage.GetAndCreatePressureDataPath(student, session, takeDateTime);
                return TrySaveDataToDisk(filepath) ? filepath : null;
            }
            return null;
        }

        /// <summary>
        /// The success result is dropped, so a failure shows only in the log.
        /// </summary>
        public void SaveDataToDisk(string filepath)
        {
            TrySaveDataToDisk(filepath);
        }

        /// <summary>
        /// Any exception while opening the file or serializing is logged and becomes false.
        /// </summary>
        private bool TrySaveDataToDisk(string filepath)
        {
            try
            {
                Log.Info("Serializing pressure data to file " + filepath);
                using (ProfilingHelper.Create(null, "SerializePPData"))
                {
                    FileInfo file = new FileInfo(filepath);
                    using (Stream stream = file.OpenWrite())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(stream, this);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Serializing of pressure data failed: " + e);
                return false;
            }
        }

        /// <summary>
        /// Returns null after a warning if the file is missing. It also returns null after an error
        /// for any exception, including the InvalidCastException thrown inside the try when the
        /// stream holds a different type.
        /// </summary>
        public static PressureData LoadDataFromFile(string filepath)
        {
            if (System.IO.File.Exists(filepath))
            {
                try
                {
                    using (ProfilingHelper.Create(null, "DeserializePPData", false))
                    {
                        System.IO.FileInfo file = new FileInfo(filepath);
                        using (var stream = file.OpenRead())
                        {
                            // The binder refuses types from libraries the file was not written with.
                            BinaryFormatter formatter = new BinaryFormatter { Binder = new RedirectSerializationBinder() };
                            PressureData pressureData = (PressureData)formatter.Deserialize(stream);
                            return pressureData;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Deserialization of pressuredata failed" + e);
                }
            }
            else
            {
                Log.Warn("Deserialization of pressuredata failed. File does not exist");
            }
            return null;
        }

        /// <summary>
        /// Runs before fields are filled during deserialization, so fields missing from the stream
        /// keep these values. The constructor calls it as well.
        /// </summary>
        [OnDeserializing]
        private void SetDefaultValues(StreamingContext context)
        {
            _filterType = (int)PressureDataFilterType.None;
            _filterParameters = null;
        }

        /// <summary>
        /// Both bounds are exclusive, so a sample exactly at Start or End is rejected. Null is
        /// rejected too.
        /// </summary>
        private static bool IsValid(IPressureSample sample, TimeInterval interval)
        {
            if (sample == null)
            {
                return false;
            }
            return sample.TimeStamp > interval.Start && sample.TimeStamp < interval.End;
        }
    }
}
