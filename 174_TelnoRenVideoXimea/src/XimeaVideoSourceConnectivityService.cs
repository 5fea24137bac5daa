/*
 * Keeps a read-only, observable list of the connected Ximea cameras. The constructor fills the
 * list once if XimeaInitialize succeeds, and Update rebuilds it on demand. Each rebuild enumerates
 * the devices, opens each one briefly to read its serial number, name and type, closes it again,
 * and then replaces the list contents under a lock on the inner collection. An enumeration error
 * is logged, and the rebuild keeps the cameras gathered before the failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Ximea.Error;
using TelnoRen.Video.Ximea.Interop;
using TelnoRen.Utilities;

namespace TelnoRen.Video.Ximea
{
    public class XimeaVideoSourceConnectivityService : IDisposable
    {
        private readonly ObservableCollection<VideoSource> _internalCameras;
        /// <summary>
        /// A live read-only view over _internalCameras, so it reflects every Clear and Add that
        /// Create and Update perform.
        /// </summary>
        public readonly ReadOnlyObservableCollection<VideoSource> Cameras;

        private bool _created;

        public XimeaVideoSourceConnectivityService()
        {
            this._internalCameras = new ObservableCollection<VideoSource>();
            this.Cameras = new ReadOnlyObservableCollection<VideoSource>(_internalCameras);

            // When initialization reports false, the list stays empty and _created stays false;
            // Update can still be called, but it finds nothing while Initialize keeps returning
            // false.
            if (!XimeaInitialize.Initialize())
                return;

            Create();
        }

        public void Dispose()
        {
            Destroy();
        }

        private void Create()
        {
            if (_created)
                return;

            try
            {
                _created = true;
            }
            catch (Exception ex)
            {
                Log.Video.Error("XimeaVideoSourceConnectivityService.Create() failed:\n" + ex);
                return;
            }

            var cameras = FindCameras();
            // Clear followed by Add raises one reset notification and then one add notification
            // per camera. The lock keeps a concurrent Update from interleaving its own rebuild
            // with this one.
            lock (_internalCameras)
            {
                _internalCameras.Clear();
                foreach (var camera in cameras)
                {
                    _internalCameras.Add(camera);
                }
            }
        }

        private void Destroy()
        {
            if (!_created)
                return;

            try
            {
                _created = false;
            }
            catch (Exception ex)
            {
                Log.Video.Error("XimeaVideoSourceConnectivityService.Destroy() failed:\n" + ex);
                return;
            }
        }

        private IEnumerable<VideoSource> FindCameras()
        {
            var cameras = new List<VideoSource>();
            if (XimeaInitialize.Initialize())
            {
                try
                {
                    uint numCameras;
                    var errNum = xiApi.xiGetNumberDevices(out numCameras);
                    XimeaError.ThrowExceptionForError(errNum, "xiGetNumberDevices");

                    // Device indices run from 0 to numCameras - 1. An exception from any camera
                    // ends the loop, and the cameras already built are still returned.
                    for (uint i = 0; i < numCameras; i++)
                    {
                        cameras.Add(CreateVideoSource(i));
                    }
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("XimeaVideoSourceConnectivityService.FindCameras: Ximea cameras enumeration failed: " + ex);
                }
            }

            return cameras;
        }

        /// <summary>
        /// Opens the device only long enough to read its identity. The return expression, which
        /// includes the name and type reads, is evaluated before the finally block runs, so the
        /// handle is still open for those reads and is closed afterwards whether they succeed or
        /// throw.
        /// </summary>
        private VideoSource CreateVideoSource(uint cameraNumber)
        {
            IntPtr handle = IntPtr.Zero;
            int errNum;

            try
            {
                errNum = xiApi.xiOpenDevice(cameraNumber, out handle);
                XimeaError.ThrowExceptionForError(errNum, "xiOpenDevice");

                int cameraSerial;
                xiApiHelpers.GetParam(handle, "device_sn", out cameraSerial);

                return CreateVideoSource(cameraSerial, handle);

            }
            finally
            {
                errNum = xiApi.xiCloseDevice(handle);
                XimeaError.ThrowExceptionForError(errNum, "xiCloseDevice");
            }
        }

        private VideoSource CreateVideoSource(int cameraSerial, IntPtr handle)
        {
            string name;
            xiApiHelpers.GetParam(handle, "device_name", out name);
            string type;
            xiApiHelpers.GetParam(handle, "device_type", out type);

            // The display name joins three parts with spaces, so a device with name N and type T
            // becomes "Ximea N T".
            var videoSource = new VideoSourceXimea(cameraSerial, string.Format("{0} {1} {2}", "Ximea", name, type));
            videoSource.SettingsEncoding.EncodeWithGigESettings = true;
            return videoSource;
        }

        /// <summary>
        /// Performs the same rebuild as Create but has no _created guard, so it enumerates the
        /// devices again on every call.
        /// </summary>
        public void Update()
        {
            var cameras = FindCameras();
            lock (_internalCameras)
            {
                _internalCameras.Clear();
                foreach (var camera in cameras)
                {
                    _internalCameras.Add(camera);
                }
            }
        }
    }
}
