/*
 * Holds video source settings as plain classes that XmlSerializer reads and writes: encoding
 * options, DirectShow capture device state, common timing, and per-camera groups. Nullable values
 * marked IsNullable are written as nil elements when unset, so a missing setting stays distinct
 * from zero. XmlIgnore keeps runtime-only data out of the XML, and a few computed properties
 * translate between stored and convenient forms.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using DirectShowLib;

namespace TelnoRen.Video.Interfaces {
	[Serializable]
	public struct CrossbarRouting {
		public int InputPin { get; set; }
		public int OutputPin { get; set; }
	}
	[Serializable]
	public struct CrossbarPort {
		public int Index { get; set; }
		public int RelatedPin { get; set; }
		public string PhysicalConnector { get; set; }
	}
	public class VideoSourceSettingsEncoding {
		public bool EncodeWithGigESettings { get; set; }

		public bool EncodeWithDeflickerFilter { get; set; }

		/// <summary>
		/// Get-only and always false; XmlSerializer skips properties without a setter, so it never
		/// appears in saved XML.
		/// </summary>
		public bool SaveInterlaced {
			get { return false; }
		}

		public bool SaveRawFrames { get; set; }

		public VideoResizeInfo ResizeEncoding { get; set; }
		
		/// <summary>
		/// Creates ResizeEncoding so it is not null after construction; the two false assignments
		/// equal the bool defaults.
		/// </summary>
		public VideoSourceSettingsEncoding() {
			ResizeEncoding = new VideoResizeInfo();
			EncodeWithGigESettings = false;
			EncodeWithDeflickerFilter = false;
		}
	}
	public class VideoSourceSettingsDirectShow {
		/// <summary>
		/// Each proc amp value is a nullable public field paired with a string flag; a null value
		/// is saved as a nil element rather than dropped, and both fields are read back
		/// independently.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public int? ProcAmpBrightness;
		[XmlElement(IsNullable = true)]
		public string ProcAmpBrightnessFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpContrast;
		[XmlElement(IsNullable = true)]
		public string ProcAmpContrastFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpHue;
		[XmlElement(IsNullable = true)]
		public string ProcAmpHueFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpSaturation;
		[XmlElement(IsNullable = true)]
		public string ProcAmpSaturationFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpSharpness;
		[XmlElement(IsNullable = true)]
		public string ProcAmpSharpnessFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpGamma;
		[XmlElement(IsNullable = true)]
		public string ProcAmpGammaFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpColorEnable;
		[XmlElement(IsNullable = true)]
		public string ProcAmpColorEnableFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpWhiteBalance;
		[XmlElement(IsNullable = true)]
		public string ProcAmpWhiteBalanceFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpBacklightCompensation;
		[XmlElement(IsNullable = true)]
		public string ProcAmpBacklightCompensationFlag;
		[XmlElement(IsNullable = true)]
		public int? ProcAmpGain;
		[XmlElement(IsNullable = true)]
		public string ProcAmpGainFlag;

		public VideoResizeInfo ResizeSource { get; set; }

		/// <summary>
		/// Shorthand over ResizeSource, ignored by XML so that only ResizeSource is stored. It
		/// reads true only for Percentage with both sizes exactly 0.5. Setting true replaces
		/// ResizeSource with that; setting false replaces it with a default VideoResizeInfo, so
		/// assigning false after a 0.25 resize also clears it. ResizeSource must be non-null when
		/// this is read.
		/// </summary>
		[XmlIgnore]
		public bool ResizeHalf {
			get { return ResizeSource.VideoResizeSizeType == VideoResizeSizeTypeEnum.Percentage && ResizeSource.ResizeWidth == 0.5 && ResizeSource.ResizeHeight == 0.5; }
			set {
				if (value) {
					ResizeSource = new VideoResizeInfo {
						VideoResizeSizeType = VideoResizeSizeTypeEnum.Percentage,
						ResizeWidth = 0.5,
						ResizeHeight = 0.5
					};
				} else {
					ResizeSource = new VideoResizeInfo();
				}
			}
		}

		public DirectShowMediaTypeConnectionEum MediaTypeConnection { get; set; }
		/// <summary>
		/// Starts at -1 from the constructor rather than at the int default of 0.
		/// </summary>
		public int CustomMediaTypeIndex { get; set; }
		public uint CustomMediaTypeWidth { get; set; }
		public uint CustomMediaTypeHeight { get; set; }

		/// <summary>
		/// XmlSerializer cannot handle Dictionary types, so both maps are excluded and exist only
		/// in memory; the constructor gives them empty instances.
		/// </summary>
		[XmlIgnore]
		public Dictionary<int, MediaTypeDS> MediaTypes { get; set; }

		[XmlIgnore]
		public Dictionary<int, VideoStreamConfigCaps> StreamConfigCapabilities { get; set; }
		public bool UseTimeStampHack { get; set; }
		public bool HasCrossbar { get; set; }
		public List<CrossbarPort> CrossbarOutputs { get; set; }
		public List<CrossbarPort> CrossbarInputs { get; set; }
		/// <summary>
		/// CrossbarRouting is a struct, so this getter returns a copy; change a pin by assigning a
		/// whole new value.
		/// </summary>
		public CrossbarRouting CrossbarRouting { get; set; }
		public bool HasProcAmpSupport { get; set; }
		public bool HasAnalogVideoDecoderSupport { get; set; }
		public string VideoDecoderTVFormat { get; set; }

		/// <summary>
		/// Nullable bools keep unset apart from false; null is written as a nil element.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public bool? VideoDecoderVCRInput { get; set; }

		[XmlElement(IsNullable = true)]
		public bool? VideoDecoderOutputEnable { get; set; }

		public uint DeepUpdateVersion { get; set; }
		
		/// <summary>
		/// Sets empty collections and a fresh ResizeSource so callers and ResizeHalf can read them
		/// without null checks.
		/// </summary>
		public VideoSourceSettingsDirectShow()
		{
			CrossbarOutputs = new List<CrossbarPort>();
			CrossbarInputs = new List<CrossbarPort>();
			MediaTypes = new Dictionary<int, MediaTypeDS>();
			StreamConfigCapabilities = new Dictionary<int, VideoStreamConfigCaps>();
			CustomMediaTypeIndex = -1;
			MediaTypeConnection = DirectShowMediaTypeConnectionEum.Default;
			ResizeSource = new VideoResizeInfo();
		}
	}
	public class VideoSourceSettingsCommon {
		public VideoInterlacedMode InterlacedInputMode { get; set; }

		/// <summary>
		/// XmlSerializer does not write TimeSpan values usefully, so the real delay is ignored here
		/// and saved through XMLVideoDelay.
		/// </summary>
		[XmlIgnore]
		public TimeSpan VideoDelay { get; set; }

		
		/// <summary>
		/// Converts the delay to and from xs:duration text, so 1.5 seconds becomes PT1.5S; an
		/// invalid string makes the setter throw FormatException.
		/// </summary>
		[XmlAttribute("VideoDelay", DataType = "duration")]
		public string XMLVideoDelay {
			get { return XmlConvert.ToString(VideoDelay); }
			set { VideoDelay = XmlConvert.ToTimeSpan(value); }
		}
	}
	public class VideoSourceSettingsProsilicaGigE {
		public string PixelFormat { get; set; }

		/// <summary>
		/// Nullable numeric options are written as nil when null, which keeps unset camera values
		/// apart from zero; mode options are plain strings.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public float? FrameRate { get; set; }

		public string ExposureMode { get; set; }
		public string ExposureAutoAlgorithmMode { get; set; }
		public string EdgeFilter { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureValue { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoMin { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoMax { get; set; }

		public string ExposureAutoAlgorithm { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoTolerance { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoOutliers { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoRate { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? ExposureAutoTarget { get; set; }
		public string GainMode { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainValue { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoMin { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoMax { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoTolerance { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoOutliers { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoRate { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? GainAutoTarget { get; set; }
		public string WhiteBalanceMode { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? WhiteBalanceRedValue { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? WhiteBalanceBlueValue { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? WhiteBalanceAutoRate { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? WhiteBalanceAutoTolerance { get; set; }

		/// <summary>
		/// Region offset and size are each nullable, so any subset of them can be set.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public uint? RegionX { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? RegionY { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? RegionWidth { get; set; }

		[XmlElement(IsNullable = true)]
		public uint? RegionHeight { get; set; }
		public string LoadSettingsFromCameraProfile { get; set; }
		public string SaveSettingsToCameraProfile { get; set; }
		public bool LogProperties { get; set; }
		public bool SkipAutoAdjustPacketSize { get; set; }
	}
	public class VideoSourceSettingsPointGrey {
	}
	public class VideoSourceSettingsUEye {
		public bool LogProperties { get; set; }

		/// <summary>
		/// Same nullable pattern as the GigE settings: a null frame rate or exposure is saved as
		/// nil.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public double? FrameRate { get; set; }
		public string FrameRateMode { get; set; }
		public string ExposureMode { get; set; }

		[XmlElement(IsNullable = true)]
		public double? ExposureValue { get; set; }
		
		public string MasterGainMode { get; set; }
		public string WhiteBalanceMode { get; set; }

		[XmlElement(IsNullable = true)]
		public int? MasterGainValue { get; set; }

		[XmlElement(IsNullable = true)]
		public int? PixelClock { get; set; }

		[XmlElement(IsNullable = true)]
		public int? AutoWhiteBalanceRedOffset { get; set; }

		[XmlElement(IsNullable = true)]
		public int? AutoWhiteBalanceBlueOffset { get; set; }

		[XmlElement(IsNullable = true)]
		public int? WhiteBalanceColorGainRedValue { get; set; }

		[XmlElement(IsNullable = true)]
		public int? WhiteBalanceColorGainGreenValue { get; set; }

		[XmlElement(IsNullable = true)]
		public int? WhiteBalanceColorGainBlueValue { get; set; }

		[XmlElement(IsNullable = true)]
		public double? ExposureAutoMax { get; set; }

		[XmlElement(IsNullable = true)]
		public int? EdgeEnhancement { get; set; }

		public bool UseBayerColorMode { get; set; }
	}
	public class VideoSourceSettingsXimea {	}
}
