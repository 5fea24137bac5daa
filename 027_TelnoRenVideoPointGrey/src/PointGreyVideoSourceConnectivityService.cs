/*
 * Tracks which FlyCapture2 cameras are attached and publishes them as a read-only observable
 * collection, along with connect and disconnect events. The constructor initializes the native
 * libraries; if that succeeds, Create opens a native context and registers bus arrival and removal
 * callbacks. It then fills the collection by enumerating the cameras already present. Native
 * callbacks add or remove a VideoSource built from a camera's serial number, and each change takes
 * the collection lock. Dispose unregisters the callbacks and destroys the context. Every native
 * call here shares the same context pointer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.PointGrey.Interop;

namespace TelnoRen.Video.PointGrey
{
    // Responsible for enumerating and connecting to video sources...
    public class PointGreyVideoSourceConnectivityService : IDisposable
    {
        #region Private Member Variables

        /// <summary>
        /// Filled by fc2CreateContext and passed to every later native call.
        /// </summary>
        private IntPtr _pContext;

        /// <summary>
        /// Returned by registration and handed back to fc2UnregisterCallback in Destroy; the
        /// removal handle works the same way.
        /// </summary>
        private IntPtr _pArrivalCallbackHandle;

        private IntPtr _pRemovalCallbackHandle;

        /// <summary>
        /// The delegates are kept in fields so the garbage collector does not reclaim them while
        /// native code still holds pointers to them.
        /// </summary>
        private fc2BusEventCallback _arrivalCallback;

        private fc2BusEventCallback _removalCallback;

        /// <summary>
        /// Also serves as the lock object for every change, so callback updates and the initial
        /// fill cannot interleave.
        /// </summary>
        private readonly ObservableCollection<VideoSource> InternalCameras;
        #endregion

        #region Public Properties

        public event Action<VideoSource> CameraConnected;

        public event Action<VideoSource> CameraDisconnected;

        // Read-only Cameras collection
        public readonly ReadOnlyObservableCollection<VideoSource> Cameras;

        #endregion

        // CTOR
        public PointGreyVideoSourceConnectivityService()
        {
            // The collections are created before the initialization check, so Cameras is empty
            // rather than null when the native libraries are unavailable.
            InternalCameras = new ObservableCollection<VideoSource>();
            Cameras = new ReadOnlyObservableCollection<VideoSource>(InternalCameras);

            if (PointGreyInitialize.Initialize() == false)
                return;

            Create();
        }

        public void Dispose()
        {
            Destroy();
        }

        /// <summary>
        /// True only after context creation and both registrations succeed; it stops Create from
        /// running twice and makes Destroy skip an uncreated service.
        /// </summary>
        private bool _created;
        private void Create()
        {
            if (_created)
                return;

            try
            {
                fc2Error fcError = FlyCapture2_C.fc2CreateContext(ref _pContext);
                PointGreyError.ThrowExceptionForError(fcError);

                _arrivalCallback = new fc2BusEventCallback(HandleCameraAdded);
                _removalCallback = new fc2BusEventCallback(HandleCameraRemoved);
                fcError = FlyCapture2_C.fc2RegisterCallback(_pContext, _arrivalCallback, fc2BusCallbackType.FC2_ARRIVAL, IntPtr.Zero, ref _pArrivalCallbackHandle);
                PointGreyError.ThrowExceptionForError(fcError);

                fcError = FlyCapture2_C.fc2RegisterCallback(_pContext, _removalCallback, fc2BusCallbackType.FC2_REMOVAL, IntPtr.Zero, ref _pRemovalCallbackHandle);
                PointGreyError.ThrowExceptionForError(fcError);

                _created = true;
            }
            catch (Exception ex)
            {
                Log.Video.Error("PointGreyVideoSourceConnectivityService.Create() failed:\n" + ex);
                // On failure _created stays false, no cameras are enumerated and the collection
                // stays empty.
                return;
            }

            // now that the callbacks are set, find all existing cameras and add them...
            IEnumerable<VideoSource> foundCameras = FindCameras();
            // Enumeration runs after the callbacks are registered, so cameras attached in between
            // are still reported; Clear then replaces anything a callback already added with the
            // enumerated list.
            lock (InternalCameras)
            {
                InternalCameras.Clear();
                foreach (VideoSource vs in foundCameras)
                    InternalCameras.Add(vs);
            }
        }

        private void Destroy()
        {
            try
            {
                // Returns early when nothing was created, so Dispose after a failed
                // initialization, or a second Dispose, does nothing.
                if (_created == false)
                    return;

                // The callbacks are removed before the context they belong to is destroyed.
                FlyCapture2_C.fc2UnregisterCallback(_pContext, _pArrivalCallbackHandle);
                FlyCapture2_C.fc2UnregisterCallback(_pContext, _pRemovalCallbackHandle);

                FlyCapture2_C.fc2DestroyContext(_pContext);

                _created = false;
            }
            catch (Exception ex)
            {
                Log.Video.Error("PointGreyVideoSourceConnectivityService.Destroy() failed:\n" + ex);
            }
        }

        // Handle the attach and detach events. For each one, invoke the associated event so
        // subcrubers will know that a camera has been connected or dissconnected...
        private void HandleCameraAdded(IntPtr parameter, uint serialnumber)
        {
            Log.Video.DebugFormat("PointGreyVideoSourceConnectivityService: Camera {0} connected", serialnumber);
            VideoSource vs = CreateVideoSource(serialnumber);
            
            // Add to the Cameras collection...
            lock (InternalCameras)
            {
                // Each call builds a new instance for the serial number, so the duplicate check
                // depends on VideoSource equality.
                if (InternalCameras.Contains(vs) == false)
                    InternalCameras.Add(vs);
            }

            // The event is raised outside the lock, so subscribers never run while the collection
            // is locked.
            if (CameraConnected != null)
                CameraConnected.Invoke(vs);
        }

        private void HandleCameraRemoved(IntPtr parameter, uint serialnumber)
        {
            Log.Video.DebugFormat("PointGreyVideoSourceConnectivityService: Camera {0} disconnected", serialnumber);
            // A new instance is built and then matched against the collection by VideoSource
            // equality.
            VideoSource vs = CreateVideoSource(serialnumber);
            
            // Remove from the Cameras collection...
            lock (InternalCameras)
            {
                if (InternalCameras.Contains(vs))
                    InternalCameras.Remove(vs);
            }

            if (CameraDisconnected != null)
                CameraDisconnected.Invoke(vs);
        }

        private IEnumerable<VideoSource> FindCameras()
        {
            var foundCameras = new List<VideoSource>();

            if (PointGreyInitialize.Initialize() == false)
                return foundCameras;

            try
            {
                uint numCameras = 0;
                fc2Error fcError = FlyCapture2_C.fc2GetNumOfCameras(_pContext, ref numCameras);
                PointGreyError.ThrowExceptionForError(fcError);

                //we now loop through the cameras to get their serial numbers
                for (uint curCamera = 0; curCamera < numCameras; curCamera++)
                {
                    // Serial numbers are read by bus index, from 0 to numCameras - 1. An error on
                    // one camera abandons the rest, but cameras already found are still returned.
                    uint cameraSerial = 0;
                    fcError = FlyCapture2_C.fc2GetCameraSerialNumberFromIndex(_pContext, curCamera, ref cameraSerial);
                    PointGreyError.ThrowExceptionForError(fcError);

                    foundCameras.Add(CreateVideoSource(cameraSerial));
                }
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("PointGreyVideoSourceConnectivityService.FindCameras: PointGrey cameras enumeration failed: " + ex);
            }

            return foundCameras;
        }

        private VideoSource CreateVideoSource(uint cameraSerial)
        {
            try
            {
                fc2PGRGuid guid = new fc2PGRGuid();
                // Resolves the serial number to a guid, then connects to read the camera's vendor
                // and model. The serial string becomes the source's identifier, so serial 12345678
                // gives "12345678", and "vendor model" becomes its name.
                fc2Error fcError = FlyCapture2_C.fc2GetCameraFromSerialNumber(_pContext, cameraSerial, ref guid);
                PointGreyError.ThrowExceptionForError(fcError);

                fcError = FlyCapture2_C.fc2Connect(_pContext, ref guid);
                PointGreyError.ThrowExceptionForError(fcError);

                fc2CameraInfo cameraInfo = new fc2CameraInfo();
                fcError = FlyCapture2_C.fc2GetCameraInfo(_pContext, ref cameraInfo);
                PointGreyError.ThrowExceptionForError(fcError);

                VideoSource vs = new VideoSourcePointGrey(cameraSerial.ToString(), string.Format("{0} {1}", cameraInfo.vendorName, cameraInfo.modelName));
                vs.SettingsEncoding.EncodeWithGigESettings = true;

                return vs;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and failure alike, so the camera is disconnected even after a
                // source is returned; the result code is ignored.
                fc2Error fcError = FlyCapture2_C.fc2Disconnect(_pContext);
            }
            
            // Reached only when a step above threw; the exception is swallowed and the caller
            // receives null.
            return null;
        }
    }
}
