/*
 * Holds the serial-line parameters, sensor geometry and acquisition options that BrisaVoDevice
 * reads when it initializes. BrisaVoDevice.initialize opens the SerialPort from PortName,
 * BaudRate, ParityType, DataBits and StopBitsType, and it sizes its reads from DeviceSize,
 * BytesPerSensel and FramesPerRequest. The FramesPerRequest setter recomputes ReadBufferSize from
 * bytesPerSensel and DeviceSize, so those two must be set before it, and changing them later
 * leaves ReadBufferSize stale until FramesPerRequest is assigned again. Delay and Gain reject
 * out-of-range values. The other properties store whatever they are given. GetObjectData writes
 * each field under a named key, and the protected constructor reads the same keys back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;

namespace ZalreTro
{
    /// <summary>
    /// Represents the time stamping mechanism
    /// </summary>
    public enum MexTimeControl
    {
        /// <summary>
        /// Use general purpose time functions (default)
        /// </summary>
        Standard = 0,
        /// <summary>
        /// Use more accurate time functions for NDE
        /// </summary>
        Multimedia = 1
    }

    /// <summary>
    /// Settings for <see cref="BrisaVoDevice"/>. AbstractSettings is the parent class.
    /// </summary>
    [ClassId("C0FB79D8-3AB0-40ff-8749-97AC05BEA3A3")]
    [SerializationVersion(1)]
    public class BrisaVoSettings : DeviceSettings
    {
        #region attributes

        /// <summary>
        /// When this is 2, the device decodes each sensel as a little-endian ushort and clears the
        /// high nibble of a frame's second byte. Any other value makes the device read one byte per
        /// sensel.
        /// </summary>
        private int bytesPerSensel = 2;
        private string portName;
        private int baudRate = 4096000;
        private Parity parityType = Parity.None;
        private int dataBits = 8;
        private StopBits stopBitsType = StopBits.One;
        /// <summary>
        /// This is derived by the FramesPerRequest setter and becomes SerialPort.ReadBufferSize in
        /// BrisaVoDevice.initialize.
        /// </summary>
        private int readBufferSize;
        private int writeBufferSize = 1024;
        /// <summary>
        /// The device sends a frame-rate command of 1 to grab a test frame, then sends this value.
        /// One read request then expects FramesPerRequest × H × W × BytesPerSensel bytes.
        /// </summary>
        private int framesPerRequest;
        /// <summary>
        /// The device derives its read timeout in milliseconds as FramesPerRequest × H × W × Delay
        /// / 10000 + 50. For example, 4 × 1024 × 10 / 10000 is 4 in integer division, so the
        /// timeout is 54 ms.
        /// </summary>
        private int delay;
        private bool isFrameBeginningMarked;
        private int gain;
        /// <summary>
        /// Standard selects StopwatchTimer in the device. Any other value selects TickTimer and
        /// takes SyncSystemTime from TickTimer.TimeGetTime instead of Environment.TickCount.
        /// </summary>
        private MexTimeControl timeControl;
        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="BrisaVoSettings"/> with default values.
        /// </summary>
        public BrisaVoSettings()
        {
            // DeviceSize must be assigned before FramesPerRequest, because that setter reads
            // DeviceSize to compute ReadBufferSize.
            this.DeviceSize = new Size(32, 32);
            this.FrameSize = new Size(32, 32);
            this.FrameLocation = new System.Drawing.Point(0, 0);
            this.portName = null;
            // With the field default of 2 bytes per sensel and a 32x32 size, this sets
            // ReadBufferSize to 4 × 2 × 32 × 32 = 8192.
            this.FramesPerRequest = 4;
            this.Delay = 10;
            this.IsFrameBeginningMarked = false;
            this.Gain = 127;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="BrisaVoSettings"/> with default values except for the specified ones.
        /// </summary>
        /// <param name="portName">Port name to use for communication. Example: "COM1" - Value can be obtained from <see cref="BrisaVoDevice.findAllDevices(BrisaVoSettings)"/></param>
        /// <param name="deviceSize">Size of the device</param>
        /// <param name="bytesPerSensel">Number of bytes per one sensel (sensoring unit)</param>
        public BrisaVoSettings(string portName, Size deviceSize, int bytesPerSensel)
            : this()
        {
            this.DeviceSize = deviceSize;
            this.FrameSize = deviceSize;
            // BytesPerSensel and DeviceSize are changed here after ReadBufferSize was already
            // computed in this(), so FramesPerRequest is reassigned to recompute ReadBufferSize.
            this.BytesPerSensel = bytesPerSensel;
            this.FramesPerRequest = this.framesPerRequest;
            this.portName = portName;
            // Setting this explicitly matches the enum default of Standard that the parameterless
            // constructor leaves in place.
            this.TimeControl = MexTimeControl.Standard;
        }

        #region cloning and serialization constructors
        /// <summary>
        /// Internal usage serialization constructor
        /// </summary>
        /// <param name="info">Data to reconstruct from</param>
        /// <param name="type">Context type</param>
        protected BrisaVoSettings(MxSerializationInfo info, MxSerializationType type)
            :
            base(info, type)
        {
            // Streams written with the key "BytesPerSensel" take precedence. Otherwise the value
            // is read from "bpf".
            this.bytesPerSensel = info.ContainsName("BytesPerSensel") ? info.GetInt32("BytesPerSensel") : info.GetInt32("bpf"); //bpf is old attr name.
            this.portName = info.GetString("PortName");
            this.baudRate = info.GetInt32("BaudRate");
            this.parityType = (Parity)info.GetInt32("ParityType");
            this.dataBits = info.GetInt32("DataBits");
            this.stopBitsType = (StopBits)info.GetInt32("StopBitsType");
            // ReadBufferSize is restored as stored and not recomputed, because framesPerRequest is
            // assigned to the field directly below.
            this.readBufferSize = info.GetInt32("ReadBufferSize");
            this.writeBufferSize = info.GetInt32("WriteBufferSize");
            this.framesPerRequest = info.GetInt32("FramesPerRequest");
            // Delay and Gain pass through their validating setters, so a stored value outside
            // 1–250 or 1–255 throws MxInvalidValueException during reconstruction.
            this.Delay = info.GetInt32("Delay");
            this.Gain = info.GetInt32("Gain");
            this.IsFrameBeginningMarked = info.GetBoolean("IsFrameBeginningMarked");
            // Data without a "TimeControl" entry falls back to Standard.
            this.TimeControl = info.ContainsName("TimeControl") ? (MexTimeControl)info.GetInt32("TimeControl") : MexTimeControl.Standard;
        }
        /// <summary>
        /// Creates a copy of <see cref="BrisaVoSettings"/> with given <see cref="BrisaVoSettings"/>
        /// </summary>
        /// <param name="mxs">Desired source</param>
        protected BrisaVoSettings(BrisaVoSettings mxs)
            :
            base(mxs)
        {
            // Fields are copied directly, so the copy keeps the source's ReadBufferSize even if it
            // no longer matches the other fields.
            this.bytesPerSensel = mxs.BytesPerSensel;
            this.portName = mxs.PortName;
            this.baudRate = mxs.BaudRate;
            this.parityType = mxs.ParityType;
            this.dataBits = mxs.DataBits;
            this.stopBitsType = mxs.StopBitsType;
            this.readBufferSize = mxs.ReadBufferSize;
            this.writeBufferSize = mxs.WriteBufferSize;
            this.framesPerRequest = mxs.FramesPerRequest;
            this.Delay = mxs.Delay;
            this.isFrameBeginningMarked = mxs.IsFrameBeginningMarked;
            this.Gain = mxs.Gain;
            this.TimeControl = mxs.TimeControl;
        }
        #endregion
        #region exposed attributes
         
        [Category("MeX Settings"), Description("Number of bytes per one sensel."), DisplayName("Bytes Per Sensor")]
        public int BytesPerSensel
        {
            get
            {
                return this.bytesPerSensel;
            }
            set
            {
                this.bytesPerSensel = value;
            }
        }
             
        [Category("COM Settings"), Description("Name of the BrisaVo port."), DisplayName("Port")]
        public string PortName
        {
            get
            {
                return this.portName;
            }
            set
            {
                this.portName = value;
            }
        }
                
        [Category("COM Settings"), Description("Baud rate"), DisplayName("Baud Rate")]
        public int BaudRate
        {
            get
            {
                return this.baudRate;
            }
            set
            {
                this.baudRate = value;
            }
        }
                
        [Category("COM Settings"), Description("Parity type"), DisplayName("Parity Type")]
        public Parity ParityType
        {
            get
            {
                return this.parityType;
            }
            set
            {
                this.parityType = value;
            }
        }
                
        [Category("COM Settings"), Description("Number of data bits"), DisplayName("Data Bits")]
        public int DataBits
        {
            get
            {
                return this.dataBits;
            }
            set
            {
                this.dataBits = value;
            }
        }
                
        [Category("COM Settings"), Description("Number of stop bits"), DisplayName("Stop Bits")]
        public StopBits StopBitsType
        {
            get
            {
                return this.stopBitsType;
            }
            set
            {
                this.stopBitsType = value;
            }
        }
                
        [Category("COM Settings"), Description("Size of COM port read buffer"), DisplayName("Read Buffer Size")]
        public int ReadBufferSize
        {
            get
            {
                return this.readBufferSize;
            }
            set
            {
                this.readBufferSize = value;
            }
        }
                
        [Category("COM Settings"), Description("Size of COM port write buffer"), DisplayName("Write Buffer Size")]
        public int WriteBufferSize
        {
            get
            {
                return this.writeBufferSize;
            }
            set
            {
                this.writeBufferSize = value;
            }
        }
                
        [Category("Batch Mode"), Description("Number of frames returned on one request. Makes sense for batch reading only."), DefaultValue(4), DisplayName("Frames per Request")]
        public int FramesPerRequest
        {
            get
            {
                return this.framesPerRequest;
            }
            set
            {
                this.framesPerRequest = value;
                // Any value set earlier through ReadBufferSize is overwritten here. For example, 8
                // frames at 2 bytes on a 64x64 device gives 8 × 2 × 64 × 64 = 65536.
                this.ReadBufferSize = this.framesPerRequest * this.bytesPerSensel * this.DeviceSize.Height * this.DeviceSize.Width;
            }
        }
                
        [Category("Device Settings"), Description("Delay (in 1/10 ths of micro seconds) between readings of two consecutive sensels. Accepted values are 1-250."), DefaultValue(20), DisplayName("Delay")]
        public int Delay
        {
            get
            {
                return this.delay;
            }
            set
            {
                // Values outside 1 to 250 inclusive throw and leave the previous delay in place.
                if (value < 1 || value > 250)
                    throw new MxInvalidValueException();
                this.delay = value;
            }
        }
                
        [Category("Device Settings"), Description("Internal gain of the device. Accepts values 1 to 255."), DefaultValue(1), DisplayName("Gain")]
        public int Gain
        {
            get
            {
                return this.gain;
            }
            set
            {
                // Values outside 1 to 255 inclusive throw. The device sends the accepted value as
                // its ADCMULT command during initialization.
                if (value < 1 || value > 255)
                    throw new MxInvalidValueException();
                this.gain = value;
            }
        }
                
        [Category("MeX Settings"), Description("Whether or not the first byte of a frame is marked in leading bits when received from a device"), DisplayName("Frame Beginning Marked")]
        public bool IsFrameBeginningMarked
        {
            get
            {
                return this.isFrameBeginningMarked;
            }
            set
            {
                this.isFrameBeginningMarked = value;
            }
        }
        
        [Category("MeX Settings"), Description("Determines time stamping mechanism for the recorded frames"), DisplayName("Time Control")]
        public MexTimeControl TimeControl
        {
            get
            {
                return timeControl;
            }
            set
            {
                timeControl = value;
            }
        }
        #endregion

        #region IMxSerializable implementation

        
        /// <summary>
        /// Internal usage for cross platform serialization
        /// </summary>
        /// <param name="info">Object to be serialized</param>
        /// <param name="type">Context for serialization</param>
        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            // The base fields are written first, then each key that the protected constructor
            // reads back.
            base.GetObjectData(info, type);
            // Only the "BytesPerSensel" key is written. The "bpf" fallback exists only on the
            // reading side.
            info.AddValue("BytesPerSensel", this.bytesPerSensel);
            info.AddValue("PortName", this.portName);
            info.AddValue("BaudRate", this.baudRate);
            info.AddValue("ParityType", (int)this.parityType);
            info.AddValue("DataBits", this.dataBits);
            info.AddValue("StopBitsType", (int)this.stopBitsType);
            info.AddValue("ReadBufferSize", this.readBufferSize);
            info.AddValue("WriteBufferSize", this.writeBufferSize);
            info.AddValue("FramesPerRequest", this.framesPerRequest);
            info.AddValue("Delay", this.Delay);
            info.AddValue("IsFrameBeginningMarked", this.isFrameBeginningMarked);
            info.AddValue("Gain", this.Gain);
            // The enum is stored as an int and cast back to MexTimeControl when read.
            info.AddValue("TimeControl", (int)this.timeControl);
        }

        /// <summary>
        /// Creates a new instance of <see cref="BrisaVoSettings"/> on this instance with the same settings.
        /// </summary>
        /// <returns>Newly created instance.</returns>
        public override AbstractSettings CloneSettings()
        {
            // BrisaVoDevice.findAllDevices clones the caller's settings this way before
            // overwriting PortName for each probed port, so the caller's instance keeps its own
            // port name.
            return new BrisaVoSettings(this);
        }
        #endregion
    }
}
