/*
 * Video capture settings, persisted through SettingsFile as VideoCaptureSettings.xml: an enable
 * flag and delay, encoder and debug options, mobile camera ports and pairing mode, buffered
 * playback, and one source list per camera kind. The constructor sets defaults, which stay for any
 * element the file omits. AllVideoSources merges the per-kind lists into one sequence, drops null
 * entries and removes duplicate identifiers, and SettingsModel relies on it to refresh each source
 * once after loading.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MelraLin.Collect.Core.Video;

namespace MotionCatalyst.Settings.Video
{
	

	public sealed class VideoCaptureSettings : SettingsFile<VideoCaptureSettings>
	{
		public VideoCaptureSettings()
		{
			IsEnabled = true;
			// Stored in the file as the XML duration PT0.08S through XMLDVDelay.
			DVDelay = TimeSpan.FromMilliseconds(80.0);
			// Lists start empty rather than null because AllVideoSources calls Where on every one
			// of them.
			VideoSourcesDirectShow = [];
			VideoSourcesPointGrey = [];
			VideoSourcesProsilicaGigE = [];
			VideoSourcesUEye = [];
			VideoSourcesXimea = [];
			VideoSourcesHalcon = [];
			VideoSourcesDebugCam = [];
			VideoSourcesSpinnaker = [];
			VideoSourcesMVS = [];
			VideoSourcesFile = [];
			VideoSourcesMobileCamera = [];
			MobileCameraPort = 8765;
			MobileCameraUsbPort = 8766;
			MobileCameraPairingMode = MobileCameraPairingModeEnum.Auto;
			DebugDirectshowGraphLogging = false;
			DebugDirectshowGraphROT = false;
			DebugDirectshowVerboseIC = false;
			OverrideScreenCaptureWmEncProfile = string.Empty;
			PatchNvidiaSessionLimit = false;
		}

        private bool _debugDirectshowGraphRot;

		public bool DebugDirectshowGraphROT
        {
			get { return _debugDirectshowGraphRot; }
			set { _debugDirectshowGraphRot = value;}
        }

        private bool _debugDirectshowGraphLogging;

        public bool DebugDirectshowGraphLogging
        {
			get { return _debugDirectshowGraphLogging; }
			set { _debugDirectshowGraphLogging = value;}

        }

        private bool _debugDirectshowVerboseIc;

        public bool DebugDirectshowVerboseIC
        {
			get { return _debugDirectshowVerboseIc; }
			set { _debugDirectshowVerboseIc = value; }
        }

        private bool _halconDebugLogging;

        public bool HalconDebugLogging
        {
			get { return _halconDebugLogging; }
			set { _halconDebugLogging = value; }
		}

		public bool IsEnabled { get; set; }

		/// <summary>
		/// The TimeSpan itself is kept out of the XML; XMLDVDelay carries it as an xs:duration
		/// attribute named DVDelay.
		/// </summary>
		[XmlIgnore]
		public TimeSpan DVDelay { get; set; }

		[XmlAttribute("DVDelay", DataType = "duration")]
		public string XMLDVDelay
		{
			get => System.Xml.XmlConvert.ToString(DVDelay);
			// Text that is not a valid duration makes ToTimeSpan throw. That fails the whole Load,
			// and SettingsFile then falls back to a default instance.
			set => DVDelay = System.Xml.XmlConvert.ToTimeSpan(value);
		}

		public bool UseSystemClockTimestampingForProsilica { get; set; }

		// ReSharper disable once InconsistentNaming
		public List<VideoSourceDirectShow> VideoSourcesDirectShow { get; set; }

		public string OverrideScreenCaptureWmEncProfile { get; set; }

		public int DefaultVideoEncoderProfileIndex { get; set; }

		public int VideoEncoderProfileId { get; set; }

		public bool NvencChoiceRepairAfter2618Completed { get; set; }

		/// <remarks>
		/// Nvidia patches drivers to remove 2-session recording limit
		/// https://github.com/keylase/nvidia-patch
		/// </remarks>
		public bool PatchNvidiaSessionLimit { get; set; }

		// ReSharper disable once InconsistentNaming
		public List<VideoSourceProsilicaGigE> VideoSourcesProsilicaGigE { get; set; }

		public List<VideoSourcePointGrey> VideoSourcesPointGrey { get; set; }

		public List<VideoSourceUEye> VideoSourcesUEye { get; set; }

		public List<VideoSourceXimea> VideoSourcesXimea { get; set; }

		public List<VideoSourceHalcon> VideoSourcesHalcon { get; set; }

		public List<VideoSourceDebugCam> VideoSourcesDebugCam { get; set; }

		public List<VideoSourceSpinnaker> VideoSourcesSpinnaker { get; set; }

		public List<VideoSourceMVS> VideoSourcesMVS { get; set; }

		public List<VideoSourceFile> VideoSourcesFile { get; set; }
		public List<VideoSourceMobileCamera> VideoSourcesMobileCamera { get; set; }

		/// <summary>
		/// The lists are copied eagerly in a fixed kind order, and DistinctBy then filters that
		/// copy lazily by VideoSource.ToIdentifier. A null list, as opposed to a null entry, makes
		/// Where throw.
		/// </summary>
		public IEnumerable<VideoSource> AllVideoSources()
		{
			var sources = new List<VideoSource>();
			sources.AddRange(VideoSourcesDirectShow.Where(a => a != null));
			sources.AddRange(VideoSourcesPointGrey.Where(a => a != null));
			sources.AddRange(VideoSourcesProsilicaGigE.Where(a => a != null));
			sources.AddRange(VideoSourcesUEye.Where(a => a != null));
			sources.AddRange(VideoSourcesXimea.Where(a => a != null));
			sources.AddRange(VideoSourcesHalcon.Where(a => a != null));
			sources.AddRange(VideoSourcesDebugCam.Where(a => a != null));
			sources.AddRange(VideoSourcesSpinnaker.Where(a => a != null));
			sources.AddRange(VideoSourcesMVS.Where(a => a != null));
			sources.AddRange(VideoSourcesFile.Where(a => a != null));
			sources.AddRange(VideoSourcesMobileCamera.Where(a => a != null));
			// DistinctBy keeps the first element for each identifier. For example, if a DirectShow
			// entry and a File entry share an identifier, the DirectShow one is returned, because
			// its list is added first.
			return sources.DistinctBy(VideoSource.ToIdentifier);
		}

        public int MobileCameraPort { get; set; }

        public int MobileCameraUsbPort { get; set; }

        public MobileCameraPairingModeEnum MobileCameraPairingMode { get; set; }

        /// <summary>
        /// A file without this element keeps this default instance with buffering disabled.
        /// </summary>
        public BufferedPlaybackSettings BufferedPlayback { get; set; } = new BufferedPlaybackSettings();

        /// <summary>
        /// Persisted vendor preference for the recording encoder, "auto" by default.
        /// </summary>
        public string RecordingAdapterVendor { get; set; } = "auto";
    }
}
