using System;
using System.ComponentModel;
using System.Drawing;

namespace MeXCore
{
    /// <summary>
    /// Settings every device reader has: the sensor grid of the device, the part of it read as a
    /// frame, the read period and the pressure range.
    /// </summary>
    [Serializable]
    public class DeviceSettings
    {
        private Size deviceSize = new Size(32, 32);
        private Size frameSize = new Size(32, 32);
        private Point frameLocation = new Point(0, 0);
        private int readPeriod = 20;
        private int maxPressure = 255;

        /// <summary>
        /// Settings of type T with its default values.
        /// </summary>
        public static T getDefaultSettings<T>() where T : DeviceSettings, new()
        {
            return new T();
        }

        [Category("Device"), Description("Sensors of the device, columns x rows")]
        public Size DeviceSize
        {
            get { return deviceSize; }
            set { deviceSize = value; }
        }

        [Category("Device"), Description("Sensors read as one frame, columns x rows")]
        public Size FrameSize
        {
            get { return frameSize; }
            set { frameSize = value; }
        }

        [Category("Device"), Description("Top-left sensor of the frame on the device")]
        public Point FrameLocation
        {
            get { return frameLocation; }
            set { frameLocation = value; }
        }

        [Category("Reading"), Description("Milliseconds between a frame request and reading its reply")]
        public int ReadPeriod
        {
            get { return readPeriod; }
            set { readPeriod = value; }
        }

        [Category("Device"), Description("Highest pressure value")]
        public int MaxPressure
        {
            get { return maxPressure; }
            set { maxPressure = value; }
        }
    }
}
