/*
 * Holds the DirectShow capture settings of one video source as an XML-serializable bag. It covers
 * the source resize, the media type connection, and crossbar ports and routing. It also holds
 * nullable ProcAmp, camera-control and analog-decoder values, each value paired with a string
 * flag. The constructor fills in defaults, so a new instance starts with empty crossbar lists, an
 * automatic connection and a default resize rather than nulls. ResizeHalf is only a view over
 * ResizeSource and is kept out of the XML, so ResizeSource alone carries the resize state.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnitsNet;

namespace MelraLin.Collect.Core.Video
{
    public class VideoSourceSettingsDirectShow
    {
        public VideoSourceSettingsDirectShow()
        {
            CrossbarOutputs = new List<CrossbarPort>();
            CrossbarInputs = new List<CrossbarPort>();
            // Starts at -1 instead of the int default of 0.
            CustomMediaTypeIndex = -1;
            MediaTypeConnection = DirectShowMediaTypeConnectionEum.Automatic;
            ResizeSource = new VideoResizeInfo();
        }

        public VideoResizeInfo ResizeSource { get; set; }

        /// <summary>
        /// Ignored by XmlSerializer because its value is derived entirely from ResizeSource;
        /// serializing it too would write the same state twice and let the two copies disagree on
        /// load.
        /// </summary>
        [XmlIgnore]
        public bool ResizeHalf
        {
            // True only when the type is SpecificDimension and both factors are exactly 0.5. For
            // example, width 0.5 with height 0.25 gives false. The exact double comparison matches
            // because the setter stores the same 0.5 literal.
            get { return (ResizeSource.VideoResizeSizeType == VideoResizeSizeTypeEnum.SpecificDimension && ResizeSource.ResizeWidth == 0.5 && ResizeSource.ResizeHeight == 0.5); }
            // Setting false replaces ResizeSource with a fresh default VideoResizeInfo, so it
            // discards any resize configuration, not only a half-size one.
            set { if (value) ResizeSource = new VideoResizeInfo { VideoResizeSizeType = VideoResizeSizeTypeEnum.SpecificDimension, ResizeWidth = 0.5, ResizeHeight = 0.5 }; else ResizeSource = new VideoResizeInfo(); }
        }

        public DirectShowMediaTypeConnectionEum MediaTypeConnection { get; set; }
        public Int32 CustomMediaTypeIndex { get; set; }
        public UInt32 CustomMediaTypeWidth { get; set; }
        public UInt32 CustomMediaTypeHeight { get; set; }

        public Boolean TimeStampManually { get; set; }
        public Boolean HasCrossbar { get; set; }
        public List<CrossbarPort> CrossbarOutputs { get; set; }
        public List<CrossbarPort> CrossbarInputs { get; set; }
        public CrossbarRouting CrossbarRouting { get; set; }

        public bool HasProcAmpSupport { get; set; }

        /// <summary>
        /// With IsNullable set, XmlSerializer writes a null value as an element marked xsi:nil
        /// instead of dropping it. Each ProcAmp and camera-control value follows this pattern and
        /// sits next to a string flag that this class stores without interpreting.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public int? ProcAmpBrightness;
        [XmlElement(IsNullable = true)]
        public String ProcAmpBrightnessFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpContrast;
        [XmlElement(IsNullable = true)]
        public String ProcAmpContrastFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpHue;
        [XmlElement(IsNullable = true)]
        public String ProcAmpHueFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpSaturation;
        [XmlElement(IsNullable = true)]
        public String ProcAmpSaturationFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpSharpness;
        [XmlElement(IsNullable = true)]
        public String ProcAmpSharpnessFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpGamma;
        [XmlElement(IsNullable = true)]
        public String ProcAmpGammaFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpColorEnable;
        [XmlElement(IsNullable = true)]
        public String ProcAmpColorEnableFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpWhiteBalance;
        [XmlElement(IsNullable = true)]
        public String ProcAmpWhiteBalanceFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpBacklightCompensation;
        [XmlElement(IsNullable = true)]
        public String ProcAmpBacklightCompensationFlag;

        [XmlElement(IsNullable = true)]
        public Int32? ProcAmpGain;
        [XmlElement(IsNullable = true)]
        public String ProcAmpGainFlag;

        /// <summary>
        /// Camera-control values follow the same nullable value plus flag pairing as the ProcAmp
        /// group above.
        /// </summary>
        public Boolean HasCameraControlSupport { get; set; }

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlPan;
        [XmlElement(IsNullable = true)]
        public String CameraControlPanFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlTilt;
        [XmlElement(IsNullable = true)]
        public String CameraControlTiltFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlRoll;
        [XmlElement(IsNullable = true)]
        public String CameraControlRollFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlZoom;
        [XmlElement(IsNullable = true)]
        public String CameraControlZoomFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlExposure;
        [XmlElement(IsNullable = true)]
        public String CameraControlExposureFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlIris;
        [XmlElement(IsNullable = true)]
        public String CameraControlIrisFlag;

        [XmlElement(IsNullable = true)]
        public Int32? CameraControlFocus;
        [XmlElement(IsNullable = true)]
        public String CameraControlFocusFlag;

        public Boolean HasAnalogVideoDecoderSupport { get; set; }
        public String VideoDecoderTVFormat { get; set; }

        /// <summary>
        /// Nullable so an unset decoder option can be told apart from an explicit false.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public Boolean? VideoDecoderVCRInput { get; set; }

        [XmlElement(IsNullable = true)]
        public Boolean? VideoDecoderOutputEnable { get; set; }

        public UInt32 DeepUpdateVersion { get; set; }
    }
}
