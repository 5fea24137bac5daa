/*
 * Describes one force-plate sensor by channel, name, model and orientation. It also holds a DAQmx
 * scale, taken from the local system's stored scales whose name contains the model name.
 */
using System;
using NationalInstruments.DAQmx;

namespace MelraLin.Collect.NI;

internal struct SensorSetup
{
    public readonly int Channel;
    public readonly string DescribingName;
    public readonly string ChannelName;
    public readonly SensorModels SensorModel;
    public readonly SensorOrientation Orientation;
    public readonly Scale LinearScale;

    public SensorSetup(
        int forcePlateChannel,
        string channelName,
        SensorOrientation orientation,
        SensorModels model
    )
    {
        Channel = forcePlateChannel;
        // DescribingName and ChannelName both receive the same channel name.
        DescribingName = channelName;
        ChannelName = channelName;
        Orientation = orientation;
        SensorModel = model;
        LinearScale = null;

        // Every matching scale is loaded in turn, so the last match listed wins; with no match,
        // LinearScale stays null.
        foreach (var f in DaqSystem.Local.Scales)
            if (f.Contains(model.ToString()))
                LinearScale = DaqSystem.Local.LoadScale(f);
    }

    public override string ToString()
    {
        return "Sensor setup for " + DescribingName + " [" + Enum.GetName(typeof(SensorModels), SensorModel) +
               "].";
    }

    internal enum SensorModels
    {
        Unknown,
        SP4C3,
        S9,
        S2
    }

    internal enum SensorOrientation
    {
        Unknown,
        Horizontal,
        Vertical
    }
}
