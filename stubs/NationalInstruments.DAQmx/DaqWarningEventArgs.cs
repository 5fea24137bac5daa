// Stand-in for the National Instruments NI-DAQmx .NET API: a driver warning; this stand-in raises none.
using System;

namespace NationalInstruments.DAQmx
{
    public class DaqWarningEventArgs : EventArgs
    {
    }
}
