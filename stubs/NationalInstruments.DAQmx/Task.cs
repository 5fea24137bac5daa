// Stand-in for the National Instruments NI-DAQmx .NET API: an acquisition task. No device exists, so a channel on any
// physical channel cannot be created, and a task without channels cannot be verified, started or read.
using System;

namespace NationalInstruments.DAQmx
{
    public class Task : IDisposable
    {
        public Task(string taskName)
        {
            Name = taskName;
            AIChannels = new AIChannelCollection();
            Timing = new Timing();
            Stream = new DaqStream(this);
        }

        public string Name { get; }

        public AIChannelCollection AIChannels { get; }

        public Timing Timing { get; }

        public DaqStream Stream { get; }

        /// <summary>The devices of the task's channels: none.</summary>
        public string[] Devices => new string[0];

        public bool IsDone { get; private set; } = true;

        public void Control(TaskAction action)
        {
            throw new DaqException("Task " + Name + " contains no channels.");
        }

        public void Start()
        {
            throw new DaqException("Task " + Name + " contains no channels.");
        }

        public void Stop()
        {
            IsDone = true;
        }

        public void WaitUntilDone(TimeSpan timeout)
        {
            throw new DaqException("Task " + Name + " is not running.");
        }

        /// <summary>
        /// This Dispose does nothing, unlike the driver's Task, which clears the task and frees its
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Timing
    {
        /// <summary>
        /// Only the rate, sample mode and sample count are kept; signalSource and activeEdge are
        /// dropped, while the driver's Timing also records the clock source and the active edge.
        /// </summary>
        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge,
            SampleQuantityMode sampleMode, int samplesPerChannel)
        {
            if (rate <= 0)
                throw new DaqException("Sample clock rate must be positive.");
            if (samplesPerChannel <= 0)
                throw new DaqException("Samples per channel must be positive.");
            Rate = rate;
            SampleMode = sampleMode;
            SamplesPerChannel = samplesPerChannel;
        }

        public double Rate { get; private set; }

        public SampleQuantityMode SampleMode { get; private set; }

        public int SamplesPerChannel { get; private set; }
    }

    public class DaqStream
    {
        internal DaqStream(Task task)
        {
            Task = task;
        }

        internal Task Task { get; }
    }

    public class AIChannelCollection
    {
        public AIChannel CreateStrainGageChannel(string physicalChannelName, string nameToAssignChannel, double minimumValue,
            double maximumValue, AIStrainGageConfiguration strainConfiguration, AIExcitationSource excitationSource,
            double excitationValue, double gageFactor, double initialBridgeVoltage, double nominalGageResistance,
            double poissonRatio, double leadWireResistance, AIStrainUnits units)
        {
            throw new DaqException("Physical channel not found: " + physicalChannelName);
        }
    }

    public class AIChannel
    {
        private AIChannel()
        {
        }

        public bool LowpassEnable { get; set; }

        public AIStrainUnits StrainUnits { get; set; }

        public AIExcitationDCOrAC ExcitationDCOrAC { get; set; }

        public AIExcitationVoltageOrCurrent ExcitationVoltageOrCurrent { get; set; }

        public bool UseExcitationForScaling { get; set; }

        public string CustomScaleName { get; set; }
    }
}
