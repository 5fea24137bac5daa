// Stand-in for National Instruments Measurement Studio (NationalInstruments.Common): one value of a waveform with the
// time the device took it.
using System;

namespace NationalInstruments
{
    public struct AnalogWaveformSample<TData>
    {
        public AnalogWaveformSample(DateTime timeStamp, TData value)
        {
            TimeStamp = timeStamp;
            Value = value;
        }

        public DateTime TimeStamp { get; }

        public TData Value { get; }
    }
}
