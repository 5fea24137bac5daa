/*
 * Records one force-plate channel's sensor settings, loading at construction the local DAQmx scale
 * whose name contains the sensor model's name.
 */
namespace TelnoRen.Collect.NI
{
    using System;
    using Common;
    using NationalInstruments.DAQmx;
    using Collect.Common;
    using global::TelnoRen.Common.Interfaces;
    using MelraLin.MotionCatalyst.DomainModel.Text;

    /// <summary>
    /// NI Accustance Setup for a given channel
    /// </summary>
    struct SensorSetup
    {
        public readonly ForcePlateHelper.Channels Channel;
        public readonly string DescribingName;
        public readonly string ChannelName;
        public readonly SensorModels SensorModel;
        public readonly SensorOrientation Orientation;
        public readonly Scale LinearScale;

        public SensorSetup(ForcePlateHelper.Channels forcePlateChannel, string channelName, SensorOrientation orientation, SensorModels model)
        {
            Channel = forcePlateChannel;
            DescribingName = StringEnum.GetStringValue(forcePlateChannel);
            ChannelName = channelName;
            Orientation = orientation;
            SensorModel = model;
            // Stays null when no defined scale name contains the model name.
            LinearScale = null;
            // There is no break, so if several scale names contain the model name, the last one
            // listed wins; a short model name can match longer ones.
            foreach (var str in DaqSystem.Local.Scales)
                if (str.Contains(model.ToString()))
                {
                    LinearScale = DaqSystem.Local.LoadScale(str);
                }
        }

        public override string ToString()
        {
            // Enum.GetName returns null for an undefined model value, which leaves the brackets
            // empty.
            return string.Format("Sensor setup for {0} [{1}].", DescribingName, Enum.GetName(typeof(SensorModels), SensorModel));
        }
    }
}
