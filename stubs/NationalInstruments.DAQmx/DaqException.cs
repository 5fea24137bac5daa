// Stand-in for the National Instruments NI-DAQmx .NET API: the error the driver raises.
using System;

namespace NationalInstruments.DAQmx
{
    public class DaqException : Exception
    {
        public DaqException(string message) : base(message)
        {
        }
    }
}
