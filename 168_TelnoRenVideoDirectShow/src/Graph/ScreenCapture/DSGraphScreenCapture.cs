/*
 * Runs a DirectShow graph that records the whole monitor showing a chosen window into a Windows
 * Media file, optionally with audio from a capture device. Graph creation builds the screen source
 * filter and, when AudioInput is set, binds the audio device. Rendering adds both filters to the
 * graph, sizes the capture to the monitor and hands the filters to the WMF encoder. Derendering
 * and destruction undo these steps; each override calls its base version first. The public Start,
 * Pause and Stop calls wrap the base Run, Pause and Stop, report failures through the owner and
 * then destroy the graph. OutputFilename, FramesPerSecond, SourceWindowHandle and AudioInput are
 * read only when the graph is rendered.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectX.Capture;
using TelnoRen.Services.Logging;
using MelraLin.Utils;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.MediaLooks;
using TelnoRen.Video.DirectShow.GraphComponents.Encoder;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph.ScreenCapture
{
    public class DSGraphScreenCapture : DSGraph, IGraphScreenCapture
    {
        private IBaseFilter _cVideoSourceFilter;
        private readonly IVideoHost _owner;
        private IBaseFilter _cAudioSourceFilter;

        public DSGraphScreenCapture(IVideoHost owner, IWindowMessageHandler windowMessageHandler) : base(owner, windowMessageHandler)
        {
            _owner = owner;

            // A failed license activation is only reported to the owner; construction carries on
            // and the graph is still built.
            try
            {
                Definitions.MediaLooks.MLProtect.IntializeProtection();
            }
            catch (Exception ex)
            {
                _owner.FireError(new VideoError(new VideoExceptionDS("Exception when activating MediaLooks Screen Capture license: ", ex)));
            }
            // The encoder's WMF profile XML comes from a resource embedded in this assembly; the
            // encoder later rewrites it with the capture size and frame rate.
            VideoEncoder = new DSEncoderWMF
                               {
                                   Profile =
                                       EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(),
                                                "GraphComponents.Encoder.WMFProfiles.ScreenCapture.prx")
                               };
            CreateOwnClockIfNoClock = true;
        }

        private IDSEncoder VideoEncoder { get; set; }

        #region IGraphScreenCapture Members

        [Synchronization(SynchronizationType.Dispatcher)]
        public void StartCapture()
        {
            try
            {
                // These checks run before Run, so a missing encoder or file name is reported
                // through FireError like any other start failure, and the graph is destroyed.
                if (VideoEncoder == null || OutputFilename == null)
                {
                    throw new VideoException("Need VideoEncoder and OutputFilename");
                }

                Run();
            }
            catch (Exception exc)
            {
                _owner.FireError(new VideoError(new VideoExceptionDS("DSGraphScreenCapture.StartCapture failed", exc)));
                // Any failure, including one raised while Run builds the graph, leaves the graph
                // destroyed rather than half-built; pause and stop failures below are handled the
                // same way.
                DestroyGraph();
            }
        }

        [Synchronization(SynchronizationType.Dispatcher)]
        public void PauseCapture()
        {
            try
            {
                Pause();
            }
            catch (Exception exc)
            {
                _owner.FireError(new VideoError(new VideoExceptionDS("DSGraphScreenCapture.PauseCapture failed", exc)));
                DestroyGraph();
            }
        }

        [Synchronization(SynchronizationType.Dispatcher)]
        public void StopCapture()
        {
            try
            {
                Stop();
            }
            catch (Exception exc)
            {
                _owner.FireError(new VideoError(new VideoExceptionDS("DSGraphScreenCapture.StopCapture failed", exc)));
                DestroyGraph();
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // The position is read in seconds from IMediaPosition. It stays zero when the
                // graph is stopped, when the builder lacks that interface, or when the read
                // throws, which is logged and not rethrown. For example, a position of 12.5 gives
                // 00:00:12.5.
                double videoSize = 0;
                try
                {
                    if (GraphState != GraphStateEnum.Stopped)
                    {
                        IMediaPosition mediaPosition = CGraphBuilder as IMediaPosition;
                        if (mediaPosition != null) mediaPosition.get_CurrentPosition(out videoSize);
                    }
                }
                catch (Exception exception)
                {
                    Log.Considered.Error("DSGraphScreenCapture.Duration failed:\n" + exception);
                }
                return TimeSpan.FromSeconds(videoSize);
            }
        }

        public string OutputFilename { get; set; }

        public IntPtr SourceWindowHandle { get; set; }

        public bool PanAndZoom { get; set; }

        public bool CaptureMousePointer { get; set; }

        public int FramesPerSecond { get; set; }

        public Filter AudioInput { get; set; }

        #endregion
        protected override void CustomHandleGraphEvent(EventCode ec, IntPtr param1, IntPtr param2)
        {
            base.CustomHandleGraphEvent(ec, param1, param2);

            // The Complete event is passed to the base handling first and then stops the graph.
            if (ec == EventCode.Complete)
            {
                Stop();
            }
        }
        protected override void CustomGraphCreation()
        {
            base.CustomGraphCreation();
            _cVideoSourceFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.MLScreenCapture);
            if (AudioInput != null)
            {
                try
                {
                    // The audio device is bound from its moniker string; any failure is rethrown
                    // as an AudioSourceRendering error, so graph creation fails.
                    _cAudioSourceFilter = (IBaseFilter)Marshal.BindToMoniker(AudioInput.MonikerString);
                }
                catch (Exception exception)
                {
                    throw new VideoExceptionDS(VideoErrorEnum.AudioSourceRendering, exception);
                }
            }
        }

        protected override void CustomGraphRendering()
        {
            base.CustomGraphRendering();
            // Filters created during graph creation are added to the graph only here; the audio
            // filter is added only when both AudioInput and the bound filter exist.
            int hr = CGraphBuilder.AddFilter(_cVideoSourceFilter, "Screen Capture");
            DsError.ThrowExceptionForHR(hr);

            if (AudioInput != null && _cAudioSourceFilter != null)
            {
                hr = CGraphBuilder.AddFilter(_cAudioSourceFilter, AudioInput.Name);
                DsError.ThrowExceptionForHR(hr);
            }

            RECT rect;

            // The capture covers the monitor nearest to the source window, not the window itself.
            // If the monitor info can't be read, an empty rectangle is used and the failure is
            // only logged.
            if (SourceWindowHandle != IntPtr.Zero)
            {
                IntPtr monitor = User32.MonitorFromWindow(SourceWindowHandle, User32.MonitorFromWindowFlags.DefaultToNearest);
                var monitorInfo = new User32.MONITORINFO();
                if (User32.GetMonitorInfo(monitor, monitorInfo))
                {
                    rect = monitorInfo.rcMonitor;
                }
                else
                {
                    Log.Video.Error("DSGraphScreenCapture.CustomGraphRendering(): failed to get monitor info for source window");
                    rect = new RECT();
                }
            }
            else
            {
                // Without a window handle, rendering fails outright.
                throw new ArgumentException("No source window/handle/rectangle specified!");
            }
            // The output keeps the source size, so a 1920x1080 monitor gives a 1920x1080 output
            // and encoder frame.
            RECT outputRect = rect;

            IMLScreenCap mlScreenCapture = (IMLScreenCap)_cVideoSourceFilter;
            if (mlScreenCapture != null)
            {
                mlScreenCapture.TrackActiveWindow(false);
                mlScreenCapture.EnableBackground(true, 0);
                mlScreenCapture.MaintainAspectRatio(false, 1.6);
                mlScreenCapture.SetFrameRate(FramesPerSecond);
                mlScreenCapture.SetPanAndZoom(0, 1.0);
                mlScreenCapture.SetSourceRect(rect);
                mlScreenCapture.SetOutputSize(outputRect.Width, outputRect.Height);
                mlScreenCapture.OverlappedWindowCapture(true);
            }

            // The rectangles, file name and frame rate must be set before Render. The encoder
            // reads them when it rewrites its profile, and it throws on a new frame rate or file
            // name once it has been rendered.
            VideoEncoder.InputRect = outputRect;
            VideoEncoder.OutputRect = outputRect;
            VideoEncoder.OutputFileName = OutputFilename;
            VideoEncoder.FramesPerSecond = FramesPerSecond;
            try
            {
                // Video is always enabled; audio is enabled whenever AudioInput is set.
                VideoEncoder.Render(CGraphBuilder, CCaptureGraphBuilder2, _cVideoSourceFilter, _cAudioSourceFilter, true,
                                    AudioInput != null, 0, 0);
            }
            catch (Exception exc)
            {
                throw new VideoExceptionDS("DSGraphScreenCapture.CustomGraphRendering: Failed trying to connect source filter to video encoder", exc);
            }
        }

        protected override void CustomGraphDerendering()
        {
            base.CustomGraphDerendering();
            // Derender removes the encoder's writer filter and clears its rendered state, so the
            // next rendering can set a new frame rate and file name.
            VideoEncoder.Derender(CGraphBuilder, CCaptureGraphBuilder2, _cVideoSourceFilter, null);
        }

        protected override void CustomGraphDestruction()
        {
            base.CustomGraphDestruction();
            ComUtils.ReleaseComObject(ref _cVideoSourceFilter);
            ComUtils.ReleaseComObject(ref _cAudioSourceFilter);
            VideoEncoder.Destroy();
        }
    }
}
