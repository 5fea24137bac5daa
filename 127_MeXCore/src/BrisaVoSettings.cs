/*
 * Holds the serial-port and framing settings of a BrisaVo mat as fields behind properties, each
 * tagged with a Category and sometimes a Description for a property editor. The constructor fixes
 * a 32 by 32 device and frame size and derives the frame byte count and the read buffer size from
 * them. No setter recomputes anything, so BytesInFrame and ReadBufferSize keep their constructor
 * values when BytesPerSensor, FramesPerRequest or DeviceSize change later, unless they are set as
 * well.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;

namespace MeXCore
{
    /// <summary>
    /// Serial port and framing settings of a BrisaVo mat. One frame is
    /// DeviceSize.Height * DeviceSize.Width * BytesPerSensor bytes.
    /// </summary>
    [Serializable]
    public class BrisaVoSettings : DeviceSettings
    {
        private string portName = "COM1";
        private int baudRate = 4096000;
        private Parity parityType = Parity.None;
        private int dataBits = 8;
        private StopBits stopBitsType = StopBits.One;
        /// <summary>
        /// At two bytes per sensor, the default 32 by 32 frame takes 32 * 32 * 2 = 2048 bytes.
        /// </summary>
        private int bytesPerSensor = 2;
        private int bytesInFrame;
        private int framesPerRequest = 1;
        private int readBufferSize;
        private int writeBufferSize = 1024;
        private int delay = 10;
        private int msToWait = 10;
        /// <summary>
        /// Together with msToWait, this gives ten attempts of 10 ms each by default.
        /// </summary>
        private int attemptsToRead = 10;

        public BrisaVoSettings()
        {
            DeviceSize = new Size(32, 32);
            FrameSize = new Size(32, 32);
            // Must run after DeviceSize is assigned, because it reads the height and width from
            // it.
            bytesInFrame = DeviceSize.Height * DeviceSize.Width * bytesPerSensor;
            // Holds one request's worth of frames, 2048 * 1 = 2048 bytes with the defaults, so
            // bytesInFrame must already be computed.
            readBufferSize = bytesInFrame * framesPerRequest;
        }

        [Category("COM Settings"), Description("Name of the serial port")]
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        [Category("COM Settings")]
        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        [Category("COM Settings")]
        public Parity ParityType
        {
            get { return parityType; }
            set { parityType = value; }
        }

        [Category("COM Settings")]
        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        [Category("COM Settings")]
        public StopBits StopBitsType
        {
            get { return stopBitsType; }
            set { stopBitsType = value; }
        }

        [Category("COM Settings"), Description("Size of the port's read buffer in bytes")]
        public int ReadBufferSize
        {
            get { return readBufferSize; }
            set { readBufferSize = value; }
        }

        [Category("COM Settings"), Description("Size of the port's write buffer in bytes")]
        public int WriteBufferSize
        {
            get { return writeBufferSize; }
            set { writeBufferSize = value; }
        }

        [Category("MeX Settings"), Description("Bytes sent for one sensor")]
        public int BytesPerSensor
        {
            get { return bytesPerSensor; }
            set { bytesPerSensor = value; }
        }

        /// <summary>
        /// ReadOnly(true) makes the value read-only only in a property editor; code can still
        /// assign it through the setter.
        /// </summary>
        [Category("MeX Settings"), Description("Bytes of one frame"), ReadOnly(true)]
        public int BytesInFrame
        {
            get { return bytesInFrame; }
            set { bytesInFrame = value; }
        }

        [Category("MeX Settings"), Description("Frames the device sends for one request (command N)")]
        public int FramesPerRequest
        {
            get { return framesPerRequest; }
            set { framesPerRequest = value; }
        }

        [Category("MeX Settings"), Description("Device delay (command D)")]
        public int Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        [Category("Reading"), Description("Milliseconds of one further wait for a full frame")]
        public int MsToWait
        {
            get { return msToWait; }
            set { msToWait = value; }
        }

        [Category("Reading"), Description("Waits for a full frame before a read gives up")]
        public int AttemptsToRead
        {
            get { return attemptsToRead; }
            set { attemptsToRead = value; }
        }
    }
}
