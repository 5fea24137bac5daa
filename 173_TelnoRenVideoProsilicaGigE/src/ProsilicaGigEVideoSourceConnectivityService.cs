/*
 * Keeps an observable list of Prosilica GigE cameras found through the Pv API and reports cameras
 * being plugged in or removed. Construction initializes the API, registers link-add and
 * link-remove callbacks with a per-instance context, then fills the list through Update. Update
 * replaces the whole list from a fresh enumeration, while the callbacks add or remove single
 * entries and raise CameraConnected or CameraDisconnected. The list is locked on every change, and
 * Dispose unregisters the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using MelraLin.Utils;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE.Error;
using TelnoRen.Video.Prosilica.GigE.Interop;

namespace TelnoRen.Video.Prosilica.GigE
{
    public class ProsilicaGigEVideoSourceConnectivityService : IDisposable
    {
        /// <summary>
        /// Number taken from the shared counter at construction; it becomes the callback context so
        /// each instance recognizes only callbacks registered with its own context.
        /// </summary>
        private readonly long _instanceNumber = ThreadSafeCounter.Increase();
        private const int GigeEnumTries = 3;
        private const int CameraListMaxCount = 20;
        private static readonly ThreadSafeCounter ThreadSafeCounter = new ThreadSafeCounter();
        /// <summary>
        /// Held in fields so the delegates stay reachable while native code holds them and so the
        /// same instances can be passed to unregister.
        /// </summary>
        private tLinkCallback _linkAddCallback;
        private tLinkCallback _linkRemoveCallback;
        private bool _created;
        private IntPtr _context;
        private readonly ObservableCollection<VideoSource> _internalCameras;
        /// <summary>
        /// Read-only view over _internalCameras; callers see its changes but can only alter it
        /// through Update and the link callbacks.
        /// </summary>
        public readonly ReadOnlyObservableCollection<VideoSource> Cameras;

        public event Action<VideoSource> CameraConnected;
        public event Action<VideoSource> CameraDisconnected;

        public ProsilicaGigEVideoSourceConnectivityService()
        {
            _internalCameras = new ObservableCollection<VideoSource>();
            Cameras = new ReadOnlyObservableCollection<VideoSource>(_internalCameras);
            // When initialization fails, no callbacks are registered and Update is never called,
            // so Cameras stays empty.
            if (!ProsilicaGigEInitialize.Initialize())
            {
                return;
            }
            Create();
        }

        private void Create()
        {
            if (_created)
            {
                return;
            }
            try
            {
                _linkAddCallback = LinkAddCallback;
                _linkRemoveCallback = LinkRemoveCallback;
                // Only the instance number goes in the pointer; it is compared, never
                // dereferenced.
                _context = new IntPtr(_instanceNumber);

                if (Pv.LinkCallbackRegister(_linkAddCallback, tLinkEvent.eLinkAdd, _context) != tErr.ePvErrSuccess)
                {
                    throw new Exception("ProsilicaGigEVideoSourceConnectivityService: Failed to register eLinkAdd CB");
                }
                if (Pv.LinkCallbackRegister(_linkRemoveCallback, tLinkEvent.eLinkRemove, _context) != tErr.ePvErrSuccess)
                {
                    throw new Exception("ProsilicaGigEVideoSourceConnectivityService: Failed to register eLinkRemove CB");
                }
                _created = true;
            }
            catch (Exception ex)
            {
                Log.Video.Error("ProsilicaGigEVideoSourceConnectivityService.Create failed: " + ex);
                // Destroy returns at once here because _created is still false.
                Destroy();
            }
            // Runs even when registration failed, so the list is filled without live updates.
            Update();
        }

        /// <summary>
        /// Enumeration runs outside the lock; the list is then cleared and refilled under it,
        /// raising collection change notifications but no CameraConnected events.
        /// </summary>
        public void Update()
        {
            var foundCameras = FindCameras();
            lock (_internalCameras)
            {
                _internalCameras.Clear();
                foreach (var foundCamera in foundCameras)
                {
                    _internalCameras.Add(foundCamera);
                }
            }
        }

        private void Destroy()
        {
            if (!_created)
            {
                return;
            }
            try
            {
                // If an unregister fails, the exception is logged and _created stays true.
                if (Pv.LinkCallbackUnregister(_linkAddCallback, tLinkEvent.eLinkAdd) != tErr.ePvErrSuccess)
                {
                    throw new Exception("ProsilicaGigEVideoSourceConnectivityService: Failed to unregister eLinkAdd CB");
                }
                if (Pv.LinkCallbackUnregister(_linkRemoveCallback, tLinkEvent.eLinkRemove) != tErr.ePvErrSuccess)
                {
                    throw new Exception("ProsilicaGigEVideoSourceConnectivityService: Failed to unregister eLinkRemove CB");
                }
                _linkAddCallback = null;
                _linkRemoveCallback = null;
                _created = false;

            }
            catch (Exception ex)
            {
                Log.Video.Error("ProsilicaGigEVideoSourceConnectivityService.Destroy failed: " + ex);
            }
        }

        public void Dispose()
        {
            Destroy();
        }

        /// <summary>
        /// Registered only for eLinkAdd, yet it handles both event kinds, as does
        /// LinkRemoveCallback.
        /// </summary>
        private void LinkAddCallback(IntPtr context, tPvInterface linkInterface, tLinkEvent linkEvent, uint uniqueId)
        {
            if (context != _context)
            {
                return;
            }
            switch (linkEvent)
            {
                case tLinkEvent.eLinkAdd:
                    HandleConnected(uniqueId);
                    break;
                case tLinkEvent.eLinkRemove:
                    HandleDisconnected(uniqueId);
                    break;
            }
        }

        private void LinkRemoveCallback(IntPtr context, tPvInterface linkInterface, tLinkEvent linkEvent, uint uniqueId)
        {
            if (context != _context)
            {
                return;
            }
            switch (linkEvent)
            {
                case tLinkEvent.eLinkAdd:
                    HandleConnected(uniqueId);
                    break;
                case tLinkEvent.eLinkRemove:
                    HandleDisconnected(uniqueId);
                    break;
            }
        }

        private void HandleDisconnected(uint uniqueId)
        {
            Log.Video.DebugFormat("ProsilicaGigEVideoSourceConnectivityService.HandleDisconnected: Camera {0} disconnected", uniqueId);
            try
            {
                // Matches the identifier format from CreateVideoSource: the unique id as an
                // invariant-culture decimal string. This search runs before the lock is taken, so
                // removal checks membership again under the lock.
                var videoSource = _internalCameras.FirstOrDefault(a => a.Identifier == uniqueId.ToString(CultureInfo.InvariantCulture));
                if (videoSource == null)
                {
                    return;
                }

                lock (_internalCameras)
                {
                    if (_internalCameras.Contains(videoSource))
                    {
                        _internalCameras.Remove(videoSource);
                    }
                }
                // Raised whenever a matching entry was found, even if another thread removed it
                // first.
                if (CameraDisconnected != null)
                {
                    CameraDisconnected(videoSource);
                }
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("ProsilicaGigEVideoSourceConnectivityService.HandleDisconnected failed: " + ex);
            }
        }

        private void HandleConnected(uint uniqueId)
        {
            Log.Video.DebugFormat("ProsilicaGigEVideoSourceConnectivityService.HandleConnected: Camera {0} connected", uniqueId);
            try
            {
                tPvCameraInfoEx cameraInfo = new tPvCameraInfoEx();
                // A failed info query throws, and the catch below logs it, so no entry is added
                // and no event is raised.
                var connectResult = Pv.CameraInfoEx(uniqueId, ref cameraInfo, (uint)Marshal.SizeOf(typeof(tPvCameraInfoEx)));
                if (connectResult != tErr.ePvErrSuccess)
                {
                    throw new VideoExceptionProsilicaGigE("ProsilicaGigECamera.GetInfo failed", connectResult);
                }

                var videoSource = CreateVideoSource(cameraInfo);
                lock (_internalCameras)
                {
                    // CreateVideoSource always builds a new object, so whether an already-listed
                    // camera is skipped depends on how VideoSource compares.
                    if (!_internalCameras.Contains(videoSource))
                    {
                        _internalCameras.Add(videoSource);
                    }
                }

                if (CameraConnected != null)
                {
                    CameraConnected(videoSource);
                }
            }
            catch (Exception ex)
            {
                Log.Video.ErrorFormat("ProsilicaGigEVideoSourceConnectivityService.HandleConnected failed: " + ex);
            }
        }

        /// <summary>
        /// Returns an empty list when initialization fails; on an exception it returns whatever was
        /// added before the failure.
        /// </summary>
        private static IEnumerable<VideoSource> FindCameras()
        {
            var foundCameras = new List<VideoSource>();
            if (ProsilicaGigEInitialize.Initialize())
            {
                try
                {
                    var ptrCameraListItems = new tPvCameraInfoEx[CameraListMaxCount];
                    uint ptrCameraCount = 0;
                    int tries = 0;
                    // Each list call runs at most three times (tries 0, 1, 2) and stops once it
                    // reports any camera; return codes are ignored.
                    while (ptrCameraCount == 0 && tries++ < GigeEnumTries)
                    {
                        Pv.CameraListEx(ptrCameraListItems, (uint)ptrCameraListItems.Length, ref ptrCameraCount, (uint)Marshal.SizeOf(typeof(tPvCameraInfoEx)));
                    }

                    var ptrUnreachableListItems = new tPvCameraInfoEx[CameraListMaxCount];
                    uint ptrUnreachableCount = 0;
                    tries = 0;
                    while (ptrUnreachableCount == 0 && tries++ < GigeEnumTries)
                    {
                        Pv.CameraListUnreachableEx(ptrUnreachableListItems, (uint)ptrUnreachableListItems.Length, ref ptrUnreachableCount, (uint)Marshal.SizeOf(typeof(tPvCameraInfoEx)));
                    }

                    // Unused array slots keep a zero UniqueId, so this filter drops them;
                    // reachable cameras come first, up to 20 from each list.
                    var cameras = ptrCameraListItems.Where(a => a.UniqueId != 0).Select(CreateVideoSource);
                    var unreachbleCameras = ptrUnreachableListItems.Where(a => a.UniqueId != 0).Select(CreateVideoSource);
                    foundCameras.AddRange(cameras);
                    foundCameras.AddRange(unreachbleCameras);
                }
                catch (Exception ex)
                {
                    Log.Video.ErrorFormat("ProsilicaGigEVideoSourceConnectivityService.FindCameras: ProsilicaGigE cameras enumeration failed: " + ex);
                }
            }
            return foundCameras;
        }

        private static VideoSource CreateVideoSource(tPvCameraInfoEx a)
        {
            // The identifier is the unique id as an invariant-culture decimal string, e.g. 12345
            // gives "12345", which HandleDisconnected matches against.
            var videoSourceProsilicaGigE = new VideoSourceProsilicaGigE(a.UniqueId.ToString(CultureInfo.InvariantCulture), "Prosilica " + a.CameraName);
            videoSourceProsilicaGigE.SettingsEncoding.EncodeWithGigESettings = true;
            return videoSourceProsilicaGigE;
        }
    }
}
