using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.Ximea.Interop
{
    /// <summary>
    /// Every import below binds to m3Api.dll with Cdecl and ANSI strings. Each returns an int
    /// status to compare against XI_OK, while results come back through out or pointer arguments.
    /// </summary>
    public static class xiApi
    {
        #region Constants
        // Return values
        public const int XI_OK = 0; // success, no error according to XI_RETURN
        public const int XI_UNKNOWN_PARAM = 100; // Unknown parameter value (not supported or spelling error)
        public const int XI_WRONG_PARAM_VALUE = 101; // Wrong parameter value	

        // Wrong parameter type for xiSet/Get Param	
        public const int XI_WRONG_PARAM_TYPE = 103;
        // Wrong parameter size	
        public const int XI_WRONG_PARAM_SIZE = 104;
        // Input buffer too small
        public const int XI_BUFFER_TOO_SMALL = 105;
        // Parameter not supported
        public const int XI_NOT_SUPPORTED_PARAM = 106;
        // Parameter info not supported
        public const int XI_NOT_SUPPORTED_PARAM_INFO = 107;
        // Data format not supported
        public const int XI_NOT_SUPPORTED_DATA_FORMAT = 108;
        // Read only parameter
        public const int XI_READ_ONLY_PARAM = 109;
        // No devices found
        public const int XI_NO_DEVICES_FOUND = 56;

        // Image v1.0, see XI_IMG
        public const int SIZE_XI_IMG_V1 = 8;
        // Current XI_IMG version
        public const int SIZE_XI_IMG_V2 = 0;

        // Bool type parameter turn on value
        public const int XI_ON = 1;
        // Bool type parameter turn off value
        public const int XI_OFF = 0;

        // Defines type of image downsampling to apply	
        // Pixel binning	
        public const int XI_BINNING = 0;
        // Pixel skipping	
        public const int XI_SKIPPING = 1;

        // parameter name
        public const string XI_PRM_DEVICE_NAME = "device_name";
        /// <summary>
        /// Read with xiGetParam as a string into a caller-sized buffer.
        /// </summary>
        public const string XI_PRM_DEVICE_TYPE = "device_type";
        public const string XI_PRM_DEVICE_SN = "device_sn";
        // exposure
        public const string XI_PRM_EXPOSURE = "exposure";
        // gain
        public const string XI_PRM_GAIN = "gain";
        // downsampling
        public const string XI_PRM_DOWNSAMPLING = "downsampling";
        // use XI_BINNING or XI_SKIPPING
        public const string XI_PRM_DOWNSAMPLING_TYPE = "downsampling_type";
        // image_format RAW8 / RAW16 / MONO8 / MONO16
        public const string XI_PRM_IMAGE_DATA_FORMAT = "imgdataformat";
        // is sensor for color
        public const string XI_PRM_IMAGE_IS_COLOR = "iscolor";
        // control of inter-frame period
        public const string XI_PRM_FRAMERATE = "framerate";
        // buffer policy of API internal buffers
        public const string XI_PRM_BUFFER_POLICY = "buffer_policy";
        /// <summary>
        /// Offsets and size are passed as integers through xiTypeInteger.
        /// </summary>
        public const string XI_PRM_OFFSET_X = "offsetX";
        public const string XI_PRM_OFFSET_Y = "offsetY";
        public const string XI_PRM_WIDTH = "width";
        public const string XI_PRM_HEIGHT = "height";
        /// <summary>
        /// LUTIndex chooses the entry that the next LUTValue read or write addresses.
        /// </summary>
        public const string XI_PRM_LUT_EN = "LUTEnable";
        public const string XI_PRM_LUT_INDEX = "LUTIndex";
        public const string XI_PRM_LUT_VALUE = "LUTValue";
        /// <summary>
        /// Takes an XI_TRG_SOURCE value passed as an integer. trigger_software fires a frame only
        /// when the source is XI_TRG_SOFTWARE.
        /// </summary>
        public const string XI_PRM_TRG_SOURCE = "trigger_source";
        public const string XI_PRM_TRG_SOFTWARE = "trigger_software";
        /// <summary>
        /// xiSetParam takes no line index, so the selector parameter chooses which input the
        /// following mode and level calls act on. Set it first.
        /// </summary>
        public const string XI_PRM_GPI_SELECTOR = "gpi_selector";
        public const string XI_PRM_GPI_MODE = "gpi_mode";
        public const string XI_PRM_GPI_LEVEL = "gpi_level";
        /// <summary>
        /// The selector chooses which output the following gpo_mode call applies to, so it must be
        /// set before the mode.
        /// </summary>
        public const string XI_PRM_GPO_SELECTOR = "gpo_selector";
        public const string XI_PRM_GPO_MODE = "gpo_mode";
        /// <summary>
        /// The selector picks the LED that led_mode then configures.
        /// </summary>
        public const string XI_PRM_LED_SELECTOR = "led_selector";
        public const string XI_PRM_LED_MODE = "led_mode";
        // parameter info modifiers
        public const string XI_PRM_INFO_MIN = ":min";
        /// <summary>
        /// Modifiers are appended to a parameter name rather than used alone. For example,
        /// XI_PRM_EXPOSURE + XI_PRM_INFO_MAX gives "exposure:max".
        /// </summary>
        public const string XI_PRM_INFO_MAX = ":max";
        public const string XI_PRM_INFO = ":info";
        #endregion

        #region Frequently Used API functions
        // FUNCTIONS: 
        // openning and closing devices
        // get number of connected devices
        [DllImport("m3Api.dll", EntryPoint = "xiGetNumberDevices", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiGetNumberDevices(out uint pNumberDevices);
        // open device indicated by DevId parameter
        [DllImport("m3Api.dll", EntryPoint = "xiOpenDevice", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiOpenDevice([In] UInt32 DevId, out IntPtr hDevice);
        // device close
        [DllImport("m3Api.dll", EntryPoint = "xiCloseDevice", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiCloseDevice([In] IntPtr hDevice);
        // start, stop image data acquisition
        [DllImport("m3Api.dll", EntryPoint = "xiStartAcquisition", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiStartAcquisition([In] IntPtr hDevice);
        /// <summary>
        /// Takes the same handle that xiOpenDevice returned. The handle stays open after this call
        /// until xiCloseDevice.
        /// </summary>
        [DllImport("m3Api.dll", EntryPoint = "xiStopAcquisition", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiStopAcquisition([In] IntPtr hDevice);
        // get next image from an internal buffer
        [DllImport("m3Api.dll", EntryPoint = "xiGetImage", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int xiGetImage([In] IntPtr hDevice, [In] UInt32 timeout, out XI_IMG img);
        #endregion

        #region Parameter Get/Set functions
        // float/int type family
        public enum XI_PRM_TYPE
        {
            /// <summary>
            /// The type passed to xiSetParam/xiGetParam must match what val points to, and size
            /// must be its byte count. For example, an int with xiTypeInteger has size 4, and a
            /// float with xiTypeFloat also has size 4.
            /// </summary>
            xiTypeInteger = 0,
            xiTypeFloat = 1,
            /// <summary>
            /// For strings, val is a caller-owned byte buffer and size is its capacity in bytes.
            /// </summary>
            xiTypeString = 2
        };
        // parameter set function, val has a type in accordance to t parameter
        [DllImport("m3Api.dll", EntryPoint = "xiSetParam", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public unsafe static extern int xiSetParam([In] IntPtr hDevice, string prm, void* val, UInt32 size, XI_PRM_TYPE type);

        // parameter get function, val has a type in accordance to t parameter
        [DllImport("m3Api.dll", EntryPoint = "xiGetParam", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = false, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public unsafe static extern int xiGetParam([In] IntPtr hDevice, string prm, void* val, UInt32* size, xiApi.XI_PRM_TYPE* type);
        #endregion

        // Image data format
        public enum XI_IMG_FORMAT
        {
            // MONO, 8bits
            XI_MONO8 = 0,
            // MONO, 16bits
            XI_MONO16 = 1,
            // RGB, 24bits
            XI_RGB24 = 2,
            // RGB, 32bits (the last 8bits are not used)
            XI_RGB32 = 3,
            // RGB, 24bits planar
            XI_RGB_PLANAR = 4,
            // Raw8, Bayer pattern
            XI_RAW8 = 5,
            // Raw16, Bayer pattern, 2 bytes per pixel
            XI_RAW16 = 6
        };

        // Defines modes of the general purpose input of the device
        public enum XI_GPI_MODE
        {
            // device general-purpose input channel is disabled	
            XI_GPI_OFF = 0,
            // device general-purpose input channel is used to trigger acquisition start	
            XI_GPI_TRIGGER = 1,
            // device general-purpose input channel is used to get external event input value
            XI_GPI_EXT_EVENT = 2
        };

        // Defines trigger sources
        public enum XI_TRG_SOURCE
        {
            XI_TRG_OFF = 0,	//No trigger
            XI_TRG_EDGE_RISING = 1,	//Trigger on Rising edge (positive edge)
            XI_TRG_EDGE_FALLING = 2,//Trigger on Falling edge (negative edge)
            XI_TRG_SOFTWARE = 3,	//Software trigger
            /// <summary>
            /// This member has no explicit value, so it follows the previous one and equals 4.
            /// </summary>
            XI_TRG_OUT,	// trigger out signal
        };

        // Defines behaviour of API internal buffering
        public enum XI_BP
        {
            /// <summary>
            /// Value for XI_PRM_BUFFER_POLICY, passed as an integer.
            /// </summary>
            XI_BP_UNSAFE = 0,	//Unsafe buffering policy - lower memory consumption
            XI_BP_SAFE = 1	//Safe buffering policy - memory consumption is increased
        }

        // Defines GPO modes
        public enum XI_GPO_MODE
        {
            /// <summary>
            /// Values for XI_PRM_GPO_MODE, passed as integers after gpo_selector has been set.
            /// </summary>
            XI_GPO_OFF = 0,             // device general-purpose output channel is disabled
            XI_GPO_ON = 1,              // pin has logical 1
            XI_GPO_FRAME_ACTIVE = 2,    // device drives the channel to logical 1 while frame is active; logical 0 otherwise
            XI_GPO_FRAME_ACTIVE_NEG = 3,// device drives the channel to logical 0 while frame is active; logical 1 otherwise
            XI_GPO_EXPOSURE_ACTIVE = 4, // device drives the channel to logical 1 while exposure is active; logical 0 otherwise
            XI_GPO_EXPOSURE_ACTIVE_NEG = 5 // device drives the channel to logical 0 while exposure is active; logical 1 otherwise
        }

        // Image buffer structure 
        public unsafe struct XI_IMG
        {
            /// <summary>
            /// Fields are laid out sequentially in declaration order, so do not reorder, add or
            /// remove them. bp is pointer-sized, which makes the struct larger in a 64-bit process
            /// than in a 32-bit one.
            /// </summary>
            public UInt32 size; // XI_IMG size in bytes
            /// <summary>
            /// Points to memory owned by the native API, not managed memory, so it must be read
            /// through unsafe code or Marshal.
            /// </summary>
            public void* bp;	// pointer to data buffer
            /// <summary>
            /// Capacity of the buffer at bp in bytes. It can exceed width * height times the bytes
            /// per pixel of frm.
            /// </summary>
            public UInt32 bp_size; // buffer size in bytes
            /// <summary>
            /// The enum has an int underlying type, so this field is 4 bytes in the struct layout.
            /// </summary>
            public XI_IMG_FORMAT frm; // image format
            public UInt32 width;	// image width
            public UInt32 height; // image height
            public UInt32 nframe;	// number of frame
            /// <summary>
            /// The full timestamp is tsSec plus tsUSec / 1,000,000. For example, tsSec 12 and
            /// tsUSec 250000 give 12.25 s.
            /// </summary>
            public UInt32 tsSec;	// timestamp seconds 
            /// <summary>
            /// tsUSec holds only the sub-second part, so a difference between frames must borrow
            /// from tsSec when this field decreases.
            /// </summary>
            public UInt32 tsUSec;	// timestamp microseconds
            /// <summary>
            /// Levels of the general-purpose inputs sampled with this frame.
            /// </summary>
            public UInt32 GPI_level; // GPI level
        }

        // available LED modes
        public enum XI_LED_MODE
        {
            /// <summary>
            /// Values for XI_PRM_LED_MODE, passed as integers after led_selector has been set.
            /// </summary>
            XI_LED_HEARTBEAT = 0, // LED blinks at low freq. when device is idle and at higher freq. when acquisition is running
            XI_LED_TRIGGER_ACTIVE = 1, // LED is on when external trigger detected
            XI_LED_EXT_EVENT_ACTIVE = 2, // LED is on when external event detected
            XI_LED_ACQUISITION = 3, // LED is on when image acquisition is active
            XI_LED_EXPOSURE_ACTIVE = 4, // LED is on when exposure is active
            XI_LED_FRAME_ACTIVE = 5, // LED is on when frame is active (acquiring or sending)
            XI_LED_LINK = 6,	// LED is on when device USB/PCI link is active
            XI_LED_OFF = 7, // LED is off
            XI_LED_ON = 8	// LED is always on											
        }
    }
}
