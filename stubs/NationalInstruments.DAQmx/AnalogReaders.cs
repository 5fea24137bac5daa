// Stand-in for the National Instruments NI-DAQmx .NET API: readers of a task's stream. Tasks of this stand-in never
// run, so every read fails as a read from a task that is not running does.
using NationalInstruments;

namespace NationalInstruments.DAQmx
{
    public class AnalogMultiChannelReader
    {
        private readonly DaqStream _stream;

        public AnalogMultiChannelReader(DaqStream stream)
        {
            _stream = stream;
        }

        public AnalogWaveform<double>[] ReadWaveform(int samplesPerChannel)
        {
            throw new DaqException("Task " + _stream.Task.Name + " is not running.");
        }
    }

    public class AnalogSingleChannelReader
    {
        private readonly DaqStream _stream;

        public AnalogSingleChannelReader(DaqStream stream)
        {
            _stream = stream;
        }

        public AnalogWaveform<double> ReadWaveform(int samplesPerChannel)
        {
            throw new DaqException("Task " + _stream.Task.Name + " is not running.");
        }
    }
}
