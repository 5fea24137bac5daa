using System;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace ZalreTro
{
    /// <summary>
    /// Holds the settings specific to a sensor.
    /// </summary>
    /// <remarks>
    /// Every sensor model defines its custom behaviour, DeviceSettings class represents
    /// all of the configurable properties that a particular sensor model defines.
    /// </remarks>
    [SerializationVersion(1)]
    [ClassId("4255B4B1-5EC7-48b3-9E2D-A65F340F8AD4")]
    public class DeviceSettings : AbstractSettings
    {
        protected ushort minRawValue;
        protected ushort maxRawValue;
        protected Size deviceSize;
        protected RealSize devicePhysSize;
        protected Point frameLocation;
        protected Size frameSize;
        
        protected double aspectX;
        protected double aspectY;
        protected IBrisaVoCalibration cal=null;

        private TransformationMask transMask;
        private IBoxCalibration boxCalibration;

        #region Basic stuff
        /// <summary>
        /// Creates an instance of DeviceSettings with default values.
        /// </summary>
        public DeviceSettings()
            : base()
        {
            AspectX = 1;
            AspectY = 1;
            // DeviceSize must be set before FrameSize and FrameLocation, because their setters
            // check against deviceSize. Here the frame fields are still zero, so 0 + 0 >= 1 is
            // false and no reset happens. FrameSize (1,1) then fits at (0,0).
            DeviceSize = new Size(1, 1);
            DevicePhysSize = new RealSize(1, 1);
            FrameSize = new Size(1, 1);
            FrameLocation = new Point(0, 0);
            ReadingMode = MexReadingMode.Batch;
            TransformMask = null;
            BatchModeBufferSize = 200;	// approx 4 seconds worth of frames at 50 Hz
            BatchModeFPS = 50;		// 50 Hz
            WriteCalibrated = false;
            BoxCal = null;
            Cal = null;
            MinRawValue = 0;
            MaxRawValue = 4095;
            DevicePriority = ThreadPriority.Highest;
        }
        /// <summary>
        /// Creates an instance of DeviceSettings based on the serialization info.
        /// </summary>
        protected DeviceSettings(MxSerializationInfo info, MxSerializationType type)
        {
            int w = info.GetInt32("Width");
            int h = info.GetInt32("Height");
            DeviceSize = new Size(w, h);
            double pWidth = info.GetDouble("PhWidth");
            double pHeight = info.GetDouble("PhHeight");
            // Stored non-positive physical sizes are replaced with 1 so that the DevicePhysSize
            // setter does not throw while loading.
            if (pHeight <= 0) 
				pHeight = 1;
            if (pWidth <= 0)
                pWidth = 1;
            DevicePhysSize = new RealSize(pWidth, pHeight);
            int xFr = info.GetInt32("xFrame");
            int yFr = info.GetInt32("yFrame");
            int wFr = info.GetInt32("wFrame");
            int hFr = info.GetInt32("hFrame");
            try
            {
                // Location is set before size. It is therefore checked against the frame size left
                // by the DeviceSize setter (zero, unless a reset happened), and then FrameSize is
                // checked against the new location. If either check throws, the frame falls back
                // to the whole device.
                FrameLocation = new Point(xFr, yFr);
                FrameSize = new Size(wFr, hFr);
            }
            catch (MxInvalidValueException)
            {
                FrameLocation = new Point(0, 0);
                FrameSize = DeviceSize;
            }
            MinRawValue = info.GetUInt16("MinRawValue");
            MaxRawValue = info.GetUInt16("MaxRawValue");
            // Any failure reading the calibration is swallowed and leaves no calibration, so the
            // rest of the settings still load.
            try
            {
                cal = (IBrisaVoCalibration)info.GetValue("Cal");
            }
            catch (Exception)
            {
                cal = null;
            }
            try
            {
                BoxCal = (IBoxCalibration)info.GetValue("BoxCal");
            }
            catch (Exception)
            {
                BoxCal = null;
            }
            AspectX = info.GetDouble("AspectX");
            AspectY = info.GetDouble("AspectY");
            if (info.ContainsName("TransMask"))
            {
                TransformMask = (TransformationMask)info.GetValue("TransMask");
                // In XML a null mask is written as a demo mask (see GetObjectData), so an empty
                // mask read back from XML is turned into null again. Binary data keeps whatever
                // was stored.
                if (type == MxSerializationType.Xml && TransformMask.IsEmpty())
                    TransformMask = null;
            }

            // Keys absent from older data fall back to defaults. A missing reading mode becomes
            // enum value 0.
            ReadingMode = (MexReadingMode)((info.ContainsName("MexReadingMode")) ? info.GetInt32("MexReadingMode") : 0);

            // These assign the backing fields directly, so stored values skip the 1..5000 and
            // 1..1000 range checks of the properties.
            batchModeBufferSize = ((info.ContainsName("MexBatchModeBufferSize")) ? info.GetInt32("MexBatchModeBufferSize") : 200);
            batchModeFPS = ((info.ContainsName("MexBatchModeFPS")) ? info.GetInt32("MexBatchModeFPS") : 50);
            WriteCalibrated = info.ContainsName("MexWriteCalibrated") ? info.GetBoolean("MexWriteCalibrated") : false;

			// Priority is stored as its int value. When the key is absent, Highest is used,
			// matching the default constructor.
			DevicePriority = (ThreadPriority)((info.ContainsName("rPriority")) ? info.GetInt32("rPriority") : (int)ThreadPriority.Highest);
        }
        /// <summary>
        /// Creates and copies data from another DeviceSettings object.
        /// </summary>
        protected DeviceSettings(DeviceSettings setts)
            : base()
        {
            this.AspectX = setts.AspectX;
            this.AspectY = setts.AspectY;
            // The calibration is cloned so the copy owns its own instance. BoxCal below is shared
            // by reference between the original and the copy.
            this.Cal = (setts.Cal != null) ? setts.Cal.CloneCalibration() : null;
            this.DevicePhysSize = new RealSize(setts.DevicePhysSize.Width, setts.DevicePhysSize.Height);
            this.DevicePriority = setts.DevicePriority;
            // Device size is copied before the frame values, for the same validation-order reason
            // as in the default constructor.
            this.DeviceSize = new Size(setts.DeviceSize.Width, setts.DeviceSize.Height);
            this.FrameLocation = new Point(setts.FrameLocation.X, setts.FrameLocation.Y);
            this.FrameSize = new Size(setts.frameSize.Width, setts.FrameSize.Height);
            this.MaxRawValue = setts.MaxRawValue;
            this.MinRawValue = setts.MinRawValue;
            this.ReadingMode = setts.ReadingMode;
            this.BoxCal = setts.BoxCal;
            this.BatchModeBufferSize = setts.BatchModeBufferSize;
            this.BatchModeFPS = setts.BatchModeFPS;
            // When the source has no mask, TransformMask stays at its field default of null.
            if (setts.TransformMask != null)
                this.TransformMask = setts.TransformMask.getCopy();
            this.WriteCalibrated = setts.WriteCalibrated;
        }
        #endregion

        #region Надстройка управления приоритетом работающей сессии
        [DefaultValue(ThreadPriority.Highest)]
        [Category("Record settings")]
        [DisplayName("Priority")]
        [Description("Priority of the recording thread.")]
        public ThreadPriority DevicePriority
        {
			get;
			set;
        }
        #endregion

        #region DeviceData properties and fields

        // DEVICE DATA properties and fields
        #region minRawValue/MinRawValue : ushort
        /// <summary>
        /// Minimal valid (used) pressure value of the sensor.
        /// </summary>
        /// <exception cref="MxInvalidValueException">Value is outside a valid sensor pressure range.</exception>
        [DisplayName("Min Raw Value")]
		[Category("Device data")]
		[Description("Minimal pressure to be registered. All values below this threshold should not be considered as the pressure data.")]
        public ushort MinRawValue
        {
            get { return minRawValue; }
            set 
            {
                if(value < 0)
                    throw new MxInvalidValueException("Invalid device raw values.");
                minRawValue = value; 
            }
        }
        #endregion
        #region maxRawValue/MaxRawValue : ushort
        /// <summary>
        /// Maximal valid (used) pressure value of the sensor.
        /// </summary>
        /// <exception cref="MxInvalidValueException">Value is outside a valid sensor pressure range.</exception>
        [DisplayName("Max Raw Value")]
		[Category("Device data")]
		[Description("Maximal pressure to be registered. All values exceeding this threshold will be lowered to Max Value.")]
		public ushort MaxRawValue
        {
            get { return maxRawValue; }
            set 
            {
                if(value < 0)
                    throw new MxInvalidValueException("Invalid device raw values.");
                maxRawValue = value; 
            }
        }
        #endregion
        #region deviceSize/DeviceSize : Size
        /// <summary>
        /// Device size, in sensels.
        /// </summary>
        /// <remarks>
        /// Pressure sensor has a matrix of sensels (pressure cells). Each sensor model has its predefined size,
        /// but it is allowed to reduce the size of the sensor in the BrisaVo.
        /// ATTENTION:
        /// Setting this property to the new value will also reset FrameSize and FrameLocation properties to their
        /// default values, because the frame boundaries can no longer hold valid values.
        /// </remarks>
        /// <exception cref="MxInvalidValueException">Value is outside possible range.</exception>
        [Description("Size of the device sensor (a number of sensels along each side of the device).")]
		[Category("Device data")]
		[DisplayName("Device Size")]
		public Size DeviceSize
        {
            get { return deviceSize; }
            set
            {
                if (value.Height <= 0 || value.Width <= 0)
                    throw new MxInvalidValueException("Invalid size. Size should be greater than zero.");
                deviceSize = value;
                // A frame that reaches the far edge of the new device size exactly also triggers
                // the reset, because the test uses >= rather than >. After a reset the frame
                // covers the whole device from (0,0).
                if (frameLocation.X + frameSize.Width >= deviceSize.Width ||
                    frameLocation.Y + frameSize.Height >= deviceSize.Height)
                {
                    frameLocation = new Point(0, 0);
                    frameSize = deviceSize;
                }
            }
        }
        #endregion
        #region devicePhysSize/DevicePhysSize : float
        /// <summary>
        /// Size of a sensor in inches.
        /// </summary>
        /// <exception cref="MxInvalidValueException">Value is outside possible range.</exception>
        [Category("Device data")]
		[DisplayName("Device Phys. Size")]
		[Description("Size of the device sensor (inches along the device side).")]
		public RealSize DevicePhysSize
        {
            get { return devicePhysSize; }
            set 
            {
                if(value.Height <= 0 || value.Width <= 0)
                    throw new MxInvalidValueException("Invalid size. Size should be greater than zero.");
                devicePhysSize = value;
            }
        }
        #endregion
        #region framePhysSize/FramePhysSize : float
        /// <summary>
        /// Returns the size of a frame in inches.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Frame Phys. Size")]
        [Category("Device data")]
		[Description("Size of the frame that is read from the device (inches along the frame side).")]
		public RealSize FramePhysSize
        {
            get 
            {
                // If a dimension is zero, NaN is returned instead of dividing by it.
                if (deviceSize.Width <= 0 || deviceSize.Height <= 0)
                    return new RealSize(double.NaN,double.NaN);
                // Physical size per sensel times frame sensels. For example, 10 inches over 40
                // sensels with a 20-sensel frame gives 10 / 40 * 20 = 5 inches.
                return new RealSize( devicePhysSize.Width / deviceSize.Width * frameSize.Width , 
                    devicePhysSize.Height / deviceSize.Height * frameSize.Height );
            }
        }
        #endregion
        #region frameLocation/FrameLocation : Point
        /// <summary>
        /// Specifies a rectangular region of sensels to be read from the device.
        /// </summary>
        /// <exception cref="MxInvalidValueException">Value does not follow:
        /// - Location couldn't be negative, 0 is the value of the top-left sensel on the sensor (zero based numbering);
        /// - Frame region is a rectangle with a width and height values defined by the FrameSize property, hence it couldn't fall off the sensor;</exception>
        [Category("Record settings")]
		[Description("Coordinates of the most top-left sensel of a frame area on the device sensor.")]
		[DisplayName("Frame Location")]
		public Point FrameLocation
        {
            get { return frameLocation; }
            set
            {
                // The frame must lie fully inside the device at its current FrameSize. To move and
                // enlarge a frame, set the location first only if the new size still fits there;
                // otherwise shrink first.
                if (value.X >= 0 && value.Y >= 0 && value.Y + frameSize.Height <= deviceSize.Height &&
                    value.X + frameSize.Width <= deviceSize.Width)
                    frameLocation = value;
                else
                    throw new MxInvalidValueException("Invalid coordinates. The frame does not fit into the device area.");
            }
        }
        #endregion
        #region frameSize/FrameSize : Size
        /// <summary>
        /// The width and height of a rectangle to be read from the device.
        /// </summary>
        /// <remarks>
        /// Frame is a region of sensels to be read from the device.
        /// </remarks>
        /// <exception cref="MxInvalidValueException">Value does not follow:
        /// - Frame region can't be some negative size;
        /// - Frame region is a rectangle with a location defined by the FrameLocation property, hence it couldn't fall off the sensor.</exception>
        [Description("Size of a frame read from the device.")]
		[Category("Record settings")]
		[DisplayName("Frame Size")]
		public Size FrameSize
        {
            get { return frameSize; }
            set
            {
                // A zero width or height is accepted. The check uses the current FrameLocation, so
                // the size and location setters constrain each other.
                if (value.Width >= 0 && value.Height >= 0 &&
                    FrameLocation.Y + value.Height <= deviceSize.Height &&
                    FrameLocation.X + value.Width <= deviceSize.Width)
                    frameSize = value;
                else
                    throw new MxInvalidValueException("Invalid size. The frame does not fit into the device area.");
            }
        }
        #endregion
        #region aspectX/AspectX : double
        /// <summary>
        /// Aspect ratio of a sensel.
        /// </summary>
        /// <remarks>
        /// Zero or negative values are ignored.
        /// </remarks>
        [DisplayName("Aspect X")]
		[Description("[Aspect X : Aspect Y] is a sensel width to height ratio")]
		[Category("Device data")]
		public double AspectX
        {
            get { return aspectX; }
            set
            {
                // Non-positive values are dropped silently with no exception and no change
                // notification.
                if (value > 0)
                {
                    double old = aspectX;
                    aspectX = value;
                    // The old value is passed so listeners can compare or undo. Only the aspect
                    // properties raise this notification.
                    OnSettingsChanged("AspectX", old);
                }
            }
        }
        #endregion
        #region aspectY/AspectY : double
        /// <summary>
        /// Aspect ratio of a sensel.
        /// </summary>
        /// <remarks>
        /// Zero or negative values are ignored.
        /// </remarks>
        [Category("Device data")]
		[DisplayName("Aspect Y")]
		[Description("[Aspect X : Aspect Y] is a sensel width to height ratio")]
		public double AspectY
        {
            get { return aspectY; }
            set
            {
                if (value > 0)
                {
                    double old = aspectY;
                    aspectY = value;
                    OnSettingsChanged("AspectY", old);
                }
            }
        }
        #endregion
        #region cal/Cal : IBrisaVoCalibration
        /// <summary>
        /// Sensor calibration.
        /// </summary>
        [Browsable(false)]
        public IBrisaVoCalibration Cal
        {
            get { return (cal); }
            set 
            { 
				cal = value; 
			}
        }
        #endregion
        #region CalName : string
        /// <summary>
        /// Calibration name.
        /// </summary>
        [Category("Device data")]
        [DisplayName("Calibration")]
		[Description("Name of the sensor calibration")]
		public string CalName
        {
            // "None" is shown in the property editor when no calibration is set.
            get { return (cal != null) ? (cal.Name) : "None"; }
        }
        #endregion
        #region TransfomMask
        /// <summary>
        /// Transformation Mask
        /// </summary>
        [Browsable(false)]
        public TransformationMask TransformMask
        { 
            get { return transMask; }
            set { transMask = value; }
        }
        /// <summary>
        /// Name of <c>TransformationMask</c>.
        /// </summary>
        /// <remarks>
        /// Transformation Mask is a special Mask applied to pressure frame before passing it to Sessionstateobject interface.
        /// It allows user defining a space of pressure sensor to work with.
        /// </remarks>
        [DisplayName("Transform Mask")]
        [Category("Record")]
        [Description("Transformation mask name")]
        public string TransformMaskName
        {
            // "None" is shown when no mask is set.
            get { return (TransformMask != null) ? (TransformMask.Name) : "None";}
        }
        #endregion
        #region boxCalibration/BoxCal : IBoxCalibration
        /// <summary>
        /// Box calibration. 
        /// </summary>
        /// <remarks>
        /// Box calibration estimates force values.
        /// </remarks>
        [Browsable(false)]
        public IBoxCalibration BoxCal
        {
            get { return (boxCalibration); }
            set { boxCalibration = value; }
        }
        #endregion
        #region BoxCalName : string
        /// <summary>
        /// Name of the box calibration.
        /// </summary>
        /// <remarks>
        /// Box calibration estimates force values.
        /// </remarks>
        [DisplayName("Box calibration")]
        [Category("Device data")]
		[Description("Name of the box calibration")]
		public string BoxCalName
        {
			// "None" is shown when no box calibration is set.
			get { return BoxCal != null ? BoxCal.Name : "None"; }
        }
        #endregion
        #endregion

        #region MeX Frame
        #region readingMode/MexReadingMode
        /// <summary>
        /// Frame reading mode. Can switch between single-frame-per-request and continuous-batch-update modes.
        /// </summary>
        [DisplayName("Reading Mode")]
        [Category("MeX Settings")]
        [Description("Device reading mode. Single frame per request or batch reading.")]
        [DefaultValue(MexReadingMode.Batch)]
        public MexReadingMode ReadingMode { get; set; }
        #endregion

        #region batchModeBufferSize/BatchModeBufferSize
        int batchModeBufferSize;
        /// <summary>
        /// Maximum number of frames that can be stored in "batch" mode. Only used in batch mode.
        /// </summary>
        /// <remarks>
        /// Must be 1 or greater. This is the maximum number of the most recent frames to store in the batch buffer while in batch mode.
        /// </remarks>
        [DisplayName("Batch Mode Buffer Size")]
        [Category("Reading Mode Settings")]
        [Description("Number of most recent readings to preserve. Must be between 1 and 5000.")]
        [DefaultValue(200)]
        public int BatchModeBufferSize
        {
            get { return batchModeBufferSize; }
            set
            {
                // The accepted range is 1 to 5000 frames. Out-of-range values throw and leave the
                // old size in place.
                if (value < 1 || value > 5000)
                    throw new MxInvalidValueException();
                batchModeBufferSize = value;
            }
        }
        #endregion

        #region batchModeFPS/BatchModeFPS
        int batchModeFPS;
        /// <summary>
        /// Number of frames per second (FPS) for batch polling (batch timer period).
        /// </summary>
        [DisplayName("Batch Mode FPS")]
        [Category("Reading Mode Settings")]
        [Description("Desired Frames Per Second (FPS) rate for batch reading mode. Must be between 1 and 1000. NOTE: Actual speed will not exceed the hardware capability.")]
        [DefaultValue(50)]
        public int BatchModeFPS
        {
            get { return batchModeFPS; }
            set
            {
                // The accepted range is 1 to 1000 frames per second. Out-of-range values throw and
                // leave the old rate in place.
                if (value < 1 || value > 1000)
                    throw new MxInvalidValueException();
                batchModeFPS = value;
            }
        }
        #endregion

        #region writeCalibrated/WriteCalibrated
        /// <summary>
        /// Indicates if frames read by MeX will be auto-calibrated using hardware calibrations if available.
        /// </summary>
        [DisplayName("Write calibrated")]
        [Category("Reading Mode Settings")]
        [Description("Specifies if frames must be automatically calibrated inside device.")]
        [DefaultValue(false)]
        public bool WriteCalibrated { get; set; }
        #endregion
        #endregion

        /// <summary>
        /// Generates serialization info MxSerializationInfo from the local fields values.
        /// </summary>
        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            // The key names written here must match those read by the serialization constructor.
            // Renaming one side breaks loading of saved settings.
            info.AddValue("Width", deviceSize.Width);
            info.AddValue("Height", deviceSize.Height);
            info.AddValue("MinRawValue", minRawValue);
            info.AddValue("MaxRawValue", maxRawValue);
            info.AddValue("xFrame", frameLocation.X);
            info.AddValue("yFrame", frameLocation.Y);
            info.AddValue("wFrame", frameSize.Width);
            info.AddValue("hFrame", frameSize.Height);
            info.AddValue("PhWidth", devicePhysSize.Width);
            info.AddValue("PhHeight", devicePhysSize.Height);
            info.AddValue("Cal", cal);
            info.AddValue("AspectX", aspectX);
            info.AddValue("AspectY", aspectY);
            info.AddValue("BoxCal", BoxCal);
            info.AddValue("MexReadingMode", (int)ReadingMode);
            // For XML, a null mask is replaced by a demo mask sized to the current frame. The
            // loader turns an empty XML mask back into null.
            if (type == MxSerializationType.Xml && TransformMask == null)
                info.AddValue("TransMask", TransformationMask.getDemoMask(FrameSize));
            else
                info.AddValue("TransMask", TransformMask);
            info.AddValue("MexBatchModeBufferSize", BatchModeBufferSize);
            info.AddValue("MexBatchModeFPS", BatchModeFPS);
            info.AddValue("MexWriteCalibrated", WriteCalibrated);
			// Stored as an int to match the GetInt32 read in the serialization constructor.
			info.AddValue("rPriority", (int)DevicePriority);
        }

        /// <summary>
        /// Produces a clone object.
        /// </summary>
        /// <returns></returns>
        public override AbstractSettings CloneSettings()
        {
            // The copy constructor clones the calibration and the mask but shares BoxCal.
            return (new DeviceSettings(this));
        }


    }
}
