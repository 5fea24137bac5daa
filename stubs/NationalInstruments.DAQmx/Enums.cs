// Stand-in for the National Instruments NI-DAQmx .NET API: the enumerations the callers pass when they create and time
// strain-gage channels.
namespace NationalInstruments.DAQmx
{
    public enum AIStrainGageConfiguration
    {
        FullBridgeI,
    }

    public enum AIExcitationSource
    {
        Internal,
        External,
    }

    public enum AIStrainUnits
    {
        Strain,
        FromCustomScale,
    }

    public enum AIExcitationDCOrAC
    {
        DC,
    }

    public enum AIExcitationVoltageOrCurrent
    {
        Voltage,
    }

    public enum SampleClockActiveEdge
    {
        Rising,
    }

    public enum SampleQuantityMode
    {
        FiniteSamples,
        ContinuousSamples,
    }

    public enum TaskAction
    {
        Verify,
    }

    public enum PhysicalChannelTypes
    {
        AI,
    }

    public enum PhysicalChannelAccess
    {
        External,
    }

    public enum ScalePreScaledUnits
    {
        Strain,
    }
}
