/*
 * Controls a DV tape device that acts as the video source of a DirectShow graph, and sends its
 * video through an infinite tee to any number of renderers. customGraphCreation creates the tee
 * and queries the source filter for its device, transport and timecode interfaces.
 * customGraphRendering connects the source to the tee, reads the frame rate from the capture pin's
 * media type and connects the renderers; the derendering and destruction overrides undo these
 * steps. The transport commands, the seek and the timecode read all go through the interfaces
 * found at creation, so before creation, or when the source lacks an interface, most of them do
 * nothing or return defaults. FrameRate is set during rendering and is shared by DVSeek and
 * DVGetTime.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using DirectShowLib;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Common;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.DirectShow.VideoRenderers;
using TelnoRen.Video.Interfaces;
using TimeSpan = System.TimeSpan;

namespace TelnoRen.Video.DirectShow.GraphClasses
{
    public class DSGraphDVTapeSource : DSGraphSourceFilter
    {
        private const int RAW_AVC_MAX_PAYLOAD = 512;

        /// <summary>
        /// Transport modes cast from raw integers. The DV commands pass them to put_Mode, and
        /// ModeToPlaybackState matches them back by exact value, so a device that reports any other
        /// mode makes State throw.
        /// </summary>
        private const ExtTransportModes TransportModePause = (ExtTransportModes)4298;
        private const ExtTransportModes TransportModeFastForward = (ExtTransportModes)4300;
        private const ExtTransportModes TransportModePlayFastForward = (ExtTransportModes)5029;
        private const ExtTransportModes TransportModePlayFastRewind = (ExtTransportModes)5031;
        private const ExtTransportModes TransportModeFastRewind = (ExtTransportModes)5034;
        /// <summary>
        /// Parameter id that DVSeek hands to GetTransportBasicParameters together with its raw byte
        /// buffer.
        /// </summary>
        private const ExtTransportParameters RawExtDevCmd = (ExtTransportParameters)5016;
        /// <summary>
        /// Capability id queried in DVMode, whose returned value is compared against 4998.
        /// </summary>
        private const ExtDeviceCaps DeviceTypeCapability = (ExtDeviceCaps)4103;

        private IBaseFilter _cTeeFilter;
        private IAMExtDevice _dvDevice;
        /// <summary>
        /// Typed as the interface declared below rather than DirectShowLib's IAMExtTransport, so
        /// that GetTransportBasicParameters can take a byte array by reference; null when the
        /// source filter does not implement it.
        /// </summary>
        private DSGraphDVTapeSource.IAMExtTransportPrinotro _transport;
        private IAMTimecodeReader _timecode;

        public DSGraphDVTapeSource(ISynchronizeInvoke comOwner,
                                   IWindowMessageHandler windowMessageHandler,
                                   IVideoSource sourceFilter, IReferenceClock clock)
            : base(comOwner, windowMessageHandler, sourceFilter)
        {
            // Stored in the base class's graph clock field after the base constructor has run;
            // customDispose sets it back to null after the base dispose.
            _cGraphClock = clock;
        }

        protected override bool customDispose()
        {
            bool rv = base.customDispose();
            _cGraphClock = null;
            return rv;
        }

        /// <summary>
        /// Always zero; no tape length is read from the device.
        /// </summary>
        public TimeSpan TapeDuration
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>
        /// Frames per second, taken from the capture pin's AvgTimePerFrame in customGraphRendering;
        /// it stays 0 until then, which makes DVGetTime drop the frame part.
        /// </summary>
        public double FrameRate { get; private set; }

        /// <summary>
        /// Each DV command below sets one transport mode and ignores the HRESULT from put_Mode;
        /// when the source filter has no transport interface the call is only logged.
        /// </summary>
        public void DVPlay()
        {
            Log.Debug("DV play");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.Play);
            }
        }

        public void DVPause()
        {
            Log.Debug("DV pause");
            if (_transport != null)
            {
                _transport.put_Mode(TransportModePause);
            }
        }

        public void DVStop()
        {
            Log.Debug("DV stop");
            if (_transport != null)
            {
                _transport.put_Mode(ExtTransportModes.Stop);
            }
        }

        public void DVPlayFastForward()
        {
            Log.Debug("DV play fast forward");
            if (_transport != null)
            {
                _transport.put_Mode(TransportModePlayFastForward);
            }
        }

        public void DVFastForward()
        {
            Log.Debug("DV fast forward");
            if (_transport != null)
            {
                _transport.put_Mode(TransportModeFastForward);
            }
        }

        public void DVPlayFastRewind()
        {
            Log.Debug("DV play fast rewind");
            if (_transport != null)
            {
                _transport.put_Mode(TransportModePlayFastRewind);
            }
        }

        public void DVFastRewind()
        {
            Log.Debug("DV fast rewind");
            if (_transport != null)
            {
                _transport.put_Mode(TransportModeFastRewind);
            }
        }

        protected override void customHandleGraphEvent(EventCode ec)
        {
            base.customHandleGraphEvent(ec);
            Log.Debug("DV graph: " + ec);
        }

        //
        // This method originally from: http://support.microsoft.com/kb/927849
        // but it doesn't actually work with Sony HD1500s, so it's changed.
        //
        public bool DVSeek(TimeSpan pos)
        {
            // Only Hours, Minutes and Seconds of pos are used, so days and the sub-second part are
            // dropped; a span of 1 day 2 hours seeks as 2 hours.
            Log.Debug("DV seek to position: " + pos);
            // This is the structure which we need to describe the
            // transport block to the AMExtTransport control. I've laid out
            // the fields. The comments identify the field by a shorthand name
            // (in brackets, the AMExtTransport name), the size of the field
            // (in bytes), the offset of the field into our buffer (you'll pass
            // this buffer to GetTransportBasicParameters) and a description.
            //
            // We'll initialize most fields as we go along in this code.
            byte[] buffer = new byte[] {
		        0x00,0x20,0x52,0x20,                // [Size/4 Id TBP_TCR] 4 bytes at  struct offset 0
		        0xFF,0xFF,0xFF,0xFF,                // [Addr_Mode MSB/LSB TBP_TCR] 4 bytes at struct offset 4
		    };

            // build up timecode storage
            int hours = pos.Hours;
            int minutes = pos.Minutes;
            int seconds = pos.Seconds;

            // The sum is computed in double because FrameRate is a double, then truncated: for pos
            // 0:01:02 and FrameRate 25, ((60 + 2) * 25 + 25) * 36 = 1575 * 36 = 56700, which is
            // 0xDD7C.
            UInt64 ui64TimeCode = (UInt64)((((hours * 3600) + (minutes * 60) + seconds) * 25/*fps*/ + FrameRate) * 36/*R2*/);

            // set time code
            buffer[4] = (byte)((ui64TimeCode) & 0xFF);
            // The low three bytes are stored least significant first, so 56700 gives buffer[4] =
            // 0x7C, buffer[5] = 0xDD and buffer[6] = 0x00; buffer[7] keeps 0xFF, and any bits
            // above the third byte are lost.
            buffer[5] = (byte)((ui64TimeCode & (((UInt64)0xFF) << 8)) >> 8);
            buffer[6] = (byte)((ui64TimeCode & (((UInt64)0xFF) << 16)) >> 16);

            // Without a transport interface nothing is sent, and the method still returns true.
            if (_transport != null)
            {
                try
                {
                    // The size matches the length of the eight-byte buffer, and both are passed by
                    // reference, so the transport can write back into them.
                    int size = 8;
                    int hr = _transport.GetTransportBasicParameters(
                        RawExtDevCmd, ref size, ref buffer);
                    // Any failure, whether an error HRESULT or an exception, is logged and the
                    // method returns false.
                    Log.Debug("DVSeek failed: " + DsError.GetErrorText(hr));
                    // A negative HRESULT throws here and lands in the catch below; success codes
                    // pass both checks.
                    Marshal.ThrowExceptionForHR(hr);
                    DsError.ThrowExceptionForHR(hr);
                }
                catch (Exception e)
                {
                    Log.Debug("DVSeek failed. " + e);
                    return false;
                }
            }
            return true;
        }

        public DVStateEnum DVMode
        {
            get {
                // The result is Unknown only when the source filter exposes no IAMExtDevice. The
                // HRESULT of GetCapability is not checked, and any capability value other than
                // 4998 is reported as Record.
                if (_dvDevice != null)
                {
                    ExtDeviceCaps capability;
                    double dblValue;
                    _dvDevice.GetCapability(DeviceTypeCapability, out capability, out dblValue);
                    if ((int)capability == 4998)
                    {
                        Log.Debug("Device is in playback mode.");
                        return DVStateEnum.Playback;
                    }
                    Log.Debug("Device is in record mode.");
                    return DVStateEnum.Record;
                }
                return DVStateEnum.Unknown;
            }
            
        }

        public PlaybackState State
        {
            get
            {
                ExtTransportModes mode;
                // Unlike the DV commands, this does not check _transport, so it needs a source
                // filter that has the transport interface; it also ignores the HRESULT of
                // get_Mode.
                _transport.get_Mode(out mode);
                return ModeToPlaybackState(mode);
            }
        }

        /// <summary>
        /// Maps the seven modes this class can set back to PlaybackState; any other mode throws
        /// NotImplementedException instead of returning a default.
        /// </summary>
        private static PlaybackState ModeToPlaybackState(ExtTransportModes mode)
        {
            if (mode == ExtTransportModes.Play)
            {
                return PlaybackState.Playing;
            }
            if (mode == TransportModePlayFastForward)
            {
                return PlaybackState.PlayFastForwarding;
            }
            if (mode == TransportModePlayFastRewind)
            {
                return PlaybackState.PlayFastRewinding;
            }
            if (mode == TransportModeFastForward)
            {
                return PlaybackState.FastForwarding;
            }
            if (mode == TransportModeFastRewind)
            {
                return PlaybackState.FastRewinding;
            }
            if (mode == TransportModePause)
            {
                return PlaybackState.Paused;
            }
            if (mode == ExtTransportModes.Stop)
            {
                return PlaybackState.Stopped;
            }
            throw new NotImplementedException("Unknown mode. Can't return a PlaybackState.");
        }

        public TimeSpan DVGetTime()
        {
            TimeCodeSample t = new TimeCodeSample();
            t.timecode.dwFrames = 0;
            t.dwFlags = 4121;
            // With no timecode reader the result is zero, the same value returned when GetTimecode
            // fails, so the result alone does not tell the two cases apart.
            if (_timecode == null)
            {
                return TimeSpan.Zero;
            }
            int hr = _timecode.GetTimecode(out t);
            try
            {
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception e)
            {
                Log.Debug("GetTimeCode() failed. " + e);
                return TimeSpan.Zero;
            }
            // dwFrames holds the timecode as packed BCD, two digits per byte, from hours in the
            // top byte down to frames in the bottom one; 0x01234512 gives 1 hour, 23 minutes, 45
            // seconds and 12 frames.
            uint timecode = (uint)t.timecode.dwFrames;
            int hours = (int)((((timecode & 0xF0000000) >> 28) * 10) + ((timecode & 0x0F000000) >> 24));
            int minutes = (int)((((timecode & 0x00F00000) >> 20) * 10) + ((timecode & 0x000F0000) >> 16));
            int seconds = (int)((((timecode & 0x0000F000) >> 12) * 10) + ((timecode & 0x00000F00) >> 8));
            int frames = (int)((((timecode & 0x000000F0) >> 4) * 10) + ((timecode & 0x0000000F) >> 0));            
            // determines how to calculate milliseconds.  FrameRate is a property set above.
            int calcMilliseconds = 0;
            // With FrameRate 25, the 12 frames above become 1000 * 12 / 25 = 480 ms, giving
            // 01:23:45.480; with FrameRate at 0 the frames are dropped.
            if (FrameRate > 0)
            {
                calcMilliseconds = (int) (1000 * (float)frames / FrameRate);
            }

            return new TimeSpan(0, hours, minutes, seconds, calcMilliseconds);
        }

        protected override bool customGraphCreation()
        {
            // The base result is passed on, but the tee and the interface queries run even when it
            // is false.
            bool bSuccess = base.customGraphCreation();

            // An infinite pin tee lets the one source output feed every renderer connected in
            // customGraphRendering.
            _cTeeFilter = new InfTee() as IBaseFilter;

            // Each as cast leaves its field null when the source filter lacks that interface,
            // which turns the matching DV methods into no-ops or default results.
            _dvDevice = _cVideoSourceFilter as IAMExtDevice;
            _transport = _cVideoSourceFilter as IAMExtTransportPrinotro;
            _timecode = _cVideoSourceFilter as IAMTimecodeReader;
            return bSuccess;
        }

        protected override bool customGraphDestruction()
        {
            bool bSuccess = base.customGraphDestruction();

            ReleaseComObject(ref _cTeeFilter);
            return bSuccess;
        }

        protected override bool customGraphRendering()
        {
            // The base result is ignored; this method returns true once the tee is added and
            // connected, and false only when no tee filter exists.
            base.customGraphRendering();

            if (_cTeeFilter != null)
            {
                int hr = _cGraphBuilder.AddFilter(_cTeeFilter, "Tee Filter");
                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);

                // connect the video source filter to the tee, converting to intermediate format if required
                hr = _cCaptureGraphBuilder2.RenderStream(null, null, _cVideoSourceFilter,
                                                         null, _cTeeFilter);
                // A negative HRESULT becomes an exception whose message assumes the device is in
                // use, so the frame-rate and renderer steps never run.
                if (hr < 0)
                {
                    throw new Exception("Could not connect to video source, is it already in use?");
                }

                //
                // Store the frame rate that the source video uses.
                // Found on http://www.pcvideoediting.co.uk/thread.aspx?t_id=21551
                //
                IPin m_outputPin =
                    DsFindPin.ByCategory(_cVideoSourceFilter, PinCategory.Capture, 0);
                VideoInfoHeader vih;
                TimeSpan frameTime;
                // Without a capture pin, FrameRate keeps its previous value, which is initially 0.
                if (m_outputPin != null)
                {
                    if (VideoSourceAMMediaType != null)
                    {
                        // The previous media type's format block is freed before the field is
                        // replaced, so repeated renderings do not leak it.
                        DsUtils.FreeAMMediaType(VideoSourceAMMediaType);
                    }
                    VideoSourceAMMediaType = new AMMediaType();
                    m_outputPin.ConnectionMediaType(VideoSourceAMMediaType);

                    vih = new VideoInfoHeader();
                    Marshal.PtrToStructure(VideoSourceAMMediaType.formatPtr, vih);

                    // AvgTimePerFrame is in 100 ns units, the same as TimeSpan ticks; 400000 ticks
                    // is 0.04 s, so FrameRate becomes 1 / 0.04 = 25.
                    frameTime = new TimeSpan(vih.AvgTimePerFrame);

                    FrameRate = 1 / frameTime.TotalSeconds;
                    if (FrameRate == 0.0)
                    {
                        Log.Debug("Could not find frame rate of video source. This means any DVGetTime() calls will round to whole seconds.");
                    }
                    else
                    {
                        Log.Debug("Frame rate identified: " + FrameRate + "fps");
                    }
                }

                bool lockTaken = false;
                try
                {
                    // The renderers are created and added to the graph while holding the lock on
                    // the renderers collection, so other users of that collection do not see it
                    // half built.
                    Monitor.Enter(_videoRenderers.renderers, ref lockTaken);

                    _videoRenderers.CreateAll();

                    _videoRenderers.AddAll(_cGraphBuilder);
                 
                }
                finally
                {
                    Monitor.Exit(_videoRenderers.renderers);
                }

                // Connection happens outside the lock and only when at least one renderer exists;
                // each renderer is rendered from the tee.
                if (_videoRenderers.Count() > 0)
                {
                    _videoRenderers.ConnectAll(_cCaptureGraphBuilder2, _cTeeFilter);
                }

                return true;
            }

            return false;
        }

        protected override bool customGraphDerendering()
        {
            bool bSuccess = base.customGraphDerendering();

            bool lockTaken = false;
            try
            {
                // Cleanup runs under the same lock that was held when customGraphRendering created
                // the renderers.
                Monitor.Enter(_videoRenderers.renderers, ref lockTaken);

                _videoRenderers.Cleanup();
            }
            finally
            {
                Monitor.Exit(_videoRenderers.renderers);
            }
            
            return bSuccess;
        }

        //  For SONY DCRVX2000, see SONY_REMOTE_CNL-375_-_COMMAND_PROTOCOL_SPEC.pdf
        //
        // http://msdn2.microsoft.com/en-us/library/ms785336.aspx - IAMExtTransport::GetTransportBasicParameters - Get a few bytes from the transport.
        // http://msdn2.microsoft.com/en-us/library/ms785315.aspx - IAMExtTransport::GetTransportBasicParameters
        // http://msdn2.microsoft.com/en-us/library/ms788309.aspx - Extended Transport Control Interfaces
        // http://msdn2.microsoft.com/en-us/library/ms785322.aspx - IAMExtTransport
        [ComImport,
        Guid("a03cd5f0-3045-11cf-8c44-00aa006b6814"),
        SuppressUnmanagedCodeSecurity,
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAMExtTransportPrinotro
        {
            /// <summary>
            /// The members mirror IAMExtTransport slot for slot; a ComImport IUnknown interface is
            /// called by vtable position, so reordering or dropping a member would call the wrong
            /// method. PreserveSig makes each member return its HRESULT instead of throwing.
            /// </summary>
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
            /// Declared with a by-ref size and byte array so that DVSeek can hand the device its
            /// raw command buffer.
            /// </summary>
            [PreserveSig]
            int GetTransportBasicParameters([In] ExtTransportParameters Param, [In, Out] ref int pValue, [In, Out] ref byte[] ppszData);
            [PreserveSig]
            int SetTransportBasicParameters([In] ExtTransportParameters Param, [In] int Value, [In, MarshalAs(UnmanagedType.LPWStr)] string pszData);
            [PreserveSig]
            int GetTransportVideoParameters([In] ExtTransportParameters Param, out int pValue);
            [PreserveSig]
            int SetTransportVideoParameters([In] ExtTransportParameters Param, [In] int Value);
            [PreserveSig]
            int GetTransportAudioParameters([In] ExtTransportParameters Param, out int pValue);
            [PreserveSig]
            int SetTransportAudioParameters([In] ExtTransportParameters Param, [In] ExtTransportAudio Value);
            /// <summary>
            /// Every DV transport command goes through put_Mode, and get_Mode below feeds State.
            /// </summary>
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
