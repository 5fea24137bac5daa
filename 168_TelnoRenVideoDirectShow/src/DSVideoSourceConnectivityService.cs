/*
 * Keeps a live list of DirectShow video capture devices and fills in per-device capture details.
 * The constructor registers for Windows device-change messages through the supplied window handler
 * and then runs a first scan. When a device interface arrives or is removed, Update runs again: it
 * enumerates the video device filters, drops blacklisted ones, refills the observable collection
 * and raises CamerasAvailableChanged. Static helpers list whitelisted DV and capture-card devices.
 * UpdateVideoSourceDetailsDS and UpdateVideoSourceDetailsDV bind a device moniker to a filter,
 * copy its media types, interlacing, crossbar presence and resize settings into the source's
 * settings objects, and then release the COM objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Threading;
using System.Collections;
using DirectShowLib;
using TelnoRen.Common.Model.ImageManagement;
using TelnoRen.Model.Common.UI;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Platform.Common.Controls;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Interop.Devices;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.DirectShow.Graph;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Interfaces.Encoding;
using TelnoRen.Video.IO;
using TelnoRen.Video.Utilities;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.Video.IO.Encoding;
using TelnoRen.Common.Video;
using System.IO;
using TelnoRen.Platform.Common.Generic;
using TelnoRen.Platform.Common.Logging;
using DirectShowLib.DES;
using TelnoRen.Video.Interfaces.Utilities;

namespace TelnoRen.Video.DirectShow
{


    public class DSVideoSourceConnectivityService : IDisposable
    {
        /// <summary>
        /// FindCameras drops any filter whose Name contains one of these substrings. The match is
        /// case-sensitive, so a filter named "Point Grey Chameleon" is dropped, while "point grey"
        /// is kept.
        /// </summary>
        private static readonly string[] NameBlackList = {
			"Google Camera Adapter",
			"Point Grey", 
			"MediaLooks Screen Capture",
			"Venus USB2.0 Camera",
			"VDP Source"
		};

		/// <summary>
		/// Both the moniker and each entry are lower-cased and stripped of hyphens before the
		/// substring test, so an entry matches whether or not the moniker writes it with dashes,
		/// and in any letter case.
		/// </summary>
		private static readonly string[] MonikerBlackList =
		{
			"6BC8245F-7967-4197-B3F3-5CD16BCA8FD2",
			"80FDF9B0-32FD-457b-8BE7-D367F3854959",
			"10360012-2216-4246-B3AF-5CB99BE58D62"
		};

		/// <summary>
		/// Matched case-insensitively as a substring of the filter's FileName. Filters with a null
		/// FileName are never excluded by this list.
		/// </summary>
		private static readonly string[] FilenameBlackList =
		{
			"uEyeCapture.ax",
			"vdpsrc.dll"
		};

        /// <summary>
        /// Serves two purposes: DVCameras uses it to select devices, and CreateVideoSource uses it
        /// to decide whether a device is built through CreateDV.
        /// </summary>
        private static readonly string[] DVCamerasWhiteList =
        { 
            "Microsoft DV Camera and VCR", 
            "AV/C" 
        };



        /// <summary>
        /// Used only by CaptureCardCameras, as a case-sensitive substring match on the filter name.
        /// </summary>
        private static readonly string[] CaptureCardWhiteList =
        { 
            "Decklink", 
            "Videum" 
        };



	
        /// <summary>
        /// Read-only view over InternalCameras, so consumers receive the Clear and Add change
        /// notifications that Update raises but cannot modify the list.
        /// </summary>
        public readonly ReadOnlyObservableCollection<VideoSource> Cameras;
        /// <summary>
        /// Also serves as the lock object in Update, so concurrent rescans cannot interleave their
        /// Clear and Add sequences.
        /// </summary>
        private readonly ObservableCollection<VideoSource> InternalCameras;
        
        private readonly ISynchronizeInvoke _comOwner;
        private readonly IWindowMessageHandler _windowMessageHandler;

        /// <summary>
        /// Set only after both the message filter and the device notification registration have
        /// succeeded. Create and Destroy check it, which makes repeated calls no-ops.
        /// </summary>
        private bool _created;
        /// <summary>
        /// Handle returned by the notification registration; Destroy hands it back to unregister
        /// and then zeroes it.
        /// </summary>
        private IntPtr _notificationCookie;

        /// <summary>
        /// Raised after each Update that gets a non-null list. The first raise happens inside the
        /// constructor, before any handler can be attached.
        /// </summary>
        public event Action CamerasAvailableChanged;

        public DSVideoSourceConnectivityService(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler)
        {
            _comOwner = comOwner;
            _windowMessageHandler = windowMessageHandler;
            InternalCameras = new ObservableCollection<VideoSource>();
            Cameras = new ReadOnlyObservableCollection<VideoSource>(InternalCameras);
            // The first scan runs synchronously, so Cameras is already populated when construction
            // returns.
            Create();
        }

        public void Dispose()
        {
            Destroy();
        }

        private void Create()
        {
            if (_created)
            {
                return;
            }

            try
            {
                
                _windowMessageHandler.AddWindowMessageFilterCallback(DeviceManagement.WM_DEVICECHANGE, HandleDeviceChange);
                DeviceManagement.RegisterDeviceNotificationWrapper(_windowMessageHandler.WindowHandle, 
                    FilterCategory.AMKSVideo, ref _notificationCookie);

                _created = true;
            }
            catch (Exception ex)
            {
                Log.Video.Error("DSVideoSourceConnectivityService.Create(): ", ex);
                Destroy();
            }

            // Update runs even when registration threw, so the list is filled once even without
            // live change notifications.
            Update();
        }

        /// <summary>
        /// Undoes Create in reverse order. If either step throws, _created stays true, so a later
        /// Dispose tries again.
        /// </summary>
        private void Destroy()
        {
            if (!_created)
            {
                return;
            }

            try
            {
                DeviceManagement.UnregisterDeviceNotificationWrapper(_notificationCookie);
                _notificationCookie = IntPtr.Zero;

                _windowMessageHandler.RemoveWindowMessageFilterCallback(DeviceManagement.WM_DEVICECHANGE, HandleDeviceChange);

                _created = false;
            }
            catch (Exception ex)
            {
                Log.Video.Error("DSVideoSourceConnectivityService.Destroy(): ", ex);
            }
        }

        /// <summary>
        /// wParam carries the device-change event type. For arrival and removal, lParam points to a
        /// structure that begins with DEV_BROADCAST_HDR, and its device type decides how the rest
        /// is read. Only device-interface arrivals and removals trigger a rescan; volume events are
        /// only logged and every other event type is ignored.
        /// </summary>
        private Nullable<IntPtr> HandleDeviceChange(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, int time,
                                                    int pt_x, int pt_y)
        {
            var ev = (DeviceManagement.DeviceChangedEventType) wParam.ToInt32();
            switch (ev)
            {
                case DeviceManagement.DeviceChangedEventType.DBT_DEVNODES_CHANGED:
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_CONFIGCHANGED:
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_DEVICEARRIVAL:
                    {
                        // The header is read first because the full structure type behind lParam
                        // depends on dbch_devicetype.
                        var hdr = (DeviceManagement.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_HDR));
                        if (hdr.dbch_devicetype == DeviceManagement.DBT_DEVTYP.DEVTYP_VOLUME)
                        {
                            var info = (DeviceManagement.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_VOLUME));
                            if (info.dbcv_flags == 1)
                            {
                                Log.Video.InfoFormat("DSVideoSourceConnectivityService.HandleDeviceChange: disk volume connected: {0}", info.dbcv_unitmask.ToString("x"));
                            }
                        }
                        else if (hdr.dbch_devicetype == DeviceManagement.DBT_DEVTYP.DEVTYP_DEVICEINTERFACE)
                        {
                             var info = (DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE)
                                 Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE));
                             // The device name is a null-terminated UTF-16 string that starts at
                             // the dbcc_name field. It is read directly from unmanaged memory at
                             // that field's offset rather than from the marshaled copy.
                             var offset = Marshal.OffsetOf(typeof (DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name");
                             var deviceName = Marshal.PtrToStringUni(lParam + (int)offset);
                             Log.Video.InfoFormat("DSVideoSourceConnectivityService.HandleDeviceChange: device connected: {0}", deviceName); 
                             // A full rescan replaces the whole collection; the device name is
                             // only logged and is not used to find a specific camera.
                             Update();
                        }
                    }
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_DEVICEQUERYREMOVE:
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_DEVICEQUERYREMOVEFAILED:
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_DEVICEREMOVECOMPLETE:
                    {
                        var hdr = (DeviceManagement.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_HDR));
                        if (hdr.dbch_devicetype == DeviceManagement.DBT_DEVTYP.DEVTYP_VOLUME)
                        {
                            var info = (DeviceManagement.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_VOLUME));
                            if (info.dbcv_flags == 1)
                            {
                                Log.Video.InfoFormat("DSVideoSourceConnectivityService.HandleDeviceChange: disk volume disconnected: {0}", info.dbcv_unitmask.ToString("x"));
                            }
                        }
                        else if (hdr.dbch_devicetype == DeviceManagement.DBT_DEVTYP.DEVTYP_DEVICEINTERFACE)
                        {
                            var info = (DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE)
                                Marshal.PtrToStructure(lParam, typeof(DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE));
                            var offset = Marshal.OffsetOf(typeof(DeviceManagement.DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name");
                            var deviceName = Marshal.PtrToStringUni(lParam + (int)offset);
                            Log.Video.InfoFormat("DSVideoSourceConnectivityService.HandleDeviceChange: device disconnected: {0}", deviceName);
                            Update();
                        }
                    }
                    break;
                case DeviceManagement.DeviceChangedEventType.DBT_USERDEFINED:
                    break;
            }
            // Every path returns IntPtr(1); this handler never returns null.
            return new IntPtr(1);
        }

        /// <summary>
        /// Enumeration and rebuild both happen while holding the lock. The sequence from
        /// FindCameras is lazy, so CreateVideoSource actually runs inside the foreach loop below.
        /// Collection notifications fire on the calling thread, which is the window-message thread
        /// when Update is reached from HandleDeviceChange. The event is raised after the lock is
        /// released.
        /// </summary>
        public void Update()
        {
            IEnumerable<VideoSource> cameras;
            lock (InternalCameras)
            {
                cameras = FindCameras();
                if (cameras == null) {
                    return;
                    }
                InternalCameras.Clear();
                foreach (var videoSource in cameras)
                {
                   InternalCameras.Add(videoSource);
                }
            }
            if (CamerasAvailableChanged != null)
            {
                CamerasAvailableChanged();
            }
        }

        /// <summary>
        /// The three blacklist filters are applied and materialized with ToList inside the try
        /// block. The final Select is deferred, however, so an exception from CreateVideoSource
        /// surfaces in the caller's loop instead of being caught here.
        /// </summary>
        private static IEnumerable<VideoSource> FindCameras()
        {
			try
			{
				var deviceFilters = DSFilterEnumerator.GetVideoDevices();
                deviceFilters = deviceFilters
                    .Where(filter => !NameBlackList.Any(a => filter.Name != null && filter.Name.Contains(a)))
					.Where(filter => !MonikerBlackList.Any(b => filter.MonikerString != null && filter.MonikerString.ToLower().Replace("-", "").Contains(b.ToLower().Replace("-", ""))))
					.Where(filter => !FilenameBlackList.Any(b => filter.FileName != null && filter.FileName.ToLower().Contains(b.ToLower())))
					.ToList();
			    return 
                    deviceFilters.Select(CreateVideoSource)
					.Where(a => a != null);
			}
			catch (Exception ex)
			{
                Log.Video.ErrorFormat("VideoSourceConnectivityService.Cameras: DirectShow camera enumeration failed: " + ex);
			}
			// On an enumeration failure an empty list is returned, so Update clears the collection
			// rather than keeping stale entries.
			return new List<VideoSource>();
        
        }

        /// <summary>
        /// Unlike FindCameras, this returns null on failure, so callers must check for null. Name
        /// is not null-checked here: a filter with no name throws inside the try and leads to the
        /// null return.
        /// </summary>
        public static IEnumerable<VideoSource> DVCameras()
        {
            try
            {
                var deviceFilters = DSFilterEnumerator.GetVideoDevices();
                deviceFilters = deviceFilters.Where(filter => DVCamerasWhiteList.Any(a => filter.Name.Contains(a)))
                    .ToList();
            
                return deviceFilters.Select(CreateVideoSource).Where(a => a != null);
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("VideoSourceConnectivityService.DVCameras: DV camera enumeration failed: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Same shape as DVCameras but with the capture-card whitelist: the Select is deferred, and
        /// null is returned when enumeration throws.
        /// </summary>
        public static IEnumerable<VideoSource> CaptureCardCameras()
        {
            try
            {
                var deviceFilters = DSFilterEnumerator.GetVideoDevices();
                deviceFilters = deviceFilters.Where(filter => CaptureCardWhiteList.Any(a => filter.Name.Contains(a)))
                    .ToList();

                return deviceFilters.Select(CreateVideoSource).Where(a => a != null);
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("VideoSourceConnectivityService.CaptureCardCameras: CaptureCard camera enumeration failed: " + ex);
            }
            return null;
        }

        /// <summary>
        /// DV devices are created through CreateDV. Their display name is Description, or Name when
        /// Description is empty. All other devices use the moniker and Name directly.
        /// </summary>
        private static VideoSourceDirectShow CreateVideoSource(DSFilterInfo filter)
        {
            if (DVCamerasWhiteList.Any(a => filter.Name != null && filter.Name.Contains(a)))
            {
                return VideoSourceDirectShow.CreateDV(filter.MonikerString, (string.IsNullOrEmpty(filter.Description)) ? filter.Name : filter.Description);
            }
            else
            {
                return new VideoSourceDirectShow(filter.MonikerString, filter.Name);
            }
		}


		/// <summary>
		/// Sources whose DeepUpdateVersion is below 1 are forced through one deep update, and the
		/// version is then set to 1. For example, a new source at version 0 called with deepUpdate
		/// false still runs deep; the next call with false runs shallow.
		/// </summary>
		public static void UpdateVideoSourceDetailsDS(VideoSourceDirectShow videoSource, bool deepUpdate = false) {
            if (videoSource.SettingsDirectShow.DeepUpdateVersion < 1) {
                deepUpdate = true;
                videoSource.SettingsDirectShow.DeepUpdateVersion = 1;
            }
		    UpdateVideoSourceDetailsDSInternal(videoSource, deepUpdate);
		}
		/// <summary>
		/// Binding the moniker creates the filter instance. If binding fails, the source is marked
		/// disconnected. If it fails after binding, the error is only logged and IsConnected is
		/// left unchanged. The filter is released in every case once the inner update ends.
		/// </summary>
		private static void UpdateVideoSourceDetailsDSInternal(VideoSourceDirectShow videoSource, bool deepUpdate)
        {
            Log.Video.Info(String.Format("DSVideoSourceConnectivityService.UpdateVideoSourceDetailsDS():  updating({0}): {1}", 
				deepUpdate ? "deep" : "notdeep",
                videoSource.Name));
            try
            {
                var videoFilter = (IBaseFilter)Marshal.BindToMoniker(videoSource.Identifier);
                try 
                {
					UpdateVideoSourceDetailsDSInternal(videoSource, deepUpdate, videoFilter);
				}
				catch (Exception ex)
				{
					Log.Video.WarnFormat("VideoSourceManagementService.UpdateVideoSourceDetailsDS failed while working on baseFilter " + videoSource.Name + "\n" + ex);
                }
                finally
                {
                    ComUtils.ReleaseComObject(ref videoFilter);
                }
            }
            catch (Exception ex)
            {
                Log.Video.WarnFormat("VideoSourceManagementService.UpdateVideoSourceDetailsDS failed while instancing " + videoSource.Name + "\n" + ex);
                videoSource.IsConnected = false;
            }
		}
		/// <summary>
		/// Capability flags come from COM interface casts on the filter. The capture pin's media
		/// types and stream capabilities are then stored, and the pin's current format decides the
		/// source type and the interlacing mode.
		/// </summary>
		private static void UpdateVideoSourceDetailsDSInternal(VideoSourceDirectShow videoSource, bool deepUpdate, IBaseFilter baseFilter)
		{
            videoSource.SettingsDirectShow.HasProcAmpSupport = (baseFilter as IAMVideoProcAmp != null);
            videoSource.SettingsDirectShow.HasAnalogVideoDecoderSupport = (baseFilter as IAMAnalogVideoDecoder != null);

			var dsMediaTypes = new Dictionary<int, MediaTypeDS>();
            var dsVideoDetails = new Dictionary<int, VideoStreamConfigCaps>();
			DSUtilities.GetMediaTypesByPinCategory(PinCategory.Capture, baseFilter, dsMediaTypes, dsVideoDetails);
			videoSource.SettingsDirectShow.MediaTypes = dsMediaTypes;
			videoSource.SettingsDirectShow.StreamConfigCapabilities = dsVideoDetails;
            var streamConfig = GetDefaultMediaType(baseFilter);
			if (streamConfig != null)
			{
                // A DVSD default format marks the source as digital video and sets the configured
                // DV delay and even-field interlacing. The fixed resize is the native size
                // multiplied by the aspect-correction factors.
                if (streamConfig.PixelFormat == VideoPixelFormat.DVSD)
                {
                    videoSource.Type = VideoSourceType.DigitalVideo;
                    videoSource.SettingsCommon.VideoDelay = SettingsModel.Instance.Video.DVDelay;
                    videoSource.SettingsCommon.InterlacedInputMode = VideoInterlacedMode.InterlacedEven;
                    videoSource.SettingsEncoding.ResizeEncoding = new VideoResizeInfo{VideoResizeSizeType = VideoResizeSizeTypeEnum.Fixed, ResizeHeight = streamConfig.Height * streamConfig.AspectRatioCorrectFactorY, ResizeWidth = streamConfig.Width * streamConfig.AspectRatioCorrectFactorX };
                }

                // When the format reports interlace flags, these override the DV default set
                // above. IsInterlaced together with Field1First gives InterlacedOdd, IsInterlaced
                // alone gives InterlacedEven, and no IsInterlaced bit gives NonInterlaced. Null
                // flags leave the mode as it was.
                if (streamConfig.InterlaceFlags != null)
                {
                    if (((int) streamConfig.InterlaceFlags.Value & (int) AMInterlace.IsInterlaced) ==
                        (int) AMInterlace.IsInterlaced)
                    {
                        if (((int) streamConfig.InterlaceFlags.Value & (int) AMInterlace.Field1First) ==
                            (int) AMInterlace.Field1First)
                        {
                            videoSource.SettingsCommon.InterlacedInputMode = VideoInterlacedMode.InterlacedOdd;
                        }
                        else
                        {
                            videoSource.SettingsCommon.InterlacedInputMode = VideoInterlacedMode.InterlacedEven;
                        }
                    }
                    else
                    {
                        videoSource.SettingsCommon.InterlacedInputMode = VideoInterlacedMode.NonInterlaced;
                    }
                }
			}
			
			// The deep update builds a test graph on a dedicated MTA dispatcher. Graph rendering
			// and the crossbar probe go through dispatcher.Invoke. The graph is disposed by the
			// using block before the finally block disposes the dispatcher.
			if (deepUpdate)
			{
				//Gets around the issue where each device filter updating is called on a separte thread.
				var dispatcher = new CustomDispatcher(null, ApartmentState.MTA);
				try
				{
					using (var testGraph = new DSGraphSourceFilter(dispatcher, dispatcher, videoSource))
					{
						dispatcher.Invoke(new Action(() =>
							{
							   testGraph.RenderGraph();
                                videoSource.SettingsDirectShow.HasCrossbar = testGraph.HasCrossBar;
						   }));

                        // Any name containing "Videum" gets a custom 720x540 connection and even
                        // interlacing. The exact names "Videum 1.1" through "Videum 1.4 Standard
                        // VidCap" then set crossbar input pins 0 to 3 respectively, all routed to
                        // output pin 0.
                        if(videoSource.Originalname.Contains("Videum"))
                        {
                            videoSource.SettingsDirectShow.MediaTypeConnection = DirectShowMediaTypeConnectionEum.CustomSize;
                            videoSource.SettingsDirectShow.CustomMediaTypeWidth = 720;
                            videoSource.SettingsDirectShow.CustomMediaTypeHeight = 540;
                            videoSource.SettingsCommon.InterlacedInputMode = VideoInterlacedMode.InterlacedEven;
                        }

                        //Currently we can only support main multi input card option for Videum Something wrong with direct show with real 
                        if (videoSource.Originalname == "Videum 1.1 Standard VidCap")
                        {
                            videoSource.SettingsDirectShow.CrossbarRouting = 
                                new CrossbarRouting { InputPin = 0, OutputPin = 0 };
                        }
                        if (videoSource.Originalname == "Videum 1.2 Standard VidCap")
                        {
                            videoSource.SettingsDirectShow.CrossbarRouting =
                                new CrossbarRouting { InputPin = 1, OutputPin = 0 };
                        }
                        if (videoSource.Originalname == "Videum 1.3 Standard VidCap")
                        {
                            videoSource.SettingsDirectShow.CrossbarRouting =
                                new CrossbarRouting { InputPin = 2, OutputPin = 0 };
                        }
                        if (videoSource.Originalname == "Videum 1.4 Standard VidCap")
                        {
                            videoSource.SettingsDirectShow.CrossbarRouting =
                                new CrossbarRouting { InputPin = 3, OutputPin = 0 };
                        }

					}
                    }
					finally
					{
						dispatcher?.Dispose();
					}
				}

		}

        /// <summary>
        /// Takes the first capture pin and, if it exposes IAMStreamConfig, reads its current
        /// format. The MediaTypeDS is constructed before the finally block frees the AM_MEDIA_TYPE.
        /// Null is returned when there is no such pin, no stream config or no format.
        /// </summary>
        private static MediaTypeDS GetDefaultMediaType(IBaseFilter baseFilter)
        {
            IAMStreamConfig streamConfig = null;
            IPin capturePin = null;
            AMMediaType mediaType = null;
            try
            {
                capturePin = DsFindPin.ByCategory(baseFilter, PinCategory.Capture, 0);
                streamConfig = capturePin as IAMStreamConfig;
                if (streamConfig != null)
                {
                    streamConfig.GetFormat(out mediaType);
                    if (mediaType != null)
                    {
                        return new MediaTypeDS(mediaType);
                    }
                }
            }
            finally
            {
                if (mediaType != null)
                {
                    DsUtils.FreeAMMediaType(mediaType);
                }
                if (capturePin != null)
                {
                    Marshal.FinalReleaseComObject(capturePin);
                }
                if (streamConfig != null)
                {
					Marshal.FinalReleaseComObject(streamConfig);
				}
            }
            return null;
        }

        /// <summary>
        /// Reads the DVSD output format and maps it to a display size. For example, 720x576 becomes
        /// 768x576 with even interlacing, and 720x480 becomes 640x480 with even interlacing; any
        /// other size keeps its native dimensions as non-interlaced. Any failure, including a
        /// missing media type, is only logged, and the filter is released in finally.
        /// </summary>
        public static void UpdateVideoSourceDetailsDV(VideoSourceDirectShow videoSource)
        {
            IBaseFilter dvFilter = null;
            try
            {
                dvFilter = (IBaseFilter)Marshal.BindToMoniker(videoSource.Identifier);
                var dvMediaTypeDv = DSUtilities.GetMediaTypeFromFilter(dvFilter, VideoPixelFormat.DVSD.GetDSGuid(), PinDirection.Output);
                var isInterlaced = VideoInterlacedMode.NonInterlaced;

                int height = dvMediaTypeDv.Height;
                int width = dvMediaTypeDv.Width;
                if (dvMediaTypeDv.Width == 720 && dvMediaTypeDv.Height == 576)
                {
                    isInterlaced = VideoInterlacedMode.InterlacedEven;
                    width = 768;
                    height = 576;
                }
                else if (dvMediaTypeDv.Width == 720 && dvMediaTypeDv.Height == 480)
                {
                    isInterlaced = VideoInterlacedMode.InterlacedEven;
                    width = 640;
                    height = 480;
                }
                videoSource.SettingsEncoding.ResizeEncoding = new VideoResizeInfo { VideoResizeSizeType = VideoResizeSizeTypeEnum.Fixed, ResizeHeight = height, ResizeWidth = width };
                videoSource.SettingsCommon.VideoDelay = SettingsModel.Instance.Video.DVDelay;
                videoSource.SettingsCommon.InterlacedInputMode = isInterlaced;
            }
            catch (Exception ex)
            {
                Log.Video.WarnFormat("VideoSourceManagementService.UpdateVideoSourceDetailsDV failed\n" + ex);
			}
            finally
            {
                if (dvFilter != null) Marshal.FinalReleaseComObject(dvFilter);
			}
		}
    }

}
