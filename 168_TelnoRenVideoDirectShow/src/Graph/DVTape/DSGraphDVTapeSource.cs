/*
 * Builds and drives a capture graph for a DV tape device. CustomGraphCreation picks up the source
 * filter's external-device, transport and timecode interfaces and creates an infinite tee.
 * CustomGraphRendering renders the source into that tee and connects every video renderer to the
 * tee's output. The public transport, seek, mode, state and timecode members then talk to the
 * device through the interfaces found at creation. Before creation runs, or when the filter lacks
 * an interface, most of these members quietly do nothing or return a default.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph.DVTape
{
    /// DV capture
    public class DSGraphDVTapeSource : DSGraphSourceFilter
    {
        // Filter needed to trick MC.  Sigh.
        private IBaseFilter _cTeeFilter;

        /// <summary>
        /// Upper bound for a raw device command payload, in bytes.
        /// </summary>
        private const int RAW_AVC_MAX_PAYLOAD = 512;

        /// <summary>
        /// Capability value that DVMode compares against to report playback; every other value
        /// counts as record.
        /// </summary>
        private const int DEVICE_MODE_PLAYBACK = 4998;

        /// <summary>
        /// Flags value stamped on the TimeCodeSample before it is passed to the timecode reader in
        /// DVGetTime.
        /// </summary>
        private const int TIMECODE_SAMPLE_FLAGS = 4121;

        /// <summary>
        /// These three are filled in by CustomGraphCreation from the same source filter, and each
        /// one is null when the filter does not expose that interface.
        /// </summary>
        private IAMExtDevice _dvDevice;
        private IAMExtTransportPrinotro _transport;
        private IAMTimecodeReader _timecode;

        public DSGraphDVTapeSource(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, VideoSourceDirectShow sourceFilter, IDirectshowClock clock) : base(comOwner, windowMessageHandler, sourceFilter)
        {
            // Clock is set here and cleared again in CustomDispose after the base disposal has
            // run.
            Clock = clock;
        }

        protected override void CustomDispose()
        {
            base.CustomDispose();
            Clock = null;
        }

        public TimeSpan TapeDuration
        {
            // Always zero, because no value is read from the tape.
            get { return (TimeSpan.Zero); }
        }

        public void DVPlay()
        {
            Log.Video.Debug("DV play");
            // Every transport method checks for null the same way, so calling one before graph
            // creation is a no-op, and the HRESULT returned by put_Mode is not checked.
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.Play);
            }
        }

        public void DVPause()
        {
            Log.Video.Debug("DV pause");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.Freeze);
            }
        }

        public void DVStop()
        {
            Log.Video.Debug("DV stop");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.Stop);
            }
        }

        public void DVPlayFastForward()
        {
            Log.Video.Debug("DV play fast forward");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.PlayFastestFwd);
            }
        }

        public void DVFastForward()
        {
            Log.Video.Debug("DV fast forward");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.FF);
            }
        }

        public void DVPlayFastRewind()
        {
            Log.Video.Debug("DV play fast rewind");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.PlayFastestRev);
            }
        }

        public void DVFastRewind()
        {
            Log.Video.Debug("DV fast rewind");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.RewFastest);
            }
        }

        protected override void CustomHandleGraphEvent(EventCode ec, IntPtr param1, IntPtr param2)
        {
            // The base handler runs first, and this override only adds a debug log of the event
            // code.
            base.CustomHandleGraphEvent(ec, param1, param2);
            Log.Video.Debug("DV graph: " + ec);
        }

        public bool DVSeek(TimeSpan pos)
        {
            Log.Video.Debug("DV seek to position: " + pos);

            byte[] seek =
            {
                0x00,
                0x20,
                0x52,
                0x20,
                0xFF,
                0xFF,
                0xFF,
                0xFF
            };

            // Only hours, minutes and whole seconds are used, so any fractional part of pos is
            // dropped.
            int h = pos.Hours;
            int m = pos.Minutes;
            int s = pos.Seconds;

            // Worked example: pos 0:00:02 with MaxFrameRate 25 gives ((2)*25 + 25)*36 = 75*36 =
            // 2700 = 0x000A8C.
            ulong t = (ulong)((((h * 3600) + (m * 60) + s) * 25 + MaxFrameRate) * 36);
            // The low three bytes of t go into bytes 4 to 6, least significant first, so 2700
            // becomes 0x8C, 0x0A, 0x00. Byte 7 keeps its initial value.
            seek[4] = (byte)(t & 0xFF);
            seek[5] = (byte)((t & 0xFF00) >> 8);
            seek[6] = (byte)((t & 0xFF0000) >> 16);

            // When there is no transport, nothing is sent and the method still returns true.
            if (_transport != null)
            {
                try
                {
                    // Tells the call that the command buffer is 8 bytes long, which is the length
                    // of seek.
                    int vallen = 8;
                    // The seek array goes to the device as a raw external-device command through
                    // the transport's basic-parameter call.
                    int hr = _transport.GetTransportBasicParameters(ExtTransportParameters.RawExtDevCmd, ref vallen, ref seek);
                    Log.Video.Debug("DVSeek failed: " + DsError.GetErrorText(hr));
                    // A failure HRESULT throws here, and the catch turns that into a false return.
                    DsError.ThrowExceptionForHR(hr);
                    DsError.ThrowExceptionForHR(hr);
                }
                catch (Exception e)
                {
                    Log.Video.Debug("DVSeek failed. " + e);
                    return (false);
                }
            }

            return (true);
        }

        public DVStateEnum DVMode
        {
            get
            {
                ExtDeviceCaps iValue;
                double dbl;
                if (_dvDevice != null)
                {
                    // Asks the device for its DeviceType capability, and only the integer value is
                    // inspected. The HRESULT of this call is not checked.
                    _dvDevice.GetCapability(ExtDeviceCaps.DeviceType, out iValue, out dbl);
                    if ((int)iValue == DEVICE_MODE_PLAYBACK)
                    {
                        Log.Video.Debug("Device is in playback mode.");
                        return (DVStateEnum.Play);
                    }
                    else
                    {
                        Log.Video.Debug("Device is in record mode.");
                        return (DVStateEnum.Record);
                    }
                }
                else
                {
                    // Other is returned only when the source filter exposed no IAMExtDevice.
                    return (DVStateEnum.Other);
                }
            }
        }

        public PlaybackState State
        {
            get
            {
                ExtTransportModes pMode;
                // Reads the current transport mode and maps it with ModeToPlaybackState.
                _transport.get_Mode(out pMode);   
                return ModeToPlaybackState(pMode);
            }
        }

        // / Convert an (this) ExtTransportModes to a PlaybackState
        private static PlaybackState ModeToPlaybackState(ExtTransportModes mode)
        {
            // Each mode that DVPlay, DVPause, DVStop and the fast wind methods set maps to one
            // PlaybackState here, and any other mode the device reports throws.
            switch (mode)
            {
                case ExtTransportModes.Play:
                    return (PlaybackState.Playing);
                case ExtTransportModes.PlayFastestFwd:
                    return (PlaybackState.PlayFastForwarding);
                case ExtTransportModes.PlayFastestRev:
                    return (PlaybackState.PlayFastRewinding);
                case ExtTransportModes.FF:
                    return (PlaybackState.FastForwarding);
                case ExtTransportModes.RewFastest:
                    return (PlaybackState.FastRewinding);
                case ExtTransportModes.Freeze:
                    return (PlaybackState.Paused);
                case ExtTransportModes.Stop:
                    return (PlaybackState.Stopped);
                default:
                    throw new NotSupportedException(
                        "Unknown mode. Can't return a PlaybackState.");
            }
        }

        /// <summary>
        /// Returns the tape timecode as a TimeSpan, or TimeSpan.Zero if the source filter has no
        /// timecode reader, the reader reports a failure HRESULT or the decode throws.
        /// </summary>
        public TimeSpan DVGetTime()
        {
            TimeCodeSample tc = new TimeCodeSample();
            // tc is overwritten by the out parameter of GetTimecode, so these presets only matter
            // if the reader reads them.
            tc.timecode.dwFrames = 0;

            tc.dwFlags = TIMECODE_SAMPLE_FLAGS;
            if (_timecode == null)
            {
                return (TimeSpan.Zero);
            }
            // A failure HRESULT is turned into an exception inside the try, which makes the method
            // return zero.
            int hr = _timecode.GetTimecode(out tc);
            try
            {
                DsError.ThrowExceptionForHR(hr);

                // dwFrames holds hours, minutes, seconds and frames as two BCD digits each, from
                // the high byte down to the low byte.
                int timecode = tc.timecode.dwFrames;
                // Worked example: dwFrames 0x01234512 decodes as hours 01, minutes 23, seconds 45
                // and frames 12.
                int ihours = (int)(((timecode & 0x0F000000) >> 24) + 10 * ((timecode & 0xF0000000) >> 28));
                int iminutes = ((timecode & 0x000F0000) >> 16) + 10 * ((timecode & 0x00F00000) >> 20);
                int iseconds = ((timecode & 0x00000F00) >> 8) + 10 * ((timecode & 0x0000F000) >> 12);
                int iframes = ((timecode & 0x0000000F)) + 10 * ((timecode & 0x000000F0) >> 4);

                int fms = 0;
                // Frames become milliseconds only when a frame rate is known. At 25 fps, 12 frames
                // gives 1000*12/25 = 480 ms. A rate of 0 leaves 0 ms.
                if (MaxFrameRate > 0.0)
                {
                    fms = (int)(1000f * iframes / MaxFrameRate);
                }

                // The days argument is 0. Out-of-range BCD digits still produce a TimeSpan,
                // because the constructor only adds the parts together.
                TimeSpan ts = new TimeSpan(0, ihours, iminutes, iseconds, fms);
                return (ts);
            }
            catch (Exception e)
            {
                Log.Video.Debug("GetTimeCode() failed. " + e);
                return (TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The "as" casts give null when the source filter lacks an interface. The transport and
        /// mode members and DVGetTime check for that, but State does not.
        /// </summary>
        protected override void CustomGraphCreation()
        {
            // The tee is only created here. It joins the graph later in CustomGraphRendering.
            _cTeeFilter = new InfTee() as IBaseFilter;
            _dvDevice = CVideoSourceFilter as IAMExtDevice;
            _transport = CVideoSourceFilter as IAMExtTransportPrinotro; 
            _timecode = CVideoSourceFilter as IAMTimecodeReader;
        }

        protected override void CustomGraphDestruction()
        {
            // The base destruction runs before the tee is released.
            base.CustomGraphDestruction();

            ComUtils.ReleaseComObject(ref _cTeeFilter);
        }

        protected override void CustomGraphRendering()
        {
            // Order matters: the base builds the graph, the tee is added, the source is rendered
            // into the tee, and only then can renderers connect to the tee.
            base.CustomGraphRendering();

            int hr = DSUtilities.AddFilter(CGraphBuilder, _cTeeFilter);
            DsError.ThrowExceptionForHR(hr);

            // This should connect all of the DV audio / video
            hr = CCaptureGraphBuilder2.RenderStream(null, null, CVideoSourceFilter, null, _cTeeFilter);

            if (hr < 0)
            {
                throw new Exception("Could not connect to video source, is it already in use?");
            }

            // The lock is held for the whole loop, so other code that locks VideoRenderers cannot
            // change the collection partway through the renderer setup.
            lock (VideoRenderers)
            {
                foreach (IVideoRendererDS renderer in VideoRenderers)
                {
                    renderer.Create(CGraphBuilder);
                    renderer.Add(CGraphBuilder);
                    // Each renderer is connected from the tee at output index 0.
                    renderer.Connect(CCaptureGraphBuilder2, _cTeeFilter, 0);
                }
            }
        }

        protected override void CustomGraphDerendering()
        {
            // Derendering only disconnects the renderers. The tee and the source connection are
            // left in place.
            lock (VideoRenderers)
            {
                foreach (IVideoRendererDS renderer in VideoRenderers)
                {
                    renderer.Disconnect();
                }
            }
        }

        // Alternate interface for ExtTransport that will coerce MC into letting GraphEdit do transport control.
        [ComImport, Guid("A03CD5F0-3045-11cf-8C44-00AA006B6814"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity]
        public interface IAMExtTransportPrinotro
        {
            [PreserveSig]
            int GetCapability([In] ExtTransportCaps Capability, out int pValue, out double pdblValue);

            [PreserveSig]
            int put_MediaState([In] ExtTransportMediaStates State);

            [PreserveSig]
            int get_MediaState(out ExtTransportMediaStates pState);

            [PreserveSig]
            int put_LocalControl([In] int State);

            [PreserveSig]
            int get_LocalControl(out int pState);

            [PreserveSig]
            int GetStatus([In] ExtTransportStatus StatusItem, out int pValue);

            /// <summary>
            /// ppszData is marshalled as a byte array in both directions. DVSeek uses it to pass an
            /// 8-byte raw command, with pValue giving the length.
            /// </summary>
            [PreserveSig]
            int GetTransportBasicParameters([In] ExtTransportParameters Param, [In, Out] ref int pValue, [In, Out] ref byte[] ppszData);

            [PreserveSig]
            int SetTransportBasicParameters([In] ExtTransportParameters Param, [In] int Value, [In,
                 MarshalAs(UnmanagedType.LPWStr)] string pszData);

            [PreserveSig]
            int GetTransportVideoParameters([In] ExtTransportParameters Param, out int pValue);

            [PreserveSig]
            int SetTransportVideoParameters([In] ExtTransportParameters Param, [In] int Value);

            [PreserveSig]
            int GetTransportAudioParameters([In] ExtTransportParameters Param, out int pValue);

            [PreserveSig]
            int SetTransportAudioParameters([In] ExtTransportParameters Param, [In]
                ExtTransportAudio Value);

            [PreserveSig]
            int put_Mode([In] ExtTransportModes Mode);

            [PreserveSig]
            int get_Mode(out ExtTransportModes pMode);

            [PreserveSig]
            int put_Rate([In] double dblRate);

            [PreserveSig]
            int get_Rate(out double pdblRate);

            [PreserveSig]
            int GetChase(out int pEnabled, out int pOffset, out IntPtr phEvent);

            [PreserveSig]
            int SetChase([In] int Enable, [In] int Offset, [In] IntPtr hEvent);

            [PreserveSig]
            int GetBump(out int pSpeed, out int pDuration);

            [PreserveSig]
            int SetBump([In] int Speed, [In] int Duration);

            [PreserveSig]
            int get_AntiClogControl(out int pEnabled);

            [PreserveSig]
            int put_AntiClogControl([In] int Enable);

            [PreserveSig]
            int GetEditPropertySet([In] int EditID, out ExtTransportEdit pState);

            [PreserveSig]
            int SetEditPropertySet([In, Out] ref int pEditID, [In] ExtTransportEdit State);

            [PreserveSig]
            int GetEditProperty([In] int EditID, [In] ExtTransportEdit Param, out int pValue);

            [PreserveSig]
            int SetEditProperty([In] int EditID, [In] ExtTransportEdit Param, [In] int Value);

            [PreserveSig]
            int get_EditStart(out int pValue);

            [PreserveSig]
            int put_EditStart([In] int Value);
        }
    }
}
