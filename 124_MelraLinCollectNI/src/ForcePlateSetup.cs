/*
 * Maps eight force plate sensors onto the analog inputs of two DAQmx devices, one device carrying
 * the four vertical sensors and the other the four horizontal ones. The constructor checks its
 * arguments, stores the excitation settings and hands the devices to Init. Init builds each
 * SensorSetup from a device ID plus an "/aiN" suffix, collects them into a read-only list and
 * indexes them by channel name. Swap re-runs Init with the devices exchanged, so the sensor
 * properties, the list and the lookup are rebuilt together.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using NationalInstruments.DAQmx;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.NI
{
    class ForcePlateSetup
    {
        public Device VerticalDevice { get; private set; }
        public Device HorizontalDevice { get; private set; }
        public bool UseExternalExcitation { get; }
        public double ExcitationVoltage { get; }
        public SensorSetup FrontLeftZ { get; private set; }
        public SensorSetup FrontRightZ { get; private set; }
        public SensorSetup BackLeftZ { get; private set; }
        public SensorSetup BackRightZ { get; private set; }
        public SensorSetup FrontX { get; private set; }
        public SensorSetup BackX { get; private set; }
        public SensorSetup MiddleY { get; private set; }
        public SensorSetup Reserved { get; private set; }
        /// <summary>
        /// Keys are the channel names built in Init, such as a device ID followed by "/ai0". Get
        /// uses the dictionary indexer, so it throws KeyNotFoundException for an unknown name; call
        /// HasSetup first when the name may not exist.
        /// </summary>
        public bool HasSetup(string channelName) => _channelNameToSensorSetup.ContainsKey(channelName);
        public SensorSetup Get(string channelName) => _channelNameToSensorSetup[channelName];
        public IEnumerable<SensorSetup> Sensors { get; private set; }

        private readonly Dictionary<string, SensorSetup> _channelNameToSensorSetup = new Dictionary<string, SensorSetup>();

        public ForcePlateSetup(Device verticalDevice, Device horizontalDevice, bool useExternalExcitation,
                               double excitationVoltage)
        {
            if (verticalDevice == null)
            {
                throw new ArgumentNullException("verticalDevice");
            }
            if (horizontalDevice == null)
            {
                throw new ArgumentNullException("horizontalDevice");
            }
            // The voltage is only checked when external excitation is enabled, so with it disabled
            // any value, including zero or a negative number, is stored unchanged.
            if (useExternalExcitation && excitationVoltage <= 0)
            {
                throw new ArgumentException("If enabled, excitation voltage must be greater than zero.",
                                            "excitationVoltage");
            }
            UseExternalExcitation = useExternalExcitation;
            ExcitationVoltage = excitationVoltage;

            Init(verticalDevice, horizontalDevice);
        }

        private void Init(Device verticalDevice, Device horizontalDevice)
        {
            VerticalDevice = verticalDevice;
            HorizontalDevice = horizontalDevice;

            // Each device ID becomes the prefix of the channel names of the sensors wired to that
            // device.
            string vDev = verticalDevice.DeviceID;
            string hDev = horizontalDevice.DeviceID;

            // The vertical device's inputs ai0 to ai3 carry the four Z sensors, all of the same
            // model.
            FrontLeftZ = new SensorSetup(4, vDev + "/ai0", SensorSetup.SensorOrientation.Vertical,
                                         SensorSetup.SensorModels.SP4C3);
            FrontRightZ = new SensorSetup(5, vDev + "/ai1", SensorSetup.SensorOrientation.Vertical,
                                          SensorSetup.SensorModels.SP4C3);
            BackLeftZ = new SensorSetup(2, vDev + "/ai2", SensorSetup.SensorOrientation.Vertical,
                                        SensorSetup.SensorModels.SP4C3);
            BackRightZ = new SensorSetup(3, vDev + "/ai3", SensorSetup.SensorOrientation.Vertical,
                                         SensorSetup.SensorModels.SP4C3);

            // The horizontal device's inputs ai0 to ai3 carry two X sensors, one Y sensor and the
            // Reserved entry.
            FrontX = new SensorSetup(6, hDev + "/ai0", SensorSetup.SensorOrientation.Horizontal,
                                     SensorSetup.SensorModels.S9);
            BackX = new SensorSetup(7, hDev + "/ai1", SensorSetup.SensorOrientation.Horizontal,
                                    SensorSetup.SensorModels.S9);
            MiddleY = new SensorSetup(8, hDev + "/ai2", SensorSetup.SensorOrientation.Horizontal,
                                      SensorSetup.SensorModels.S2);
            Reserved = new SensorSetup(0, hDev + "/ai3", SensorSetup.SensorOrientation.Horizontal,
                                       SensorSetup.SensorModels.S2);

            Sensors = new List<SensorSetup>
                      {
                          FrontLeftZ,
                          FrontRightZ,
                          BackLeftZ,
                          BackRightZ,
                          FrontX,
                          BackX,
                          MiddleY,
                          Reserved
                      }.AsReadOnly();

            // Clearing drops the entries from an earlier Init, so after Swap each key points only
            // to the new setups. If two sensors shared a channel name, the later one in the list
            // would overwrite the earlier.
            _channelNameToSensorSetup.Clear();
            foreach (var sensor in Sensors)
            {
                _channelNameToSensorSetup[sensor.ChannelName] = sensor;
            }
        }

        /// <summary>
        /// For example, with DevA as the vertical device and DevB as the horizontal one, FrontLeftZ
        /// becomes "DevB/ai0" and FrontX becomes "DevA/ai0" after Swap. The excitation settings are
        /// left as they were.
        /// </summary>
        public void Swap()
        {
            Log.Collect.Info("Swapping force plate sensor setup.");

            Init(HorizontalDevice, VerticalDevice);
        }
    }
}
