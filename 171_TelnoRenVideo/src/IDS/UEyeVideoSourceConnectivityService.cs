/*
 * Keeps an observable list of IDS uEye cameras in step with devices arriving and leaving. The
 * constructor runs Create on the comOwner's thread only if the SDK initialises. Create routes the
 * SDK's device messages to the handler's window, registers a callback for the status-changed
 * window message and fills the list. Each such message rebuilds the whole list from a fresh
 * enumeration and raises CameraConnected or CameraDisconnected. The last enumeration stays in
 * _cameraList so UpdateVideoSource can copy a device ID by serial number, and Dispose runs Destroy
 * on the same thread to undo the registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.IDS.Interop;
using static TelnoRen.Video.IDS.Interop.uEye;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.IDS
{
    public class UEyeVideoSourceConnectivityService : IDisposable
    {
        /// <summary>
        /// The first two values go to is_EnableMessage as event kinds and come back in wParam. The
        /// third is the window message the filter callback listens for.
        /// </summary>
        private const int DeviceRemovedMessage = 4097;
        private const int NewDeviceMessage = 4098;
        private const int DeviceStatusChangedMessage = 1280;

        private readonly ISynchronizeInvoke _comOwner;
        private readonly IWindowMessageHandler _windowMessageHandler;
        
        /// <summary>
        /// Changes happen only under a lock on this collection. Cameras wraps it, so consumers see
        /// every change but cannot edit it.
        /// </summary>
        private readonly ObservableCollection<VideoSource> InternalCameras;
        public readonly ReadOnlyObservableCollection<VideoSource> Cameras;

        /// <summary>
        /// Each FindCameras call overwrites this, and UpdateVideoSource reads it.
        /// </summary>
        private UEYE_CAMERA_INFO[] _cameraList;

        /// <summary>The window hands messages over as Message; this passes them on to HandleEvent.</summary>
        private readonly Action<System.Windows.Forms.Message> _windowMessageCallback;

        /// <summary>
        /// Occurs when any camera is connected.
        /// </summary>
        public event Action CameraConnected;

        /// <summary>
        /// Occurs when any camera is disconnected.
        /// </summary>
        public event Action CameraDisconnected;

        public UEyeVideoSourceConnectivityService(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler)
        {
            _comOwner = comOwner;
            _windowMessageHandler = windowMessageHandler;
            // Keeping one delegate instance lets Destroy remove the same reference that Create
            // registered. The time and point arguments are passed as zero.
            _windowMessageCallback = m => HandleEvent(m.HWnd, m.Msg, m.WParam, m.LParam, 0, 0, 0);

            InternalCameras = new ObservableCollection<VideoSource>();
            Cameras = new ReadOnlyObservableCollection<VideoSource>(InternalCameras);

            if (UEyeInitialize.Initialize())
            {
                // Invoke waits for Create to finish on the owner's thread, so Cameras is filled by
                // the time the constructor returns.
                _comOwner.Invoke(new Action(Create), null);    
            }
        }

        public void Dispose()
        {
            // Destroy runs only when the SDK initialised, as Create does. It disables messages
            // and clears the list.
            if (UEyeInitialize.Initialize())
            {
                _comOwner.Invoke(new Action(Destroy), null);
            }
        }

        public void Create()
        {
            // Destroy turns these two events off again by passing IntPtr.Zero in place of the
            // window handle.
            uEye.is_EnableMessage(0, DeviceRemovedMessage, _windowMessageHandler.WindowHandle);
            uEye.is_EnableMessage(0, NewDeviceMessage, _windowMessageHandler.WindowHandle);
            _windowMessageHandler.AddWindowMessageFilterCallback(DeviceStatusChangedMessage, _windowMessageCallback);
      
            // set initial list
            IEnumerable<VideoSource> cameras = FindCameras();
            // Enumeration runs before the lock, so the lock is held only while the items are
            // swapped. Observers get a reset from Clear and then one Add notification per camera.
            lock (InternalCameras)
            {
                InternalCameras.Clear();
                foreach (var cam in cameras)
                {
                    InternalCameras.Add(cam);
                }    
            }
        }

        private void Destroy()
        {
            uEye.is_EnableMessage(0, NewDeviceMessage, IntPtr.Zero);
            uEye.is_EnableMessage(0, DeviceRemovedMessage, IntPtr.Zero);
            _windowMessageHandler.RemoveWindowMessageFilterCallback(DeviceStatusChangedMessage, _windowMessageCallback);

            lock (InternalCameras)
            {
                InternalCameras.Clear();
            }   
        }

        /// <remarks>Called from the STA</remarks>
        private IntPtr? HandleEvent(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, int time, int ptX, int ptY)
        {
            // The event kind arrives in wParam, not in the message id. Any other value is ignored.
            switch (wParam.ToInt32())
            {
                case NewDeviceMessage:
                    HandleConnected();
                    break;
                case DeviceRemovedMessage:
                    HandleDisconnected();
                    break;
            }
            return null;
        }

        private void HandleDisconnected()
        {
            Log.Video.Debug("UEyeVideoSourceConnectivityService.HandleDisconnected");

            IEnumerable<VideoSource> cameras = FindCameras();
            lock (InternalCameras)
            {
                InternalCameras.Clear();
                foreach (var cam in cameras)
                {
                    InternalCameras.Add(cam);
                }
            }

            // The event is raised after the lock is released, so handlers can read Cameras without
            // contending for it.
            if (CameraDisconnected != null)
                CameraDisconnected();
        }

        private void HandleConnected()
        {
            Log.Video.Debug("UEyeVideoSourceConnectivityService.HandleConnected");

            IEnumerable<VideoSource> cameras = FindCameras();
            lock (InternalCameras)
            {
                InternalCameras.Clear();
                foreach (var cam in cameras)
                {
                    InternalCameras.Add(cam);
                }
            }

            if (CameraConnected != null)
                CameraConnected();
        }

        private IEnumerable<VideoSource> FindCameras()
        {
            List<VideoSource> videoSources = new List<VideoSource>();

            // The result is an empty list if the SDK fails to initialise. If enumeration throws,
            // the exception is logged and not rethrown, and only the sources added before the
            // throw are returned.
            if (UEyeInitialize.Initialize())
            {
                try
                {                    
                    // Resetting first means that a call which yields no array leaves no entries
                    // from an earlier enumeration.
                    _cameraList = null;                   
                    uEye.GetCameraList(out _cameraList);

                    if (_cameraList != null)
                    {
                        for (uint i = 0; i < _cameraList.Length; ++i)
                        {
                            videoSources.Add(CreateVideoSource(_cameraList[i]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("UEyeVideoSourceConnectivityService.FindCameras: PointGrey cameras enumeration failed: " + ex, new object[0]);
                }
            }           

            return videoSources;
        }

        private static VideoSourceUEye CreateVideoSource(UEYE_CAMERA_INFO cameraInfo)
        {
            // The serial number becomes the Identifier, which UpdateVideoSource matches against. A
            // camera whose Model is ABC gets the name "IDS uEye ABC".
            VideoSourceUEye videoSource = new VideoSourceUEye(cameraInfo.SerNo, String.Format("{0} {1}", "IDS uEye", cameraInfo.Model));
            videoSource.SettingsEncoding.EncodeWithGigESettings = true;
            return videoSource;
        }

        public UEYE_CAMERA_INFO? GetCameraInfo(VideoSourceUEye videoSourceUEye)
        {
            return null;
        }

        // called from STA because GetDeviceList, which must be called before is_InitCamera, must be called from the same thread 
        public void UpdateVideoSource(VideoSourceUEye videoSource)
        {
            if (_cameraList != null)
            {
                // The loop has no break, so if serial numbers repeat, the last match sets
                // DeviceID. With no match, or a null list, the source is left unchanged.
                foreach(var cameraInfo in _cameraList)
                {
                    if (videoSource.Identifier == cameraInfo.SerNo)
                    {
                        videoSource.DeviceID = cameraInfo.dwDeviceID;
                    }
                }
            }
        }
    }
}
