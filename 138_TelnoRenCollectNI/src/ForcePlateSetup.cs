/*
 * Maps the eight named force plate sensors onto analog input channels ai0 to ai3 of two DAQmx
 * devices: the four vertical SP4C3 sensors on the vertical device and the four horizontal S9/S2
 * sensors on the horizontal device. The constructor validates its arguments and calls Init. Init
 * builds every SensorSetup, the read-only Sensors list and the name lookup used by HasSetup and
 * Get. Swap reruns Init with the two devices exchanged.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DAQmx;
using TelnoRen.Collect.Common;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.NI
{
    internal class ForcePlateSetup
    {
        public Device VerticalDevice { get; private set; }
        public Device HorizontalDevice { get; private set; }
        public bool UseExternalExcitation { get; private set; }
        public double ExcitationVoltage { get; private set; }
        public SensorSetup FrontLeftZ { get; private set; }
        public SensorSetup FrontRightZ { get; private set; }
        public SensorSetup BackLeftZ { get; private set; }
        public SensorSetup BackRightZ { get; private set; }
        public SensorSetup FrontX { get; private set; }
        public SensorSetup BackX { get; private set; }
        public SensorSetup MiddleY { get; private set; }
        public SensorSetup Reserved { get; private set; }

        /// <summary>
        /// Keyed by each setup's ChannelName and rebuilt on every Init, so if two setups share a
        /// name, the later one in Sensors wins.
        /// </summary>
        private readonly Dictionary<string, SensorSetup> _channelNameToSensorSetup = new Dictionary<string, SensorSetup>();

        public bool HasSetup(string channelName)
        {
            return _channelNameToSensorSetup.ContainsKey(channelName);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name, so check HasSetup first when the name
        /// may be absent.
        /// </summary>
        public SensorSetup Get(string channelName)
        {
            return _channelNameToSensorSetup[channelName];
        }

        public IEnumerable<SensorSetup> Sensors { get; private set; }

        public ForcePlateSetup(Device verticalDevice, Device horizontalDevice, bool useExternalExcitation, double excitationVoltage)
        {
            if (verticalDevice == null || horizontalDevice == null)
            {
                throw new Exception("devices cannot be null");
            }

            // The voltage is checked only when external excitation is on, so zero or a negative
            // value is accepted when it is off.
            if (useExternalExcitation && excitationVoltage <= 0.0)
            {
                throw new Exception("If enabled, excitation voltage must be greater than zero.");
            }
            
            UseExternalExcitation = useExternalExcitation;
            ExcitationVoltage = excitationVoltage;
            Init(verticalDevice, horizontalDevice);
        }

        private void Init(Device verticalDevice, Device horizontalDevice)
        {
            VerticalDevice = verticalDevice;
            HorizontalDevice = horizontalDevice;
            
            // Each physical channel is the device ID plus "/aiN"; for example, with vertical ID
            // Dev1, FrontLeftZ reads Dev1/ai0.
            var vd = verticalDevice.DeviceID;
            var hd = horizontalDevice.DeviceID;
            FrontLeftZ = new SensorSetup(ForcePlateHelper.Channels.FrontLeftZ, vd + "/ai0", SensorOrientation.Vertical, SensorModels.SP4C3);
            FrontRightZ = new SensorSetup(ForcePlateHelper.Channels.FrontRightZ, vd + "/ai1", SensorOrientation.Vertical, SensorModels.SP4C3);
            BackLeftZ = new SensorSetup(ForcePlateHelper.Channels.BackLeftZ, vd + "/ai2", SensorOrientation.Vertical, SensorModels.SP4C3);
            BackRightZ = new SensorSetup(ForcePlateHelper.Channels.BackRightZ, vd + "/ai3", SensorOrientation.Vertical, SensorModels.SP4C3);
            FrontX = new SensorSetup(ForcePlateHelper.Channels.FrontX, hd + "/ai0", SensorOrientation.Horizontal, SensorModels.S9);
            BackX = new SensorSetup(ForcePlateHelper.Channels.BackX, hd + "/ai1", SensorOrientation.Horizontal, SensorModels.S9);
            MiddleY = new SensorSetup(ForcePlateHelper.Channels.MiddleY, hd + "/ai2", SensorOrientation.Horizontal, SensorModels.S2);
            Reserved = new SensorSetup(ForcePlateHelper.Channels.Reserved, hd + "/ai3", SensorOrientation.Horizontal, SensorModels.S2);
            
            // The list keeps a fixed order with the vertical sensors first. The read-only wrapper
            // stops callers from adding or removing entries.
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

            // Init runs again on each Swap, so the map is emptied before it is refilled from the
            // new setups.
            _channelNameToSensorSetup.Clear();
            foreach (var s in Sensors)
            {
                _channelNameToSensorSetup[s.ChannelName] = s;
            }
        }

        /// <summary>
        /// Every SensorSetup, the Sensors list and the device properties are replaced, so
        /// references taken before the swap still describe the old wiring. Calling Swap twice
        /// restores the original mapping.
        /// </summary>
        public void Swap()
        {
            Log.Collect.Info("Swapping force plate sensor setup.");
            Init(HorizontalDevice, VerticalDevice);
        }
    }
}
