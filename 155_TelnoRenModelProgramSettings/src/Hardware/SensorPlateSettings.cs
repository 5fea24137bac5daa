/*
 * Holds the sensor-plate layout choice and the devices assigned to single and dual layouts. Both
 * layout containers are created on construction, and their setters reject null with
 * ArgumentNullException, so readers can use them without null checks. The devices inside start as
 * null, meaning none is assigned.
 */
using System;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class SensorPlateSettings
    {
        private SingleSensorPlateSettings _singleSensorPlate;
        private DualSensorPlateSettings _dualSensorPlate;
        /// <summary>
        /// Save raises this with the settings as sender and null event args, and does nothing when
        /// there is no subscriber.
        /// </summary>
        internal event EventHandler RequestsSave;

        public SensorPlateSettings()
        {
            OnlyUseConfiguredDeviceLayouts = false;
            Layout = SensorPlateLayout.SingleCentered;
            SingleSensorPlate = new SingleSensorPlateSettings();
            DualSensorPlate = new DualSensorPlateSettings();
        }

        public bool OnlyUseConfiguredDeviceLayouts { get; set; }
        public SensorPlateLayout Layout { get; set; }

        public SingleSensorPlateSettings SingleSensorPlate
        {
            get => _singleSensorPlate;
            set => _singleSensorPlate = value
                ?? throw new ArgumentNullException(nameof(value), "Violates [NotNull] contract.");
        }

        public DualSensorPlateSettings DualSensorPlate
        {
            get => _dualSensorPlate;
            set => _dualSensorPlate = value
                ?? throw new ArgumentNullException(nameof(value), "Violates [NotNull] contract.");
        }

        public void Save()
        {
            RequestsSave?.Invoke(this, null);
        }
    }

    public class SingleSensorPlateSettings
    {
        public SingleSensorPlateSettings()
        {
            Device = null;
        }

        public SensorPlateInfo Device { get; set; }
    }

    /// <summary>
    /// The left and right devices are independent, and either may be null.
    /// </summary>
    public class DualSensorPlateSettings
    {
        public DualSensorPlateSettings()
        {
            LeftHandedDevice = null;
            RightHandedDevice = null;
        }

        public SensorPlateInfo LeftHandedDevice { get; set; }
        public SensorPlateInfo RightHandedDevice { get; set; }
    }
}
