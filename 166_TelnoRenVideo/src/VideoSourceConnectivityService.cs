/*
 * Combines camera discovery for DirectShow, Prosilica GigE, PointGrey, uEye and Ximea devices on
 * one dispatcher thread. Create initialises each vendor SDK, builds the per-vendor connectivity
 * services and subscribes to their connect, disconnect or change events. Each of these events, a
 * recurring timer and one check at startup lead into CheckForNewCameras. That method moves onto
 * the dispatcher thread, builds the combined list and raises ConnectedCamerasChanged. Destroy
 * stops the timer, unhooks the handlers and disposes each service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.DirectShow;
using TelnoRen.Video.IDS;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey;
using TelnoRen.Video.Prosilica.GigE;
using TelnoRen.Video.Ximea;

namespace TelnoRen.Video
{
    public class VideoSourceConnectivityService : CustomDispatcher {
        private DSVideoSourceConnectivityService _dsVideoSources;

        private PointGreyVideoSourceConnectivityService _pointGreyVideoSources;
        private UEyeVideoSourceConnectivityService _uEyeVideoSources;
        private ProsilicaGigEVideoSourceConnectivityService _prosilicaVideoSources;
        private XimeaVideoSourceConnectivityService _ximeaVideoSources;

        private int _timerCookie;

        public event Action<System.Collections.ObjectModel.ReadOnlyCollection<VideoSource>> ConnectedCamerasChanged = a => { };


        /// <summary>
        /// Create runs through Invoke on the dispatcher, so the services are built there rather
        /// than on the caller's thread.
        /// </summary>
        public VideoSourceConnectivityService()
            : base(null, System.Threading.ApartmentState.MTA) {
            Invoke(new Action(Create));
        }

        protected override void Create() {

            PointGreyInitialize.Initialize();
            ProsilicaGigEInitialize.Initialize();
            UEyeInitialize.Initialize();
            XimeaInitialize.Initialize();



            _prosilicaVideoSources = new ProsilicaGigEVideoSourceConnectivityService();
            _prosilicaVideoSources.CameraConnected += HandleProsilicaConnected;
            _prosilicaVideoSources.CameraDisconnected += HandleProsilicaDisconnected;

            _dsVideoSources = new DSVideoSourceConnectivityService(this, this);
            _dsVideoSources.CamerasAvailableChanged += HandleDSCamerasChanged;

            _uEyeVideoSources = new UEyeVideoSourceConnectivityService(this, this);
            _uEyeVideoSources.CameraConnected += HandleUEyeConnected;
            _uEyeVideoSources.CameraDisconnected += HandleUEyeDisconnected;




            _pointGreyVideoSources = new PointGreyVideoSourceConnectivityService();
            _pointGreyVideoSources.CameraConnected += HandlePointGreyConnected;
            _pointGreyVideoSources.CameraDisconnected += HandlePointGreyDisconnected;

            // The Ximea service has no events subscribed, so only the timer and other checks show
            // its cameras.
            _ximeaVideoSources = new XimeaVideoSourceConnectivityService();

            // This catches new cameras showing up
            AddRecurringTimer(ref _timerCookie, 10.s(), CheckForNewCameras);
            // Runs one check at once so subscribers get a list without waiting for the first timer
            // tick.
            CheckForNewCameras();
        }

        protected override void Destroy() {
            // The timer is removed first so that a tick cannot run CheckForNewCameras while the
            // services are being disposed.
            RemoveRecurringTimer(ref _timerCookie);

            _dsVideoSources.CamerasAvailableChanged -= HandleDSCamerasChanged;
            DisposeUtils.Dispose(ref _dsVideoSources);

            _uEyeVideoSources.CameraConnected -= HandleUEyeConnected;
            _uEyeVideoSources.CameraDisconnected -= HandleUEyeDisconnected;
            DisposeUtils.Dispose(ref  _uEyeVideoSources);

            _pointGreyVideoSources.CameraConnected -= HandlePointGreyConnected;
            _pointGreyVideoSources.CameraDisconnected -= HandlePointGreyDisconnected;
            DisposeUtils.Dispose(ref _pointGreyVideoSources);

            _prosilicaVideoSources.CameraConnected -= HandleProsilicaConnected;
            _prosilicaVideoSources.CameraDisconnected -= HandleProsilicaDisconnected;
            DisposeUtils.Dispose(ref _prosilicaVideoSources);


            DisposeUtils.Dispose(ref _ximeaVideoSources);
        }

        #region Virtual Camera Callbacks

        #region UEye Camera Callbacks

        private void HandleUEyeDisconnected() {
            CheckForNewCameras();
        }

        private void HandleUEyeConnected() {
            CheckForNewCameras();
        }
        #endregion

        #region DirectShow Camera Callbacks

        private void HandleDSCamerasChanged() {
            CheckForNewCameras();
        }



        #endregion

        #region PointGrey Camera Callbacks

        private void HandlePointGreyConnected(VideoSource obj) {
            CheckForNewCameras();
        }

        private void HandlePointGreyDisconnected(VideoSource obj) {
            CheckForNewCameras();
        }
        #endregion

        #region Prosilica GigE Camera Callbacks

        /// <summary>
        /// Every vendor callback and the timer end here. The event is raised on every check, even
        /// when the list is the same as last time.
        /// </summary>
        private void CheckForNewCameras() {
            // Marshal to our thread if in another thread
            if (InvokeRequired) {
                // Queues the call on the dispatcher thread and returns; the queued call then runs
                // the branch below.
                BeginInvoke(new Action(CheckForNewCameras), null);
                return;
            }

            var cameras = Cameras();
            ConnectedCamerasChanged(cameras);
        }

        private void HandleProsilicaConnected(VideoSource vs) {
            CheckForNewCameras();
        }

        private void HandleProsilicaDisconnected(VideoSource vs) {
            CheckForNewCameras();
        }

        #endregion

        #endregion
        /// <summary>
        /// Builds a fresh list on each call, in this order: DirectShow, Prosilica, PointGrey, uEye,
        /// Ximea. Unlike CheckForNewCameras, it does not move itself onto the dispatcher thread.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<VideoSource> Cameras() {
            var allCameras = new List<VideoSource>();

            var directshowCameras = _dsVideoSources.Cameras;
            if (directshowCameras != null) {
                allCameras.AddRange(directshowCameras);
            }

            // Prosilica and Ximea refresh their lists only when Update is called here. The other
            // services supply their current Cameras value as it stands.
            _prosilicaVideoSources.Update();
            var prosilicaCameras = _prosilicaVideoSources.Cameras;
            if (prosilicaCameras != null) {
                allCameras.AddRange(prosilicaCameras);
            }

            var pointGreyCameras = _pointGreyVideoSources.Cameras;
            if (pointGreyCameras != null) {
                allCameras.AddRange(pointGreyCameras);
            }

            var uEyeCameras = _uEyeVideoSources.Cameras;
            if (uEyeCameras != null) {
                allCameras.AddRange(uEyeCameras);
            }

            _ximeaVideoSources.Update();
            var ximeaCameras = _ximeaVideoSources.Cameras;
            if (ximeaCameras != null) {
                allCameras.AddRange(ximeaCameras);
            }
            // Null entries are dropped. For example, two DirectShow cameras, a null Prosilica list
            // and a PointGrey list of one camera plus one null give a result of three.
            return new System.Collections.ObjectModel.ReadOnlyCollection<VideoSource>(allCameras.Where(a => a != null).ToList());
        }
        /// <summary>
        /// A null source, or any type other than FireWire, Filter or UEye, returns without changes.
        /// deepUpdate affects only the Filter case.
        /// </summary>
        public void UpdateVideoSourceDetails(VideoSource videoSource, bool deepUpdate = false) {
            if (videoSource == null) {
                return;
            }

            switch (videoSource.Type) {
                case VideoSourceType.FireWire:
                    // FireWire and Filter sources are updated through static methods, so they do
                    // not depend on _dsVideoSources having been created.
                    DSVideoSourceConnectivityService.UpdateVideoSourceDetailsDV((VideoSourceDirectShow)videoSource);
                    break;
                case VideoSourceType.Filter:
                    DSVideoSourceConnectivityService.UpdateVideoSourceDetailsDS((VideoSourceDirectShow)videoSource, deepUpdate);
                    break;
                case VideoSourceType.UEye:
                    _uEyeVideoSources.UpdateVideoSource((VideoSourceUEye)videoSource);
                    break;
            }
        }
    }
}
