// Stand-in for the National Instruments NI-DAQmx .NET API: the local DAQ system. No NI-DAQmx driver is here, so it finds
// no device, no physical channel and no saved task; custom scales are kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DAQmx
{
    public sealed class DaqSystem
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Scales live only in this dictionary, so they are gone when the process ends; the
        /// NI-DAQmx driver keeps saved scales in its configuration store, where they last across
        /// runs.
        /// </summary>
        private readonly Dictionary<string, Scale> _scales = new Dictionary<string, Scale>();

        private DaqSystem()
        {
        }

        public static DaqSystem Local { get; } = new DaqSystem();

#pragma warning disable 67
        public event EventHandler<DaqWarningEventArgs> DaqWarning;
#pragma warning restore 67

        /// <summary>0.0: no driver installed.</summary>
        public long DriverMajorVersion => 0;

        public long DriverMinorVersion => 0;

        public string[] Devices => new string[0];

        public string[] Tasks => new string[0];

        public string[] Scales
        {
            get
            {
                lock (_syncRoot)
                {
                    return _scales.Keys.ToArray();
                }
            }
        }

        public string[] GetPhysicalChannels(PhysicalChannelTypes types, PhysicalChannelAccess access) => new string[0];

        public Device LoadDevice(string deviceName)
        {
            throw new DaqException("Device identifier is invalid: " + deviceName);
        }

        public void DeleteTask(string taskName)
        {
            throw new DaqException("Task not found: " + taskName);
        }

        public void SaveScale(Scale scale)
        {
            if (scale == null)
                throw new ArgumentNullException(nameof(scale));
            lock (_syncRoot)
            {
                if (_scales.ContainsKey(scale.Name))
                    throw new DaqException("A scale with this name already exists: " + scale.Name);
                _scales[scale.Name] = scale;
            }
        }

        public Scale LoadScale(string scaleName)
        {
            lock (_syncRoot)
            {
                if (scaleName != null && _scales.TryGetValue(scaleName, out var scale))
                    return scale;
            }
            throw new DaqException("Scale not found: " + scaleName);
        }

        public void DeleteScale(string scaleName)
        {
            lock (_syncRoot)
            {
                if (scaleName == null || !_scales.Remove(scaleName))
                    throw new DaqException("Scale not found: " + scaleName);
            }
        }
    }
}
