/*
 * Builds a DirectShow graph whose source is either a capture device or a media file, on top of the
 * DSGraph lifecycle hooks. The device constructor keeps an IVideoSource and leaves SourceFileName
 * null, and the file constructor does the reverse. DSGraph calls customGraphCreation from
 * createGraph, customGraphRendering from renderGraph, customGraphDerendering from derenderGraph
 * and customGraphDestruction from destroyGraph, and each override here calls its base first.
 * DeviceLost graph events toggle a flag that raises DeviceLost or DeviceFoundAgain and blocks
 * rendering while the device is gone. The stream-config helpers read or write one field of a pin's
 * format block through reflection while the graph is derendered.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.Utils;
using DirectX.Capture;
using TelnoRen.Utilities.Threads.DelegateQueue;
using TelnoRen.Video.DirectShow.Error;
using TelnoRen.Video.DirectShow.GraphClasses;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow
{
    public class DSGraphSourceFilter : DSGraph, IGraphCaptureDevice, IVideoMediaType
    {
        /// <summary>
        /// Device this graph captures from; null when a file is played. It is set once, in the
        /// constructor.
        /// </summary>
        protected readonly IVideoSource _videoSource;

        /// <summary>
        /// True between one DeviceLost notification and the next; while true, customGraphRendering
        /// refuses to render.
        /// </summary>
        protected bool _hasLostDevice;

        private Action<IVideoSource> eventDeviceLost;

        private Action<IVideoSource> eventDeviceFoundAgain;

        /// <summary>
        /// Source filter in the graph, bound from the device moniker or created by AddSourceFilter
        /// for a file; it is released in customGraphDestruction.
        /// </summary>
        protected IBaseFilter _cVideoSourceFilter;

        #region Events

        public event Action<IVideoSource> DeviceLost
        {
            add { eventDeviceLost += value; }
            remove { eventDeviceLost -= value; }
        }

        public event Action<IVideoSource> DeviceFoundAgain
        {
            add { eventDeviceFoundAgain += value; }
            remove { eventDeviceFoundAgain -= value; }
        }

        #endregion

        #region Properties

        public IVideoSource VideoSource
        {
            get
            {
                return _videoSource;
            }
        }

        /// <summary>
        /// Path of the file to play; null in device mode. Creation and rendering test it together
        /// with _videoSource to choose the source mode.
        /// </summary>
        public string SourceFileName
        {
            get; 
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a file-playback graph; a null path throws ArgumentException.
        /// </summary>
        public DSGraphSourceFilter(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, string sourceFile)
            : base(comOwner, windowMessageHandler)
        {
            if (sourceFile == null)
                throw new ArgumentException("The sourceFile parameter must be valid.\n");

            _videoSource = null;
            SourceFileName = sourceFile;
        }

        /// <summary>
        /// Creates a device-capture graph; a null source throws ArgumentException.
        /// </summary>
        public DSGraphSourceFilter(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IVideoSource sourceFilter)
            : base(comOwner, windowMessageHandler)
        {
            if (sourceFilter == null)
                throw new ArgumentException("The _videoSource parameter must be valid.\n");

            _videoSource = sourceFilter;
            SourceFileName = null;
        }

        #endregion

        /// <summary>
        /// The event parameters are not inspected, so DeviceLost codes are treated as alternating:
        /// the first raises DeviceLost and sets _hasLostDevice, the next raises DeviceFoundAgain
        /// and clears it, and so on.
        /// </summary>
        protected override void customHandleGraphEvent(EventCode ec)
        {
            base.customHandleGraphEvent(ec);

            switch ((int)ec)
            {
                case (int)EventCode.DeviceLost:
                    if (!_hasLostDevice)
                    {
                        if (eventDeviceLost != null)
                            eventDeviceLost(_videoSource);

                        _hasLostDevice = true;
                    }
                    else
                    {
                        if (eventDeviceFoundAgain != null)
                            eventDeviceFoundAgain(_videoSource);

                        _hasLostDevice = false;
                    }
                    break;
            }
        }

        #region Graph Construction/Destruction

        /// <summary>
        /// In device mode, binds the device's moniker string to a filter object and wraps any
        /// failure in a DirectShowException with VIDEO_DEVICE_OBJECT_NOT_CREATED. Having both a
        /// file and a device throws. File mode does nothing here, because its source filter is
        /// created during rendering.
        /// </summary>
        protected override bool customGraphCreation()
        {
            bool success = base.customGraphCreation();

            if ((_videoSource != null) && (SourceFileName == null))
            {
                try
                {
                    _cVideoSourceFilter =
                        (IBaseFilter)Marshal.BindToMoniker(_videoSource.Filter.MonikerString);
                }
                catch (Exception e)
                {
                    throw new DirectShowException(VideoErrorEnum.VIDEO_DEVICE_OBJECT_NOT_CREATED, e);
                }
            }
            else if ((SourceFileName != null) && (_videoSource != null))
            {
                throw new Exception("Can not capture from both file and device.");
            }
            return success;
        }

        /// <summary>
        /// Returning false while the device is lost leaves graphRendered false, so Run and RunAt
        /// return false until the device is found again. Device mode binds the moniker again and
        /// adds the filter as "Video Source". File mode lets AddSourceFilter choose a source filter
        /// for the file and returns it in _cVideoSourceFilter. Exceptions thrown here are logged by
        /// renderGraph instead of reaching its caller.
        /// </summary>
        protected override bool customGraphRendering()
        {
            base.customGraphRendering();

            if(_hasLostDevice)
                return false;

            int hr;

            if ((_videoSource != null) && (SourceFileName == null))
            {
                _cVideoSourceFilter =
                    (IBaseFilter)Marshal.BindToMoniker(_videoSource.Filter.MonikerString);

                if (_cVideoSourceFilter != null)
                {
                    hr = _cGraphBuilder.AddFilter(_cVideoSourceFilter, "Video Source");
                    if (hr < 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }
                }
            }
            else if ((SourceFileName != null) && (_videoSource == null))
            {
                hr = _cGraphBuilder.AddSourceFilter(SourceFileName, "Video File Source", out _cVideoSourceFilter);
                DsError.ThrowExceptionForHR(hr);
            }

            return true;
        }

        /// <summary>
        /// Called from derenderGraph after the filters are removed from the graph, but before
        /// customGraphDestruction releases _cVideoSourceFilter.
        /// </summary>
        protected override bool customGraphDerendering()
        {
            bool success = base.customGraphDerendering();

            // AMMediaType points to memory in the filter(s). Free it before the filter is gone...
            if (VideoSourceAMMediaType != null)
                DsUtils.FreeAMMediaType(VideoSourceAMMediaType);

            return success;
        }

        /// <summary>
        /// ReleaseComObject also nulls the field, so the next build binds or creates a new source
        /// filter.
        /// </summary>
        protected override bool customGraphDestruction()
        {
            bool success = base.customGraphDestruction();
            ReleaseComObject(ref _cVideoSourceFilter);
            return success;
        }

        #endregion

        /// <summary>
        /// Reads one public field, by name, of the format block that streamConfig reports. The
        /// graph must not be running (assertStopped throws) and is derendered first, then rendered
        /// again. Other format types and unknown names throw NotSupportedException. Example:
        /// "AvgTimePerFrame" on a VideoInfo format returns the frame duration in 100 ns units as a
        /// boxed long. If any step throws, renderGraph is not reached and the graph stays
        /// derendered.
        /// </summary>
        protected object getStreamConfigSetting(IAMStreamConfig streamConfig, string fieldName)
        {
            if (streamConfig == null)
            {
                throw new NotSupportedException();
            }

            assertStopped();
            derenderGraph();

            object returnValue;

            AMMediaType mediaType = new AMMediaType();
            try
            {
                int hr = streamConfig.GetFormat(out mediaType);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                object formatStruct;

                if (mediaType.formatType == FormatType.WaveEx)
                {
                    formatStruct = new WaveFormatEx();
                }
                else if (mediaType.formatType == FormatType.VideoInfo)
                {
                    formatStruct = new VideoInfoHeader();
                }
                else if (mediaType.formatType == FormatType.VideoInfo2)
                {
                    formatStruct = new VideoInfoHeader2();
                }
                else
                {
                    throw new NotSupportedException("This device does not support a recognized format block.");
                }

                Marshal.PtrToStructure(mediaType.formatPtr, formatStruct);

                Type structType = formatStruct.GetType();
                FieldInfo fieldInfo = structType.GetField(fieldName);
                if (fieldInfo == null)
                {
                    throw new NotSupportedException("Unable to find the member '" + fieldName +
                                                    "' in the format block.");
                }

                returnValue = fieldInfo.GetValue(formatStruct);
            }
            finally
            {
                DsUtils.FreeAMMediaType(mediaType);
            }

            renderGraph();

            return returnValue;
        }

        /// <summary>
        /// Writes one field and applies it with SetFormat. It uses the same stop, derender and
        /// rerender sequence and the same format-type choice as getStreamConfigSetting. The edited
        /// struct is marshalled back over the buffer from GetFormat before SetFormat is called.
        /// </summary>
        protected object setStreamConfigSetting(IAMStreamConfig streamConfig, string fieldName, object newValue)
        {
            if (streamConfig == null)
            {
                throw new NotSupportedException();
            }

            assertStopped();
            derenderGraph();

            object returnValue = null;

            AMMediaType mediaType = new AMMediaType();
            try
            {
                int hr = streamConfig.GetFormat(out mediaType);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                object formatStruct;

                if (mediaType.formatType == FormatType.WaveEx)
                {
                    formatStruct = new WaveFormatEx();
                }
                else if (mediaType.formatType == FormatType.VideoInfo)
                {
                    formatStruct = new VideoInfoHeader();
                }
                else if (mediaType.formatType == FormatType.VideoInfo2)
                {
                    formatStruct = new VideoInfoHeader2();
                }
                else
                {
                    throw new NotSupportedException("This device does not support a recognized format block.");
                }

                Marshal.PtrToStructure(mediaType.formatPtr, formatStruct);

                Type structType = formatStruct.GetType();
                FieldInfo fieldInfo = structType.GetField(fieldName);
                if (fieldInfo == null)
                {
                    throw new NotSupportedException("Unable to find the member '" + fieldName +
                                                    "' in the format block.");
                }

                // newValue must be assignable to the field's type, for example a long for
                // AvgTimePerFrame, or SetValue throws ArgumentException.
                fieldInfo.SetValue(formatStruct, newValue);

                Marshal.StructureToPtr(formatStruct, mediaType.formatPtr, false);
                hr = streamConfig.SetFormat(mediaType);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            finally
            {
                DsUtils.FreeAMMediaType(mediaType);
            }

            renderGraph();

            return returnValue;
        }

        /// <summary>
        /// Position through the graph's IMediaSeeking; it reads 0 when no graph exists.
        /// </summary>
        public long CurrentPosition
        {
            get
            {
                long currentPostion = 0;
                if (_cGraphBuilder != null)
                {
                    IMediaSeeking poMediaSeek = (IMediaSeeking)_cGraphBuilder;
                    poMediaSeek.GetCurrentPosition(out currentPostion);
                }
                return currentPostion;
            }
            set
            {
                // Negative values and a missing graph are ignored. Only the start moves, because
                // NoPositioning keeps the stop position. Example: 5 s is 50,000,000. A failing
                // HRESULT throws.
                if ((_cGraphBuilder != null) && (value >= 0))
                {
                    // 100-NanoSecond Units
                    IMediaSeeking poMediaSeek = (IMediaSeeking)_cGraphBuilder;
                    int hr = poMediaSeek.SetPositions(value, AMSeekingSeekingFlags.AbsolutePositioning, null,
                                                              AMSeekingSeekingFlags.NoPositioning);
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
        }

        #region AmpVideoMediaType Access methods

        public AMMediaType VideoSourceAMMediaType { get; set; }

        #endregion

        #region IGraphCaptureDevice Accessors

        /// <summary>
        /// Reads _videoSource, which only the device constructor sets.
        /// </summary>
        public Filter VideoDevice
        {
            get
            {
                return _videoSource.Filter;
            }
        }

        #endregion
    }
}
