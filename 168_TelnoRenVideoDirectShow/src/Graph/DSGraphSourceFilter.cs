/*
 * Builds and drives a DirectShow graph for one video source: a capture or DV device bound from its
 * moniker string, or a media file read through a reader chosen by its extension. The graph is
 * built in stages. Creation makes the source filters. Rendering adds them to the graph and pushes
 * stored crossbar routing, capture format and procamp values onto the device. Post-rendering reads
 * the frame duration. Destruction releases the filters. The source filter field, the file reader
 * and splitter fields and the lost-device flag are shared across these stages. Every setting
 * getter and setter locks DSGraph._syncRoot. The Configure methods rebuild the graph around a
 * property page and call Run again if it was running before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using TelnoRen.Common;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.DirectShow.VideoRenderers;
using TelnoRen.Video.Interfaces;
using ComUtils = DirectShowLib.ComUtils;

namespace TelnoRen.Video.DirectShow.Graph
{
    public class DSGraphSourceFilter : DSGraph, IGraphCaptureDevice, IDirectshowConfigurator, IVideoSourceConfigurator
    {

        /// <summary>
        /// Maps each procamp mode setting to its IAMVideoProcAmp property. A mode key missing here
        /// falls through to the analog decoder branch in the mode getters and setters.
        /// </summary>
        private static readonly Dictionary<DirectshowSettingMode, DirectShowLib.VideoProcAmpProperty> ModeSettingToProcampSetting = new Dictionary<DirectshowSettingMode, DirectShowLib.VideoProcAmpProperty>()
		                                                                        {
		                                                                            {DirectshowSettingMode.Procamp_BacklightCompensation, DirectShowLib.VideoProcAmpProperty.BacklightCompensation},
		                                                                            {DirectshowSettingMode.Procamp_Brightness, DirectShowLib.VideoProcAmpProperty.Brightness},
		                                                                            {DirectshowSettingMode.Procamp_ColorEnable,DirectShowLib.VideoProcAmpProperty.ColorEnable},
		                                                                            {DirectshowSettingMode.Procamp_Contrast, DirectShowLib.VideoProcAmpProperty.Contrast},
		                                                                            {DirectshowSettingMode.Procamp_Gain, DirectShowLib.VideoProcAmpProperty.Gain},
		                                                                            {DirectshowSettingMode.Procamp_Gamma, DirectShowLib.VideoProcAmpProperty.Gamma},
		                                                                            {DirectshowSettingMode.Procamp_Hue, DirectShowLib.VideoProcAmpProperty.Hue},
		                                                                            {DirectshowSettingMode.Procamp_Saturation, DirectShowLib.VideoProcAmpProperty.Saturation},
		                                                                            {DirectshowSettingMode.Procamp_Sharpness, DirectShowLib.VideoProcAmpProperty.Sharpness},
		                                                                            {DirectshowSettingMode.Procamp_WhiteBalance, DirectShowLib.VideoProcAmpProperty.WhiteBalance},
		                                                                        };

        /// <summary>
        /// Same mapping for the integer level settings. Keys absent here are handled as
        /// IAMAnalogVideoDecoder settings. RunSettingCommand walks the Values of this map to
        /// restore every procamp property.
        /// </summary>
        private static readonly Dictionary<DirectshowSettingInt, DirectShowLib.VideoProcAmpProperty> IntSettingToProcampSetting = new Dictionary<DirectshowSettingInt, DirectShowLib.VideoProcAmpProperty>()
		                                                                        {
		                                                                            {DirectshowSettingInt.Procamp_BacklightCompensation, DirectShowLib.VideoProcAmpProperty.BacklightCompensation},
		                                                                            {DirectshowSettingInt.Procamp_Brightness, DirectShowLib.VideoProcAmpProperty.Brightness},
		                                                                            {DirectshowSettingInt.Procamp_ColorEnable,DirectShowLib.VideoProcAmpProperty.ColorEnable},
		                                                                            {DirectshowSettingInt.Procamp_Contrast, DirectShowLib.VideoProcAmpProperty.Contrast},
		                                                                            {DirectshowSettingInt.Procamp_Gain, DirectShowLib.VideoProcAmpProperty.Gain},
		                                                                            {DirectshowSettingInt.Procamp_Gamma, DirectShowLib.VideoProcAmpProperty.Gamma},
		                                                                            {DirectshowSettingInt.Procamp_Hue, DirectShowLib.VideoProcAmpProperty.Hue},
		                                                                            {DirectshowSettingInt.Procamp_Saturation, DirectShowLib.VideoProcAmpProperty.Saturation},
		                                                                            {DirectshowSettingInt.Procamp_Sharpness, DirectShowLib.VideoProcAmpProperty.Sharpness},
		                                                                            {DirectshowSettingInt.Procamp_WhiteBalance, DirectShowLib.VideoProcAmpProperty.WhiteBalance},
		                                                                        };

        /// <summary>
        /// Display labels stored in CrossbarPort.PhysicalConnector. Only these connector types are
        /// covered: looking up any other type with the indexer throws KeyNotFoundException while
        /// the crossbar is being read.
        /// </summary>
        private static Dictionary<DirectShowLib.PhysicalConnectorType, string> PhysicalConnectorToString = new Dictionary<DirectShowLib.PhysicalConnectorType, string>()
		                                                                                     {
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoTuner, "Video Tuner"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoComposite, "Video Composite"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoSVideo, "Video S-Vide"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoRGB, "Video RGB"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoYRYBY, "Video YRYBY"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoSerialDigital, "Video Serial Digital"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoParallelDigital, "Video Parallel Digital"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoSCSI, "Video SCSI"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoAUX, "Video AUX"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoIEEE1394, "Video Firewire"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoUSB, "Video USB"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoDecoder, "Video Decoder"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoEncoder, "Video Encoder"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.VideoSCART, "Video SCART"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioTuner, "Audio Tuner"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioLine, "Audio Line In"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioMic, "Audio Mic"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioAESDigital, "Audio AES Digital"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioSPDIFDigital, "Audio SPDIF Digital"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioSCSI, "Audio SCSI"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioAUX, "Audio AUX"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioIEEE1394, "Audio Firewire"},
		                                                                                         {DirectShowLib.PhysicalConnectorType.AudioUSB, "Audio USB"},
                                                                                                {DirectShowLib.PhysicalConnectorType.AudioDecoder, "Audio Decoder"},
                                                                                                {DirectShowLib.PhysicalConnectorType.Video_Black, "Video Black"},
                                                                                             };

        /// <summary>
        /// Set once by the constructor and never null. It supplies the source type, identifier,
        /// name and the DirectShow settings that rendering reads and writes back.
        /// </summary>
        protected readonly VideoSourceDirectShow _videoSource;
        /// <summary>
        /// For device sources this is the filter bound from the moniker during creation. For file
        /// sources it is replaced during rendering, first by the file reader and then by the
        /// splitter if one exists, so later pin lookups start from the last filter in that chain.
        /// </summary>
        protected DirectShowLib.IBaseFilter CVideoSourceFilter;
        /// <summary>
        /// Toggled by each DeviceLost graph event. While true, Run, RunAt, Pause and rendering
        /// refuse to proceed.
        /// </summary>
        private bool _hasLostDevice;
        /// <summary>
        /// Starts as an empty delegate, so invoking it needs no null check even with no
        /// subscribers.
        /// </summary>
        private Action<VideoSource> _deviceLostPrivate = delegate { };
        private Action<VideoSource> _deviceResumedPrivate = delegate { };

        public event Action<VideoSource> DeviceLost
        {
            // Lock-free subscribe: the combined delegate is swapped in only if the field still
            // holds the delegate it was built from. Otherwise the loop retries with the newer
            // value, so concurrent adds and removes are never lost.
            add { Action<VideoSource> current = _deviceLostPrivate; Action<VideoSource> old; do { old = current; Action<VideoSource> newValue = (Action<VideoSource>)Delegate.Combine(old, value); current = Interlocked.CompareExchange(ref _deviceLostPrivate, newValue, old); } while (current != old); }
            remove { Action<VideoSource> current = _deviceLostPrivate; Action<VideoSource> old; do { old = current; Action<VideoSource> newValue = (Action<VideoSource>)Delegate.Remove(old, value); current = Interlocked.CompareExchange(ref _deviceLostPrivate, newValue, old); } while (current != old); }
        }

        /// <summary>
        /// Raised on the second DeviceLost event after a loss, when the device is treated as back.
        /// </summary>
        public event Action<VideoSource> DeviceFoundAgain
        {
            // Same compare-and-swap loop as DeviceLost, applied to the resumed handler.
            add { Action<VideoSource> current = _deviceResumedPrivate; Action<VideoSource> old; do { old = current; Action<VideoSource> newValue = (Action<VideoSource>)Delegate.Combine(old, value); current = Interlocked.CompareExchange(ref _deviceResumedPrivate, newValue, old); } while (current != old); }
            remove { Action<VideoSource> current = _deviceResumedPrivate; Action<VideoSource> old; do { old = current; Action<VideoSource> newValue = (Action<VideoSource>)Delegate.Remove(old, value); current = Interlocked.CompareExchange(ref _deviceResumedPrivate, newValue, old); } while (current != old); }
        }

        public VideoSourceDirectShow VideoSource
        {
            get { return _videoSource; }
        }

        public long CurrentPosition
        {
            // Reads the stream position through the graph's IMediaSeeking, in that interface's
            // current time format, which by default is 100-nanosecond units. It returns 0 when no
            // graph exists.
            get
            {
                long pos = 0;
                if(CGraphBuilder != null)
                {
                    var mSeeking = (DirectShowLib.IMediaSeeking)CGraphBuilder;
                    mSeeking.GetCurrentPosition(out pos);
                }
                return pos;
            }
            set
            {
                // Negative values and a missing graph are ignored without error.
                if(CGraphBuilder != null && value >= 0)
                {

                    var mSeeking = (DirectShowLib.IMediaSeeking)CGraphBuilder;
                        
                        //http://msdn.microsoft.com/en-us/library/dd375501(v=vs.85).aspx
                    int hr =
                        mSeeking.SetPositions(value, DirectShowLib.AMSeekingSeekingFlags.AbsolutePositioning, null,
                                              DirectShowLib.AMSeekingSeekingFlags.NoPositioning);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);

                    
                }
            }
        }

        public DSGraphSourceFilter(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, VideoSourceDirectShow sourceFilter)
            : base(comOwner, windowMessageHandler)
        {
	        
            // A null source is rejected up front because every graph stage dereferences it.
            if (sourceFilter == null)
            {
                throw new ArgumentException("The _videoSource parameter must be valid.\n");
            }
            _videoSource = sourceFilter;
            // Hooked so that each time a graph finishes, a file source is rewound to its start.
            GraphComplete += DSGraphCaptureGmfSourceGraphComplete;
        }

        void DSGraphCaptureGmfSourceGraphComplete(IGraph obj)
        {
            if (VideoSource.Type == VideoSourceType.File)
            {
                // Goes through the CurrentPosition setter, so it throws if the seek fails.
                CurrentPosition = 0;
            }
        }
	
        /// <summary>
        /// Collects frame statistics from video endpoint 0 only. When the graph is not running,
        /// only MaxFrameRate is filled in and the other counters keep their defaults.
        /// </summary>
        public virtual VideoSourceStatistics GetVideoSourceStatistics()
        {
            VideoSourceStatistics stats;
            if(!Running)
            {
                stats = new VideoSourceStatistics() { MaxFrameRate = MaxFrameRate };
                return stats;
            }

            var vStats = GetVideoEndpointStatistics(0);


            stats = new VideoSourceStatistics()
                        {
                            CurrentFrameRate = vStats.AverageFrameRate,
                            MaxFrameRate = MaxFrameRate,
                            FramesDropped = vStats.FramesDropped,
                            FramesReceived = vStats.FramesDrawn,
                        };
            return stats;
        }
	    /// <summary>
	    /// Records whether the graph was running, rebuilds it without rendering, and calls Run
	    /// again only in the case where it had been running.
	    /// </summary>
	    public void ChangeVideoOptions(VideoSourceSettingsCommon sourceSettingsCommon, VideoSourceSettingsDirectShow sourceSettingsDirectShow)
	    {
		
            bool startAfter = Running;

            CreateGraph();
            DerenderGraph();

            if (startAfter)
                Run();
	    }

        /// <summary>
        /// Set in post-rendering from the connected media type's AvgTimePerFrame. Both DirectShow
        /// reference time and TimeSpan ticks are 100-nanosecond units, so no scaling is needed.
        /// </summary>
        public TimeSpan TimePerFrame { get; protected set; }
	    public virtual double MaxFrameRate
        {
            get
            {
                //frame rate: http://social.msdn.microsoft.com/Forums/en-US/windowsdirectshowdevelopment/thread/24707fb9-7b5c-4d05-90a3-2b8f1b64bc8d
                    //VFW is hardwired at 30 fps -- sorry, I know.
                    //Every other video format sets an average time per frame in the video header. The actual rendering rate will follow the source.

                var stf = TimePerFrame;

                // Turns the frame duration into frames per second. For example, 333333 ticks is
                // 33.3333 ms; 1/33.3333 is 0.03, and times 1000 gives 30. While TimePerFrame is
                // still zero, the division yields positive infinity.
                var fps = 1.0d / stf.TotalMilliseconds;
                fps = fps * 1000;
                return fps;
            }
        }
        #region Graph management


        /// <summary>
        /// Returns false without touching the base graph while a device loss is pending.
        /// </summary>
        public override bool Run()
        {
            if(_hasLostDevice) // Don't allow us to hang of a lost device that isn't restoring
            {
                return false;
            }
            
            return base.Run();
        }
        public override bool RunAt(long time)
        {
            if(_hasLostDevice) // Don't allow us to hang of a lost device that isn't restoring
            {
                return false;
            }

            return base.RunAt(time);

        }
        public override bool Pause()
        {
            if(_hasLostDevice) // Don't allow us to hang of a lost device that isn't restoring
            {
                return false;
            }
            return base.Pause();
        }

        /// <summary>
        /// Runs the base handler first and then treats DeviceLost events as a toggle. The first one
        /// raises DeviceLost and sets the flag. The next one raises DeviceFoundAgain and clears it.
        /// Handlers run before the flag changes, so inside them the flag still shows the previous
        /// state.
        /// </summary>
        protected override void CustomHandleGraphEvent(DirectShowLib.EventCode ec, IntPtr param1, IntPtr param2)
        {
            base.CustomHandleGraphEvent(ec, param1, param2);
            if(ec == DirectShowLib.EventCode.DeviceLost)
            {
                if(!_hasLostDevice) // This is the first time we've encountered this
                {
                    _deviceLostPrivate(_videoSource);
                    _hasLostDevice = true;
                }
                else // This is the EC_DEVICE_LOST event fired after EC_DEVICE_REMOVED (actual)
                {
                    _deviceResumedPrivate(_videoSource);
                    _hasLostDevice = false;
                }

            }
        }

        /// <summary>
        /// Creation stage: only makes the source filters; adding them to the graph happens in
        /// CustomGraphRendering.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            // Attempt to prevent an A/V desync
            var streams = CGraphBuilder as DirectShowLib.IAMGraphStreams;
            // Offsets streams so they stay in sync and asks for zero maximum graph latency. The
            // graph builder may not expose IAMGraphStreams, and any failure here only logs a
            // warning.
            try
            {
                if(streams != null)
                {
                    int hr = streams.SyncUsingStreamOffset(true); // I've tried false, no difference
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);
                    hr = streams.SetMaxGraphLatency(0);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);
                }
            }
            catch(Exception)
            {
                Log.Video.Warn("DSGraphSourceFilter.CustomGraphCreation failed to set SyncUsingStreamOffset to true");
            }

            // Every exception from filter selection, including the unsupported-type case, is
            // rethrown wrapped as a capture-initialization video exception.
            try
            {
                switch(_videoSource.Type)
                {
                case VideoSourceType.DirectShow:
                case VideoSourceType.DV:
                    // Binds the source's identifier as a moniker display name to get the capture
                    // filter object.
                    CVideoSourceFilter = (DirectShowLib.IBaseFilter)Marshal.BindToMoniker(_videoSource.Identifier);
                    break;
                case VideoSourceType.File:
                    var filInfo = new FileInfo(VideoSource.Identifier);
                    // The extension is lowercased, so ".AVI" and ".avi" choose the same filters. A
                    // file with no extension gets the default branch.
                    var fileExt = filInfo.Extension.ToLower();
                    switch(fileExt)
                    {
                        case ".asf":
                        case ".wmv": // wmv works in gmf
                            {
	                            // The ASF reader parses the file itself, so no separate splitter
	                            // is placed after it.
	                            _cMediaSplitter = null;
                                _cFileReader = (DirectShowLib.IBaseFilter)new DirectShowLib.WMAsfReader();
                            }
                            break;
                        case ".mp4":
                        case ".ogg":
                        case ".mkv":
                        case ".mov":
                            {
                                _cMediaSplitter = null;
                                // A splitter filter created from the installed-filter table acts
                                // as the file reader here, again with no separate splitter.
                                _cFileReader = Definitions.InstalledFilters.CreateDirectshowFilter(ScDsFilters.HaaliMediaSplitter); // Seems to work better with .mp4
                            }
                            break;
                        case ".avi":
                            {
                                // AVI uses a pair: the async reader supplies the byte stream and
                                // the AVI splitter is connected after it during rendering.
                                _cMediaSplitter = (DirectShowLib.IBaseFilter)new DirectShowLib.AviSplitter();
                                _cFileReader = (DirectShowLib.IBaseFilter)new DirectShowLib.AsyncReader();
                            }
                            break;
                        default:
                            // Unknown extensions get only the async reader.
                            _cFileReader = (DirectShowLib.IBaseFilter)new DirectShowLib.AsyncReader();
                            break;
                    }
                    break;
                default:
                    // Any other type (user-encoded, network, ...) is not handled by this graph.
                    throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                throw new VideoExceptionDS(VideoErrorEnum.CaptureInitialization, ex);
            }
        }

        /// <summary>
        /// Runs the base rendering first, then refuses to continue while the device is lost. After
        /// that it adds and configures the source according to its type.
        /// </summary>
        protected override void CustomGraphRendering()
        {
            base.CustomGraphRendering();
            if (_hasLostDevice)
            {
                throw new Exception("DSGraphSourceFilter.CustomGraphRendering: unable to render because video source has been lost");
            }
            int hr;
            switch (_videoSource.Type)
            {
                case VideoSourceType.DirectShow:
                case VideoSourceType.DV:
                    // The source filter is added under the source's name.
                    hr = CGraphBuilder.AddFilter(CVideoSourceFilter, VideoSource.Name);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);



                    // Add all the other stuff
                    InsertAndConfigureCrossbar();
                    // Crossbar routing comes before the capture format and procamp values.
                    // LoadConfigSetupVideoSource sets the format on the capture pin, and the
                    // procamp step reads and writes the settings object that the other steps also
                    // use.
                    LoadConfigSetupVideoSource();
                    CheckForAndLoadProcAmpValuesFromSettings();
                    break;
                case VideoSourceType.File:
	                // Locks the renderer collection while scanning it, so no other thread can
	                // change it during the loop.
	                lock (VideoRenderers)
	                {
	                    foreach (var videoRenderer in VideoRenderers)
	                    {
	                        var gRenderer = videoRenderer as DSVideoRendererSampleGrabberCustom;

		                    if (gRenderer != null && VideoSource.SettingsDirectShow.UseTimeStampHack)
		                    {
			                    // With UseTimeStampHack set, sample-grabber renderers stamp
			                    // samples themselves instead of relying on the file's timestamps.
			                    gRenderer.TimeStampManually = true;
		                    }
	                    }
	                }

                    var file = new FileInfo(VideoSource.Identifier);
					// Checked before any filter is loaded, so a missing file fails with a plain
					// message rather than a COM error.
					if (!file.Exists) throw new Exception("File does not exist");
	                if (_cFileReader != null)
	                {
		                // The reader must implement IFileSourceFilter; Load is given the path and
		                // a null media type.
		                var fileSourceFilter = (DirectShowLib.IFileSourceFilter)_cFileReader;
						fileSourceFilter.Load(VideoSource.Identifier, null);
	                    hr = CGraphBuilder.AddFilter(_cFileReader, "FileReader: " + VideoSource.Identifier);
						DirectShowLib.DsError.ThrowExceptionForHR(hr);
                        CVideoSourceFilter = _cFileReader;
	                }
		
	                if (_cMediaSplitter != null)
	                {
		                // Adds the splitter, then connects the reader's byte-stream output into
		                // it, so the splitter's outputs become the pins the rest of the graph
		                // renders.
		                hr = DSUtilities.AddFilter(CGraphBuilder, _cMediaSplitter);
		                DirectShowLib.DsError.ThrowExceptionForHR(hr);

						hr = CCaptureGraphBuilder2.RenderStream(null, DirectShowLib.MediaType.Stream, _cFileReader, null, _cMediaSplitter);
						DirectShowLib.DsError.ThrowExceptionForHR(hr);
                        CVideoSourceFilter = _cMediaSplitter;
	                }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            
        }

        /// <summary>
        /// For each decoder setting, a stored value is pushed to the device; a missing one is read
        /// from the device and stored. After one call, all three settings hold a value. Booleans
        /// travel as 1 and 0, and only a device value of exactly 1 reads back as true.
        /// </summary>
        private void CheckForAndLoadVideoDecoderValuesFromSettings()
        {
            lock (DSGraph._syncRoot)
            {
	            var settings = VideoSource.SettingsDirectShow;

                if(settings.VideoDecoderTVFormat != null)
                    SetModeSettingValue(DirectshowSettingMode.VideoDecoder_TVFormat, settings.VideoDecoderTVFormat);
                else
                    settings.VideoDecoderTVFormat = GetModeSettingValue(DirectshowSettingMode.VideoDecoder_TVFormat);

                if(settings.VideoDecoderVCRInput != null)
                    SetIntSettingValue(DirectshowSettingInt.VideoDecoder_VCRInput, settings.VideoDecoderVCRInput.Value ? 1 : 0);
                else
                    settings.VideoDecoderVCRInput = GetIntSettingValue(DirectshowSettingInt.VideoDecoder_VCRInput) == 1;

                if(settings.VideoDecoderOutputEnable != null)
                    SetIntSettingValue(DirectshowSettingInt.VideoDecoder_OutputEnable, settings.VideoDecoderOutputEnable.Value ? 1 : 0);
                else
                    settings.VideoDecoderOutputEnable = GetIntSettingValue(DirectshowSettingInt.VideoDecoder_OutputEnable) == 1;
            }
        }

        /// <summary>
        /// Applies the same push-or-read rule to every procamp property. In each push, the flag is
        /// written before the level. SetModeSettingValue rewrites the current level with the new
        /// flags, and SetIntSettingValue then rewrites the new level with the flags it reads back,
        /// so both values stick. The reverse order would also work, but each call depends on the
        /// other's value already being on the device.
        /// </summary>
        private void CheckForAndLoadProcAmpValuesFromSettings()
        {
            lock (DSGraph._syncRoot)
            {
                var settings = VideoSource.SettingsDirectShow;

                if(settings.ProcAmpBacklightCompensation != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_BacklightCompensation, settings.ProcAmpBacklightCompensationFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_BacklightCompensation, settings.ProcAmpBacklightCompensation.Value);
                }
                else
                {
                    // When nothing is stored, the device's current level and flag name are copied
                    // into the settings. The next rendering then pushes them back unchanged.
                    settings.ProcAmpBacklightCompensation = GetIntSettingValue(DirectshowSettingInt.Procamp_BacklightCompensation);
                    settings.ProcAmpBacklightCompensationFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_BacklightCompensation);
                }

                if(settings.ProcAmpBrightness != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Brightness, settings.ProcAmpBrightnessFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Brightness, settings.ProcAmpBrightness.Value);
                }
                else
                {
                    settings.ProcAmpBrightness = GetIntSettingValue(DirectshowSettingInt.Procamp_Brightness);
                    settings.ProcAmpBrightnessFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Brightness);
                }

                if(settings.ProcAmpColorEnable != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_ColorEnable, settings.ProcAmpColorEnableFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_ColorEnable, settings.ProcAmpColorEnable.Value);
                }
                else
                {
                    settings.ProcAmpColorEnable = GetIntSettingValue(DirectshowSettingInt.Procamp_ColorEnable);
                    settings.ProcAmpColorEnableFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_ColorEnable);
                }

                if(settings.ProcAmpContrast != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Contrast, settings.ProcAmpContrastFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Contrast, settings.ProcAmpContrast.Value);
                }
                else
                {
                    settings.ProcAmpContrast = GetIntSettingValue(DirectshowSettingInt.Procamp_Contrast);
                    settings.ProcAmpContrastFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Contrast);
                }

                if(settings.ProcAmpGain != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Gain, settings.ProcAmpGainFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Gain, settings.ProcAmpGain.Value);
                }
                else
                {
                    settings.ProcAmpGain = GetIntSettingValue(DirectshowSettingInt.Procamp_Gain);
                    settings.ProcAmpGainFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Gain);
                }

                if(settings.ProcAmpGamma != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Gamma, settings.ProcAmpGammaFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Gamma, settings.ProcAmpGamma.Value);
                }
                else
                {
                    settings.ProcAmpGamma = GetIntSettingValue(DirectshowSettingInt.Procamp_Gamma);
                    settings.ProcAmpGammaFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Gamma);
                }

                if(settings.ProcAmpHue != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Hue, settings.ProcAmpHueFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Hue, settings.ProcAmpHue.Value);
                }
                else
                {
                    settings.ProcAmpHue = GetIntSettingValue(DirectshowSettingInt.Procamp_Hue);
                    settings.ProcAmpHueFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Hue);
                }

                if(settings.ProcAmpSaturation != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Saturation, settings.ProcAmpSaturationFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Saturation, settings.ProcAmpSaturation.Value);
                }
                else
                {
                    settings.ProcAmpSaturation = GetIntSettingValue(DirectshowSettingInt.Procamp_Saturation);
                    settings.ProcAmpSaturationFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Saturation);
                }

                if(settings.ProcAmpSharpness != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_Sharpness, settings.ProcAmpSharpnessFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_Sharpness, settings.ProcAmpSharpness.Value);
                }
                else
                {
                    settings.ProcAmpSharpness = GetIntSettingValue(DirectshowSettingInt.Procamp_Sharpness);
                    settings.ProcAmpSharpnessFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_Sharpness);
                }

                if(settings.ProcAmpWhiteBalance != null)
                {
                    SetModeSettingValue(DirectshowSettingMode.Procamp_WhiteBalance, settings.ProcAmpWhiteBalanceFlag);
                    SetIntSettingValue(DirectshowSettingInt.Procamp_WhiteBalance, settings.ProcAmpWhiteBalance.Value);
                }
                else
                {
                    settings.ProcAmpWhiteBalance = GetIntSettingValue(DirectshowSettingInt.Procamp_WhiteBalance);
                    settings.ProcAmpWhiteBalanceFlag = GetModeSettingValue(DirectshowSettingMode.Procamp_WhiteBalance);
                }
            }
        }
        
        /// <summary>
        /// Returns the flag name of a procamp property, such as "Auto", or the TV format name for
        /// the decoder setting. The procamp check comes first, so a filter without IAMVideoProcAmp
        /// returns null even for TV format. Unmapped settings also return null.
        /// </summary>
        public string GetModeSettingValue(DirectshowSettingMode setting)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return null;
                if(ModeSettingToProcampSetting.ContainsKey(setting))
                {
                    var property = ModeSettingToProcampSetting[setting];
                    int level;
                    DirectShowLib.VideoProcAmpFlags flags;
                    // Only the flags are used; the level read alongside them is discarded.
                    fm.Get(property, out level, out flags);
                    return flags.ToString();
                }
                if(setting == DirectshowSettingMode.VideoDecoder_TVFormat)
                {
                    var pdec = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;
                    if(pdec == null)
                        return null;
                    DirectShowLib.AnalogVideoStandard format;
                    pdec.get_TVFormat(out format);

                    return format.ToString();
                }
                return null;
            }
        }
        /// <summary>
        /// Strings are parsed back into the library's enums. Text that does not parse as a flag or
        /// TV format name is ignored. Unlike the getters, each branch checks only the interface it
        /// needs.
        /// </summary>
        public void SetModeSettingValue(DirectshowSettingMode setting, string value)
        {
            lock (DSGraph._syncRoot)
            {
                if(ModeSettingToProcampSetting.ContainsKey(setting))
                {

                    var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                    if(fm == null)
                    {
                        return;
                    }

                    var property = ModeSettingToProcampSetting[setting];
                    int level;
                    DirectShowLib.VideoProcAmpFlags flags;
                    // The current level is read so that Set can write it back unchanged and only
                    // the flags change.
                    fm.Get(property, out level, out flags);
                    DirectShowLib.VideoProcAmpFlags newFlags;
                    if(Enum.TryParse(value, out newFlags))
                    {
                        fm.Set(property, level, newFlags);
                    }


                }
                else if(setting == DirectshowSettingMode.VideoDecoder_TVFormat)
                {
                    var fm = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;
                    if(fm == null)
                    {
                        return;
                    }
                    DirectShowLib.AnalogVideoStandard newFormat;
                    if(Enum.TryParse(value, out newFormat))
                    {
                        fm.put_TVFormat(newFormat);
                    }
                }

            }
        }
        /// <summary>
        /// Lists the choices a mode setting accepts. For procamp properties these are the names of
        /// each flag bit in the capability flags from GetRange; for example, a property supporting
        /// both auto and manual control yields both names. None is never listed, because masking
        /// with it is always zero. Returns null when the interface is missing or the setting is
        /// unmapped.
        /// </summary>
        public ReadOnlyCollection<string> GetModeSettingRange(DirectshowSettingMode setting)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return null;

                if(ModeSettingToProcampSetting.ContainsKey(setting))
                {
                    var property = ModeSettingToProcampSetting[setting];
                    int min;
                    int max;
                    int delta;
                    int cur;
                    DirectShowLib.VideoProcAmpFlags flags;
                    fm.GetRange(property, out min, out max, out delta, out cur, out flags);

                    var possibleValues = new List<string>();
                    var possibleFlags = Enum.GetValues(typeof(DirectShowLib.VideoProcAmpFlags));
                    foreach (DirectShowLib.VideoProcAmpFlags possibleFlag in possibleFlags)
                    {
                        if((flags & possibleFlag) != DirectShowLib.VideoProcAmpFlags.None)
                            possibleValues.Add(possibleFlag.ToString());

                    }
                    return new ReadOnlyCollection<string>(possibleValues);

                }
                if(setting == DirectshowSettingMode.VideoDecoder_TVFormat)
                {
                    var pdec = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;

                    if(pdec == null)
                        return null;

                    DirectShowLib.AnalogVideoStandard possFormats;
                    pdec.get_AvailableTVFormats(out possFormats);

                    var possibleValues = new List<string>();
                    var possV = Enum.GetValues(typeof(DirectShowLib.AnalogVideoStandard));
                    foreach (DirectShowLib.AnalogVideoStandard possibleFormat in possV)
                    {
                        // The NTSC, PAL and SECAM mask values combine several standards, so they
                        // are skipped and only individual standards appear in the list.
                        switch(possibleFormat)
                        {
                        case DirectShowLib.AnalogVideoStandard.NTSCMask:
                        case DirectShowLib.AnalogVideoStandard.PALMask:
                            continue;
                        }
                        if((possibleFormat == DirectShowLib.AnalogVideoStandard.SECAMMask))
                            continue;

                        if((possFormats & possibleFormat) != DirectShowLib.AnalogVideoStandard.None)
                            possibleValues.Add(possibleFormat.ToString());
                    }
                    return new ReadOnlyCollection<string>(possibleValues);
                }
                return null;
            }
        }
        /// <summary>
        /// Restore Defaults writes each procamp property's default level while keeping its current
        /// flags. Any other command throws ArgumentOutOfRangeException.
        /// </summary>
        public void RunSettingCommand(DirectshowSettingCommand command)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return;

                

                switch(command)
                {
                case DirectshowSettingCommand.Procamp_RestoreDefaults:
                    foreach (var property in IntSettingToProcampSetting.Values)
                    {
                        int min;
                        int max;
                        int delta;
                        int cur;
                        DirectShowLib.VideoProcAmpFlags flags;
                        // In IAMVideoProcAmp.GetRange the fourth output is the property's default
                        // value. That value, here held in cur, is what gets written back.
                        fm.GetRange(property, out min, out max, out delta, out cur, out flags);

                        int level;
                        DirectShowLib.VideoProcAmpFlags flags2;
                        fm.Get(property, out level, out flags2);
                        fm.Set(property, cur, flags2);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("command");

                }
            }
        }

        /// <summary>
        /// Procamp properties return the device's min, max and step. The boolean decoder settings
        /// return (0,1,1) when probing the getter returns S_OK and (0,0,0) otherwise, which marks
        /// them unavailable. Lines detected returns (0,n,n); for example, 625 lines gives
        /// (0,625,625). Unknown settings throw.
        /// </summary>
        public MinMaxIncValue<int> GetIntSettingRange(DirectshowSettingInt setting)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return null;

                if(IntSettingToProcampSetting.ContainsKey(setting))
                {
                    var property = IntSettingToProcampSetting[setting];
                    int min;
                    int max;
                    int delta;
                    int cur;
                    DirectShowLib.VideoProcAmpFlags flags;
                    fm.GetRange(property, out min, out max, out delta, out cur, out flags);
                    return new MinMaxIncValue<int>(min, max, delta);
                }
                var decoder = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;
                if(decoder == null)
                    return null;

                switch(setting)
                {
                case DirectshowSettingInt.VideoDecoder_OutputEnable:
                        {
                            bool enabled;
                            int hr = decoder.get_OutputEnable(out enabled);
                            // Only the HRESULT of the probe matters; the boolean read alongside it
                            // is discarded.
                            return new MinMaxIncValue<int>(0, hr == 0 ? 1 : 0, hr == 0 ? 1 : 0);
                        }
                case DirectshowSettingInt.VideoDecoder_VCRInput:
                        {
                            bool enabled;
                            int hr = decoder.get_VCRHorizontalLocking(out enabled);
                            return new MinMaxIncValue<int>(0, hr == 0 ? 1 : 0, hr == 0 ? 1 : 0);
                        }
                case DirectshowSettingInt.VideoDecoder_SignalDetected:
                        {
                            bool enabled;
                            int hr = decoder.get_HorizontalLocked(out enabled);
                            return new MinMaxIncValue<int>(0, hr == 0 ? 1 : 0, hr == 0 ? 1 : 0);
                        }
                case DirectshowSettingInt.VideoDecoder_LinesDetected:
                        {
                            int lines;
                            int hr = decoder.get_NumberOfLines(out lines);
                            return new MinMaxIncValue<int>(0, lines, lines);
                        }
                default:
                    throw new ArgumentOutOfRangeException("setting");
                }
            }
        }
        /// <summary>
        /// Procamp levels are written with the property's current flags. For the decoder, output
        /// enable and VCR locking turn on only when the value is exactly 1, so 2 counts as off. The
        /// signal and line counts are read-only and ignored. Returns silently when the filter lacks
        /// IAMVideoProcAmp.
        /// </summary>
        public void SetIntSettingValue(DirectshowSettingInt setting, int value)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return;

                if(IntSettingToProcampSetting.ContainsKey(setting))
                {
                    var property = IntSettingToProcampSetting[setting];
                    int level;
                    DirectShowLib.VideoProcAmpFlags flags;
                    fm.Get(property, out level, out flags);
                    fm.Set(property, value, flags);
                    return;
                }
                var decoder = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;
                if(decoder == null)
                    return;

                switch(setting)
                {
                case DirectshowSettingInt.VideoDecoder_SignalDetected:
                case DirectshowSettingInt.VideoDecoder_LinesDetected:
                    break;
                case DirectshowSettingInt.VideoDecoder_OutputEnable:
                    decoder.put_OutputEnable(value == 1);
                    break;
                case DirectshowSettingInt.VideoDecoder_VCRInput:
                    decoder.put_VCRHorizontalLocking(value == 1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("setting");
                }
            }
        }

        /// <summary>
        /// Returns the procamp level, or a decoder value as 1/0 or a line count. Returns -1 when
        /// the filter lacks IAMVideoProcAmp or, for decoder settings, IAMAnalogVideoDecoder.
        /// Callers cannot tell -1 apart from a real level of -1.
        /// </summary>
        public int GetIntSettingValue(DirectshowSettingInt setting)
        {
            lock (DSGraph._syncRoot)
            {
                var fm = CVideoSourceFilter as DirectShowLib.IAMVideoProcAmp;
                if(fm == null)
                    return -1;
                if(IntSettingToProcampSetting.ContainsKey(setting))
                {
                    var property = IntSettingToProcampSetting[setting];
                    
                    int level;
                    DirectShowLib.VideoProcAmpFlags flags;
                    fm.Get(property, out level, out flags);
                    return level;
                }
                var decoder = CVideoSourceFilter as DirectShowLib.IAMAnalogVideoDecoder;
                if(decoder == null)
                    return -1;

                switch(setting)
                {
                case DirectshowSettingInt.VideoDecoder_OutputEnable:
                        {
                            bool enableState;
                            decoder.get_OutputEnable(out enableState);
                            return enableState ? 1 : 0;
                        }
                case DirectshowSettingInt.VideoDecoder_VCRInput:
                        {
                            bool enableState;
                            decoder.get_VCRHorizontalLocking(out enableState);
                            return enableState ? 1 : 0;
                        }
                case DirectshowSettingInt.VideoDecoder_SignalDetected:
                        {
                            bool enableState;
                            decoder.get_HorizontalLocked(out enableState);
                            return enableState ? 1 : 0;
                        }
                case DirectshowSettingInt.VideoDecoder_LinesDetected:
                        {
                            int enableState;
                            decoder.get_NumberOfLines(out enableState);
                            return enableState;
                        }
                default:
                    throw new ArgumentOutOfRangeException("setting");
                }
            }
        }

	    /// <summary>
	    /// Tears down any rendering, rebuilds the graph so the source filter exists, and shows its
	    /// property page. The graph is always destroyed afterwards, and Run is called again if it
	    /// was running before. Exceptions from the page are not caught here, unlike the other
	    /// Configure methods, so they reach the caller after the finally block.
	    /// </summary>
	    public void ConfigureVideoSource(IntPtr windowHandle)
        {
			
			bool startAfter = Running;
            
                try
                {
                    DerenderGraph();
                    CreateGraph();
                    DSUtilities.DisplayPropertyPage(CVideoSourceFilter, windowHandle, "Configuration");
                }
                finally
                {
                    DestroyGraph();
                    if(startAfter)
                        Run();
                }
            
	    }
        /// <summary>
        /// Builds and fully renders the graph, then stops it before opening the crossbar page.
        /// After the dialog closes, the routing and pin lists are read back into the settings so
        /// the next rendering reapplies the user's choice. Errors are logged and not rethrown.
        /// </summary>
        public void ConfigureVideoSourceCrossbar(IntPtr windowHandle)
        {
			bool startAfter = Running;
            
                try
                {
                    CreateGraph();
                    RenderGraph();
                    Stop();
					// Find the physicalconnectortype first
                    {
                        int hr;
                        object comObj;

                        // Searches only upstream of the source filter. A negative HRESULT means no
                        // crossbar was found, and the page is skipped.
                        hr = CCaptureGraphBuilder2.FindInterface(DirectShowLib.FindDirection.UpstreamOnly, null, CVideoSourceFilter,
                                                       typeof(DirectShowLib.IAMCrossbar).GUID, out comObj);

						if (hr >= 0)
						{
							var hhh = ((DirectShowLib.IAMCrossbar)comObj);
							// Only the typed reference is kept; it is the one released in the
							// finally block.
							comObj = null;
							try
							{
								DSUtilities.DisplayPropertyPage(hhh, windowHandle, "Configuration");

                                UpdateVideoSourceOptionsCrossbarDefaults(hhh);

							}
							finally
							{
								ComUtils.ReleaseComObject(ref hhh);
							}
						}

                    }

                    
                }
                catch(Exception ex)
                {
                    Log.Video.Error("DSGraphSourceFilter.ConfigureVideoSourceCrossbar failed: " + ex);
                }
                finally
                {
                    DestroyGraph();
                    if(startAfter)
                        Run();
                }

        }


        /// <summary>
        /// Rebuilds the stored crossbar description from the device. Routing is recorded only for
        /// output pin 0, as the input it currently reads from. Both port lists are cleared and
        /// refilled with each pin's index, related pin and connector label. Any failing HRESULT
        /// throws midway, leaving the lists only partly filled.
        /// </summary>
        private void UpdateVideoSourceOptionsCrossbarDefaults(DirectShowLib.IAMCrossbar crossbar)
        {
           int hr;
		   int cOutPins; int cInPins;
				// Read out the current configuration first
           hr = crossbar.get_PinCounts(out cOutPins, out cInPins);
           DirectShowLib.DsError.ThrowExceptionForHR(hr);

           VideoSource.SettingsDirectShow.CrossbarOutputs.Clear(); //These need to be disposed if they're held anywhere else
           for (int i = 0; i < cOutPins; i++)
           {
               if(i == 0)
               {
                    //Check which input pins output is connected to
                   int inIndex;
                   hr = crossbar.get_IsRoutedTo(i, out inIndex);
                   DirectShowLib.DsError.ThrowExceptionForHR(hr);

                   VideoSource.SettingsDirectShow.CrossbarRouting = new CrossbarRouting() {
                                    OutputPin = i, 
                                    InputPin = inIndex};
               }
                

                int relatedPinIndex;
                DirectShowLib.PhysicalConnectorType physicalType;
                // false selects output pins for get_CrossbarPinInfo; the input loop below passes
                // true.
                hr = crossbar.get_CrossbarPinInfo(false, i, out relatedPinIndex, out physicalType);
                DirectShowLib.DsError.ThrowExceptionForHR(hr);

				VideoSource.SettingsDirectShow.CrossbarOutputs.Add
                    (new CrossbarPort
                                        {
                                            Index = i,
                                            RelatedPin = relatedPinIndex,
                                            PhysicalConnector = PhysicalConnectorToString[physicalType]
                                        });
           }
           VideoSource.SettingsDirectShow.CrossbarInputs.Clear(); //These need to be disposed if they're held anywhere else
           for (int i = 0; i < cInPins; i++)
           {
                int relatedPinIndex;
                DirectShowLib.PhysicalConnectorType physicalType;
                hr = crossbar.get_CrossbarPinInfo(true, i, out relatedPinIndex, out physicalType);
                DirectShowLib.DsError.ThrowExceptionForHR(hr);

				VideoSource.SettingsDirectShow.CrossbarInputs.Add
                    (new CrossbarPort
                                        {
                                            Index = i,
                                            RelatedPin = relatedPinIndex,
                                            PhysicalConnector = PhysicalConnectorToString[physicalType]
                                        });
           }
        }


        /// <summary>
        /// Rebuilds the graph without rendering and opens the property page of the source filter's
        /// first output pin. The pin is released even if the page fails. Afterwards the graph is
        /// destroyed, and Run is called again if it was running before.
        /// </summary>
        public void ConfigureVideoSourcePin(IntPtr windowHandle)
        {
			
			bool startAfter = Running;
            
                
                try
                {
                    CreateGraph();
                    DerenderGraph();
                    DirectShowLib.IPin pin = null;
                    try
                    {
                        pin = DirectShowLib.DsFindPin.ByDirection(CVideoSourceFilter, DirectShowLib.PinDirection.Output, 0);
                        DSUtilities.DisplayPropertyPage(pin, windowHandle, "Configuration");
                    }
                    finally
                    {
                        ComUtils.ReleaseComObject(ref pin);
                    }

                }
                catch(Exception ex)
                {
                    Log.Video.Error("DSGraphSourceFilter.ConfigureVideoSourcePin failed: " + ex);
                }
                finally
                {
                    DestroyGraph();
                    if(startAfter)
                        Run();
                }
            
	    }

        /// <summary>
        /// Finds a crossbar upstream of the source filter. If one exists, it applies the stored
        /// routing and refreshes the stored pin lists from the device. Both lookups release their
        /// crossbar reference in a finally block.
        /// </summary>
        private void InsertAndConfigureCrossbar()
        {
            int hr;
            object comObj;
            DirectShowLib.IAMCrossbar crossbar = null;
            try
            {
                hr = CCaptureGraphBuilder2.FindInterface(DirectShowLib.MediaType.Video, null, CVideoSourceFilter,
                                                         typeof (DirectShowLib.IAMCrossbar).GUID, out comObj);

                if(hr >= 0)
                {
                    crossbar = (DirectShowLib.IAMCrossbar)comObj;
                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref crossbar);
            }
            try
            {
                hr = CCaptureGraphBuilder2.FindInterface(DirectShowLib.FindDirection.UpstreamOnly, null, CVideoSourceFilter,
                                                         typeof (DirectShowLib.IAMCrossbar).GUID, out comObj);

                if (hr >= 0)
                {
                    crossbar = (DirectShowLib.IAMCrossbar)comObj;

                    // Set only when a crossbar is found; nothing here clears it.
                    HasCrossBar = true;

                    // Routing uses the stored output and input pin indices. A device that refuses
                    // the route throws before the settings are refreshed.
                    hr = crossbar.Route(VideoSource.SettingsDirectShow.CrossbarRouting.OutputPin, 
                        VideoSource.SettingsDirectShow.CrossbarRouting.InputPin);
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);
                    UpdateVideoSourceOptionsCrossbarDefaults(crossbar);



                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref crossbar);
            }
        }

	    public bool HasCrossBar { get; private set; }

        /// <summary>
        /// Picks the capture format for the first capture-category pin of the source filter. Auto
        /// passes a null format. CustomIndex applies one of the stored media types, and CustomType
        /// builds an RGB24 format from the stored width and height. Failures are logged, and in the
        /// Auto and CustomType cases swallowed, so rendering continues with whatever format the pin
        /// has.
        /// </summary>
        private void LoadConfigSetupVideoSource()
        {
            
            DirectShowLib.IAMStreamConfig streamConfig = null;
            DirectShowLib.IPin pOutputStreamPin = null;
            try
            {
                pOutputStreamPin = DirectShowLib.DsFindPin.ByCategory(CVideoSourceFilter, DirectShowLib.PinCategory.Capture, 0);
                streamConfig = pOutputStreamPin as DirectShowLib.IAMStreamConfig;
                if (streamConfig != null)
                {

                	int hr;
					
					MediaTypeDS videoSourceConnectionMediaType = null;
					// A CustomMediaTypeIndex of -1, or an empty list, leaves no stored type
					// selected. An index past the end logs a warning and also selects none; for
					// example, index 3 with three stored types.
					if (VideoSource.SettingsDirectShow.MediaTypes.Count > 0 && VideoSource.SettingsDirectShow.CustomMediaTypeIndex != -1)
					{
						if (VideoSource.SettingsDirectShow.CustomMediaTypeIndex >= VideoSource.SettingsDirectShow.MediaTypes.Count)
						{
							Log.Video.WarnFormat("DSGraphFrameSource.CustomGraphRendering: CustomMediaTypeIndex > MediaTypes.Count");
						}
						else
							videoSourceConnectionMediaType = VideoSource.SettingsDirectShow.MediaTypes[VideoSource.SettingsDirectShow.CustomMediaTypeIndex];
					}





					switch (VideoSource.SettingsDirectShow.MediaTypeConnection)
					{
						case DirectShowMediaTypeConnectionEum.Auto:
							try
							{
								// A null format is passed to SetFormat; any exception is ignored.
								hr = streamConfig.SetFormat(null);
							}
							catch
							{}
							break;
						case DirectShowMediaTypeConnectionEum.CustomIndex:
							if (videoSourceConnectionMediaType == null)
							{
								Log.Video.Warn("DSGraphSourceFilter.LoadConfigSetupVideoSource: MediaTypeConnection is set to CustomIndex, but videoSourceConnectionMediaType is null");
							}
							else
							{

								Log.Video.InfoFormat("DSGraphSourceFilter.CustomGraphCreation: Set {0} format to {1}",VideoSource.Name,videoSourceConnectionMediaType);
								// A rejected format throws here. The outer catch logs it and stops
								// configuring the pin.
								hr = streamConfig.SetFormat(videoSourceConnectionMediaType.AMMediaType);
								DirectShowLib.DsError.ThrowExceptionForHR(hr);
							}
							break;
						case DirectShowMediaTypeConnectionEum.CustomType:
							try
							{
								// The header carries only width and height; other fields keep
								// their defaults. For example, 640 and 480 become a 640x480 RGB24
								// VideoInfo format.
								DirectShowLib.BitmapInfoHeader rgbImage = new DirectShowLib.BitmapInfoHeader();
								rgbImage.Width = (int)VideoSource.SettingsDirectShow.CustomMediaTypeWidth;
								rgbImage.Height = (int)VideoSource.SettingsDirectShow.CustomMediaTypeHeight;

								DirectShowLib.VideoInfoHeader videoHeader = new DirectShowLib.VideoInfoHeader();
								videoHeader.BmiHeader = rgbImage;

								DirectShowLib.AMMediaType mediaType = new DirectShowLib.AMMediaType();
								// The format block is sized to exactly one VideoInfoHeader and
								// allocated with CoTaskMem, the allocator that DirectShow media
								// types use.
								mediaType.formatSize = Marshal.SizeOf(typeof (DirectShowLib.VideoInfoHeader));
								mediaType.formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof (DirectShowLib.VideoInfoHeader)));
								mediaType.majorType = DirectShowLib.MediaType.Video;
								mediaType.subType = DirectShowLib.MediaSubType.RGB24; // Hmm, what if we want to use something else
								mediaType.formatType = DirectShowLib.FormatType.VideoInfo;
								Marshal.StructureToPtr(videoHeader, mediaType.formatPtr, true);
								hr = streamConfig.SetFormat(mediaType);
							}
							catch
							{}
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
			 catch (Exception ex)
            {
                Log.Video.Error("DSGraphSourceFilter.LoadConfigSetupVideoSource failed: " + ex);
            }
            finally
            {
                // Both references come from the same pin object, one by cast, and each is released
                // separately.
                ComUtils.ReleaseComObject(ref pOutputStreamPin);
                ComUtils.ReleaseComObject(ref streamConfig);
            }
        }

        /// <summary>
        /// Returns the filter whose output pin 0 carries video. For file sources that is the reader
        /// or the splitter, so it is only meaningful after rendering.
        /// </summary>
        public virtual DirectShowLib.IBaseFilter GetVideoSource()
        {
            return CVideoSourceFilter;
        }

        protected override void CustomGraphPostRendering()
        {
 	        base.CustomGraphPostRendering();

            // The connection media type is read only when renderers exist. If reading it fails,
            // TimePerFrame keeps its previous value and MaxFrameRate follows it.
            if (VideoRenderers.Count > 0) // No point in getting this if there's an error
            {
                try
                {
	                // Reads the media type negotiated on the source's first output pin. The
	                // average time per frame comes from its VideoInfo header.
	                var connMT = DSUtilities.GetConnectionMediaType(GetVideoSource(), DirectShowLib.PinDirection.Output, 0);
                    if (connMT != null)
                        TimePerFrame = TimeSpan.FromTicks(connMT.VideoInfoHeader.AvgTimePerFrame);
                }
                catch (Exception ex)
                {
                    Log.Video.Warn("DSGraphSourceFilter.CustomGraphPostRendering: failed to get media type/timeperframe of video source: \n" + ex);
                }
            }

        }
        protected override void CustomGraphDerendering()
        {
            base.CustomGraphDerendering();
        }
        /// <summary>
        /// The base teardown runs first, then the file reader, the splitter and the source filter
        /// are released.
        /// </summary>
        protected override void CustomGraphDestruction()
        {
            base.CustomGraphDestruction();

            ComUtils.ReleaseComObject(ref _cMediaSplitter);
            ComUtils.ReleaseComObject(ref _cFileReader);
            ComUtils.ReleaseComObject(ref CVideoSourceFilter);
        }
        private DirectShowLib.IBaseFilter _cMediaSplitter;
        private DirectShowLib.IBaseFilter _cFileReader;
        #endregion


        /// <summary>
        /// Reads one public field, by case-sensitive name, from the pin's current format block. The
        /// struct type is chosen from the block's format type: WaveFormatEx, VideoInfoHeader or
        /// VideoInfoHeader2. For example, "AvgTimePerFrame" on a VideoInfo pin returns that field's
        /// boxed value. The graph is derendered around the read and rendered again afterwards.
        /// </summary>
        protected object getStreamConfigSetting(DirectShowLib.IAMStreamConfig streamConfig, string fieldName)
        {
            if(streamConfig == null)
                throw new NotSupportedException();

            DerenderGraph();
            object returnValue;
            var mediaType = new DirectShowLib.AMMediaType();
            try
            {
                // GetFormat allocates the media type, so it is freed in the finally block whether
                // or not the read succeeds.
                int hr = streamConfig.GetFormat(out mediaType);
                if(hr != 0)
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);

                object structData;
                if(mediaType.formatType == DirectShowLib.FormatType.WaveEx)
                    structData = new DirectShowLib.WaveFormatEx();
                else if(mediaType.formatType == DirectShowLib.FormatType.VideoInfo)
                    structData = new DirectShowLib.VideoInfoHeader();
                else if(mediaType.formatType == DirectShowLib.FormatType.VideoInfo2)
                    structData = new DirectShowLib.VideoInfoHeader2();
                else
                    throw new NotSupportedException("This device does not support a recognized format block.");

                Marshal.PtrToStructure(mediaType.formatPtr, structData);
                var type = structData.GetType();
                FieldInfo fi = type.GetField(fieldName);
                if(fi == null)
                    throw new NotSupportedException("Unable to find the member '" + fieldName + "' in the format block.");

                returnValue = fi.GetValue(structData);
            }
            finally
            {
                // If anything above throws, the exception leaves the method after this cleanup and
                // RenderGraph is never reached, so the graph stays derendered.
                DirectShowLib.DsUtils.FreeAMMediaType(mediaType);
            }
            RenderGraph();
            return returnValue;
        }

        /// <summary>
        /// Same lookup as the getter, but the field is changed and the block is written back with
        /// SetFormat. The new value must be assignable to the field's type, or FieldInfo.SetValue
        /// throws. The method always returns null, and on failure the graph stays derendered.
        /// </summary>
        protected object setStreamConfigSetting(DirectShowLib.IAMStreamConfig streamConfig, string fieldName, object newValue)
        {
            if(streamConfig == null)
                throw new NotSupportedException();
            DerenderGraph(); 
            object returnValue = null;
            var mediaType =  new DirectShowLib.AMMediaType();
            try
            {
                
                int hr = streamConfig.GetFormat(out mediaType);
                if(hr != 0)
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);

                
                object structData;
                if(mediaType.formatType == DirectShowLib.FormatType.WaveEx)
                    structData = new DirectShowLib.WaveFormatEx();
                else if(mediaType.formatType == DirectShowLib.FormatType.VideoInfo)
                    structData = new DirectShowLib.VideoInfoHeader();
                else if(mediaType.formatType == DirectShowLib.FormatType.VideoInfo2)
                    structData = new DirectShowLib.VideoInfoHeader2();
                else
                    throw new NotSupportedException("This device does not support a recognized format block.");

                Marshal.PtrToStructure(mediaType.formatPtr, structData);
                var type = structData.GetType();
                FieldInfo fi = type.GetField(fieldName);
                if(fi == null)
                    throw new NotSupportedException("Unable to find the member '" + fieldName + "' in the format block.");

                fi.SetValue(structData, newValue);

                // false keeps the marshaler from freeing anything in the existing block before
                // overwriting it; the whole media type is freed in the finally block.
                Marshal.StructureToPtr(structData, mediaType.formatPtr, false);
                hr = streamConfig.SetFormat(mediaType);
                if(hr != 0)
                    DirectShowLib.DsError.ThrowExceptionForHR(hr);


            }
            finally
            {
                DirectShowLib.DsUtils.FreeAMMediaType(mediaType);
            }
            RenderGraph();
            return returnValue;
        }

    }

   
}
