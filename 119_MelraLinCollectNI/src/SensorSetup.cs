namespace MelraLin.Collect.NI;

using NationalInstruments.DAQmx;

/// <summary>
/// Describes one force plate channel and the DAQmx scale that converts its readings.
/// </summary>
internal struct SensorSetup
{
    public readonly int Channel;
    public readonly string DescribingName;
    public readonly string ChannelName;
    public readonly SensorModels SensorModel;
    public readonly SensorOrientation Orientation;
    public readonly Scale? LinearScale;

    /// <param name="model">SP4C3 (429 Micron Strain Gauged Force Plate) S2 or S9 ( LoadCell)</param>
    public SensorSetup(
        int forcePlateChannel,
        string channelName,
        SensorOrientation orientation,
        SensorModels model)
    {
        Channel = forcePlateChannel;
        DescribingName = channelName;
        // The describing name and the channel name start out identical.
        ChannelName = channelName;
        Orientation = orientation;
        SensorModel = model;
        LinearScale = null;

        // Scans every scale defined in the DAQmx system for one whose name contains the model
        // name.
        string[] scales = DaqSystem.Local.Scales;
        foreach (string scaleName in scales)
        {
            // Matching is a case-sensitive substring test, and when several scales match, the last
            // one listed wins.
            if (scaleName.Contains(model.ToString()))
            {
                // Found it.
                LinearScale = DaqSystem.Local.LoadScale(scaleName);
            }
        }
    }

    public override string ToString()
    {
        string? forcePlateEnumName = Enum.GetName(typeof(SensorModels), SensorModel);
        return $"Sensor setup for {DescribingName} [{forcePlateEnumName}].";
    }

    internal enum SensorOrientation
    {
        Unknown = 0,
        Horizontal,
        Vertical   
    }
    
    internal enum SensorModels
    {
        /// <summary>
        /// The model of sensor is not Known.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 429 Micron Strain Gauque, Two Dimensional force plate.
        /// </summary>
        SP4C3,

        /// <summary>
        /// 7500N Linear LoadCell.
        /// </summary>
        S9,

        S2
    }

}
