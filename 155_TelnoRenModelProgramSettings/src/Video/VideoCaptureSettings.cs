/*
 * Video capture settings file: an enable flag, one list of sources per camera family, DirectShow
 * and Halcon debug switches, the DV delay and encoder options. The constructor sets the defaults.
 * XML ignores the DVDelay TimeSpan and stores it through XMLDVDelay as an xs:duration attribute
 * string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.Model.ProgramSettings.Video
{
   public class VideoCaptureSettings : SettingsFile<VideoCaptureSettings>
   {
      #region Constructor(s)

      public VideoCaptureSettings()
      {
         IsEnabled = true;
         // 80 ms, which XmlConvert writes as "PT0.08S".
         DVDelay = TimeSpan.FromMilliseconds(80);
         // Every source list starts empty, so callers can add sources without checking for null.
         VideoSourcesDirectShow = new List<VideoSourceDirectShow>();
         VideoSourcesPointGrey = new List<VideoSourcePointGrey>();
         VideoSourcesProsilicaGigE = new List<VideoSourceProsilicaGigE>();
         VideoSourcesUEye = new List<VideoSourceUEye>();
         VideoSourcesXimea = new List<VideoSourceXimea>();
         VideoSourcesHalcon = new List<VideoSourceHalcon>();
         VideoSourcesDebugCam = new List<VideoSourceDebugCam>();
         VideoSourcesSpinnaker = new List<VideoSourceSpinnaker>();
         DebugDirectshowGraphLogging = false;
         DebugDirectshowGraphROT = false;
         DebugDirectshowVerboseIC = false;
         OverrideScreenCaptureWmEncProfile = string.Empty;
         PatchNvidiaSessionLimit = false;
      }

      #endregion

      #region Properties - Backing

      /// <summary>
      /// Plain backing fields. Their properties add no logic and serialize like auto-properties.
      /// </summary>
      private bool _debugDirectshowGraphLogging;
      private bool _debugDirectshowGraphRot;
      private bool _debugDirectshowVerboseIc;
      private bool _halconDebugLogging;

      #endregion

      #region Properties - Interface

      public bool DebugDirectshowGraphROT
      {
         get => _debugDirectshowGraphRot;
         set => _debugDirectshowGraphRot = value;
      }

      public bool DebugDirectshowGraphLogging
      {
         get => _debugDirectshowGraphLogging;
         set => _debugDirectshowGraphLogging = value;
      }

      public bool DebugDirectshowVerboseIC
      {
         get => _debugDirectshowVerboseIc;
         set => _debugDirectshowVerboseIc = value;
      }

      public bool HalconDebugLogging
      {
         get => _halconDebugLogging;
         set => _halconDebugLogging = value;
      }

      public bool IsEnabled { get; set; }
      public List<VideoSourceDirectShow> VideoSourcesDirectShow { get; set; }
      public List<VideoSourceProsilicaGigE> VideoSourcesProsilicaGigE { get; set; }
      public List<VideoSourcePointGrey> VideoSourcesPointGrey { get; set; }
      public List<VideoSourceUEye> VideoSourcesUEye { get; set; }
      public List<VideoSourceXimea> VideoSourcesXimea { get; set; }
      public List<VideoSourceHalcon> VideoSourcesHalcon { get; set; }
      public List<VideoSourceDebugCam> VideoSourcesDebugCam { get; set; }
      public List<VideoSourceSpinnaker> VideoSourcesSpinnaker { get; set; }
      /// <summary>
      /// Ignored by XML; XMLDVDelay carries the value instead.
      /// </summary>
      [XmlIgnore]
      public TimeSpan DVDelay { get; set; }

      [XmlAttribute("DVDelay", DataType = "duration")]
      public string XMLDVDelay
      {
         get { return XmlConvert.ToString(this.DVDelay); }
         // An invalid duration string throws during deserialization, and Load(string) then falls
         // back to defaults for the whole file.
         set { DVDelay = XmlConvert.ToTimeSpan(value); }
      }

      public bool UseSystemClockTimestampingForProsilica { get; set; }

      /// <summary>
      /// Set this value to load an arbitrary wmv profile when recording a capture with screen capture video inputs.
      /// This setting should be StringEmpty by default and only used for debugging purposes.
      /// </summary>
      /// <remarks>This value is not currently checked for input validity.</remarks>
      public string OverrideScreenCaptureWmEncProfile { get; set; }

      /// <summary>
      /// Defaults to 0 when neither the constructor nor the file sets it.
      /// </summary>
      public int DefaultVideoEncoderProfileIndex { get; set; }

      public bool PatchNvidiaSessionLimit { get; set; }

      #endregion
   }
}
