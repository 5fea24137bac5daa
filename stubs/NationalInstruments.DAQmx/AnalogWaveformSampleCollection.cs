// Stand-in for National Instruments Measurement Studio (NationalInstruments.Common): the samples of a waveform, oldest
// first.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public class AnalogWaveformSampleCollection<TData> : IEnumerable<AnalogWaveformSample<TData>>
    {
        private readonly List<AnalogWaveformSample<TData>> _samples;

        public AnalogWaveformSampleCollection(IEnumerable<AnalogWaveformSample<TData>> samples)
        {
            _samples = samples == null ? new List<AnalogWaveformSample<TData>>() : samples.ToList();
        }

        public int Count => _samples.Count;

        public AnalogWaveformSample<TData> this[int index] => _samples[index];

        public IEnumerator<AnalogWaveformSample<TData>> GetEnumerator() => _samples.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
