// Stand-in for National Instruments Measurement Studio (NationalInstruments.Common): a waveform of one channel as a DAQmx
// reader hands it out. Only readers create waveforms; with no device present none is ever read.
using System.Collections.Generic;

namespace NationalInstruments
{
    public class AnalogWaveform<TData>
    {
        public AnalogWaveform(string channelName, IEnumerable<AnalogWaveformSample<TData>> samples)
        {
            ChannelName = channelName;
            Samples = new AnalogWaveformSampleCollection<TData>(samples);
        }

        public string ChannelName { get; }

        public AnalogWaveformSampleCollection<TData> Samples { get; }
    }
}
