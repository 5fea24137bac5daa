/*
 * Static DirectShow helpers for building and inspecting filter graphs: finding pins by direction,
 * category, index or media type; reading a pin's connected or supported media types; naming
 * filters; connecting and disconnecting pins; tearing down everything downstream of a filter; and
 * showing a filter's property pages. Pins, enumerators and media types fetched here are released
 * or freed in finally blocks, so returned wrappers are built before the native data is freed.
 * Connection helpers first try a direct pin connection and fall back to
 * ICaptureGraphBuilder2.RenderStream. The index-based helpers count pins from 1 across all of a
 * filter's pins, whatever their direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DirectShowLib;
using MediaType = DirectShowLib.MediaType;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using TelnoRen.Video.Interfaces;
using TelnoRen.Video.DirectShow;
using TelnoRen.Utilities;

using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Misc
{
    public static partial class DSUtilities
    {

        #region Properties

        /// <summary>
        /// Native OLE call that shows a modal property sheet for the given objects, with one page
        /// per CLSID in the array at lpPageClsID; DisplayPropertyPage passes one object and the
        /// page list from ISpecifyPropertyPages.
        /// </summary>
        [DllImport("olepro32.dll")]
        public extern static int OleCreatePropertyFrame(IntPtr hwndOwner, uint x, uint y, [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption, uint cObjects, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 4)] object[] lplpUnk, uint cPages, IntPtr lpPageClsID, uint lcid, uint dwReserved, IntPtr lpvReserved);
        #endregion

        /// <summary>
        /// Takes the mediums listed on the source filter's first input pin, asks the filter mapper
        /// for filters matching them, creates the first one found, adds it to the graph and lets
        /// the capture graph builder route it into the source filter.
        /// </summary>
        private static void AddAndConnectCrossbars(IGraphBuilder CGraphBuilder, ICaptureGraphBuilder2 CCaptureGraphBuilder2, IBaseFilter CVideoSourceFilter)
        {
            // The pin searched is the source filter's first input pin, despite the variable name;
            // a filter with no input pin makes the method do nothing.
            IPin CVideoOutputPin = DsFindPin.ByDirection(CVideoSourceFilter, PinDirection.Input, 0);
            if (CVideoOutputPin != null)
            {
                // Pin mediums are only reachable through IKsPin; a pin without it is skipped
                // silently.
                IKsPin CKsPin = CVideoOutputPin as IKsPin;
                IntPtr CRegPinMediumList = IntPtr.Zero;

                if (CKsPin != null)
                {
                    List<RegPinMedium> CList = new List<RegPinMedium>();
                    CKsPin.KsQueryMediums(out CRegPinMediumList);

                    // The returned block is a KSMultipleItem header followed directly by Count
                    // RegPinMedium entries; if the header were 8 bytes and each entry 24, entry 2
                    // would start at offset 8 + 2 * 24 = 56.
                    try
                    {
                        // First call to PtrToStructure just gets the count
                        KSMultipleItem CMItem = (KSMultipleItem)Marshal.PtrToStructure(CRegPinMediumList, typeof(KSMultipleItem));

                        // this is the count we really want
                        for (int i = 0; i < CMItem.Count; i++)
                        {
                            // get a pointer to the pin medium structure
                            IntPtr iPtr = CRegPinMediumList + Marshal.SizeOf(typeof(KSMultipleItem)) + i * Marshal.SizeOf(typeof(RegPinMedium));
                            // convert to structure
                            RegPinMedium CRPM = (RegPinMedium)Marshal.PtrToStructure(iPtr, typeof(RegPinMedium));
                            // add to list
                            CList.Add(CRPM);
                        }
                    }
                    finally
                    {
                        // The medium block is owned by the caller after KsQueryMediums, so it is
                        // freed here even if reading an entry throws.
                        Marshal.FreeCoTaskMem(CRegPinMediumList);
                    }

                    // The graph builder object is also queried as IFilterMapper2; without that
                    // interface there is no way to look up matching filters, so the method logs
                    // and stops.
                    IFilterMapper2 CFilterMapper2 = CGraphBuilder as IFilterMapper2;
                    if (CFilterMapper2 == null)
                    {
                        TelnoRen.Services.Logging.Log.Video.Warn("DSGraphSourceFilter.AddAndConnectCrossbars: unable to get IFilterMapper2");
                        return;
                    }
                    List<Guid> crossbarGuids = null;
                    try
                    {
                        Guid CategoryGuid = Guid.Parse("{0x4747B320, 0x62CE, 0x11CF, {0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00 }}");

                        foreach (RegPinMedium CRPM in CList)
                        {
                            // The scan stops at the first medium that is empty or equals
                            // CategoryGuid, so only mediums before it are looked up.
                            if ((CRPM.clsMedium == System.Guid.Empty) || (CRPM.clsMedium == CategoryGuid))
                                break;

                            // Each medium replaces the previous result, so the list used below
                            // comes from the last medium examined before the loop ended.
                            crossbarGuids = GetFiltersForMedium(CRPM, CFilterMapper2);
                        }
                    }
                    finally
                    {
                        ComUtils.ReleaseComObject(ref CFilterMapper2);
                    }
                    // Only the first CLSID in the list is instantiated; if no medium yielded any
                    // filter, nothing is added.
                    if (crossbarGuids != null && crossbarGuids.Count() > 0)
                    {
                        Type CType = Type.GetTypeFromCLSID(crossbarGuids.First());
                        object obj = Activator.CreateInstance(CType);
                        try
                        {
                            IBaseFilter CCrossbarFilter = (IBaseFilter)obj;
                            // Once AddFilter succeeds the graph holds its own reference, which is
                            // why the local wrapper can be released in the finally block below.
                            int hr = AddFilter(CGraphBuilder, CCrossbarFilter);
                            DsError.ThrowExceptionForHR(hr);

                            // Render the crossbar and capture pins
                            hr = CCaptureGraphBuilder2.RenderStream(null, null, CCrossbarFilter, null, CVideoSourceFilter);
                            DsError.ThrowExceptionForHR(hr);
                        }
                        finally
                        {
                            ComUtils.ReleaseComObject(ref obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the media type negotiated on the given pin's connection; with no such pin it
        /// returns a MediaTypeDS built from an empty AMMediaType.
        /// </summary>
        public static TelnoRen.Video.Interfaces.MediaTypeDS GetConnectionMediaType(IBaseFilter filter, PinDirection pinDirection = PinDirection.Input, int pinNumber = 0)
        {
            IPin pin = null;
            IPin temp = null;
            int hr = -1;

            // Get the current active AMMediaType for the pin
            AMMediaType amMediaType = new AMMediaType();
            try
            {
                pin = DsFindPin.ByDirection(filter, pinDirection, pinNumber);
                if (pin != null)
                {
                    // An unconnected pin makes ConnectedTo return a failure code, which
                    // ThrowExceptionForHR turns into an exception, so this method does not report
                    // unconnected pins by returning.
                    hr = pin.ConnectedTo(out temp);
                    DsError.ThrowExceptionForHR(hr);

                    if (temp != null)
                    {
                        hr = pin.ConnectionMediaType(amMediaType);
                        DsError.ThrowExceptionForHR(hr);
                    }

                }

                // The MediaTypeDS is built before the finally block frees the AMMediaType's format
                // block and releases both pins.
                return new TelnoRen.Video.Interfaces.MediaTypeDS(amMediaType);
            }
            finally
            {
                DsUtils.FreeAMMediaType(amMediaType);
                ComUtils.ReleaseComObject(ref pin);
                ComUtils.ReleaseComObject(ref temp);

            }
        }

        /// <summary>
        /// Shows the object's own property pages when it exposes ISpecifyPropertyPages; otherwise
        /// falls back to the VfW compressor configuration dialog; an object offering neither shows
        /// nothing.
        /// </summary>
        public static void DisplayPropertyPage(object comObject, IntPtr windowHandle, string title = "Configuration")
        {
            ISpecifyPropertyPages pSpecify = null;
            try
            {
                pSpecify = comObject as ISpecifyPropertyPages;
                int hr = 0;
                if (pSpecify == null)
                {
                    IAMVfwCompressDialogs compressDialog = comObject as IAMVfwCompressDialogs;
                    if (compressDialog != null)
                    {
                        hr = compressDialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
                else
                {
                    DsCAUUID caGUID = new DsCAUUID();
                    try
                    {
                        hr = pSpecify.GetPages(out caGUID);
                        DsError.ThrowExceptionForHR(hr);
                        // The frame is owned by windowHandle and shows all pages returned by
                        // GetPages for the single comObject; title becomes the caption.
                        hr = OleCreatePropertyFrame(windowHandle, 0, 0, title, 1, new object[] { comObject }, (uint)caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                        DsError.ThrowExceptionForHR(hr);

                    }
                    finally
                    {
                        // The CLSID array from GetPages is caller-owned task memory and must be
                        // freed whether or not the frame could be shown.
                        if (caGUID.pElems != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(caGUID.pElems);
                    }

                }
            }
            finally
            {

            }
        }

        // Find pin for video connection
        public static IPin FindPinByMediaType(IBaseFilter filter, Guid majorOrMinorMediaType, PinDirection pinDirection)
        {
            // Walks the filter's pins of the given direction by index and returns the first pin
            // offering a media type whose major type or subtype equals the given GUID, or null
            // once the pins run out.
            IPin outPin = null;
            IEnumMediaTypes mtEnum = null;
            AMMediaType mtCurrent = null;
            int i = 0;

            while ((outPin = DsFindPin.ByDirection(filter, pinDirection, i)) != null)
            {
                outPin.EnumMediaTypes(out mtEnum);

                IntPtr fetched = IntPtr.Zero;


                AMMediaType[] amTypes = new AMMediaType[1];

                // Caps the scan at 50 media types per pin; Next runs before the counter is tested,
                // so after 50 examined types the loop ends even if more remain.
                int count = 50;
                bool found = false;
                while (mtEnum.Next(1, amTypes, fetched) == 0 && count-- > 0)
                {
                    mtCurrent = amTypes[0];
                    // One GUID is compared against both major type and subtype, so callers may
                    // pass either MediaType.Video or a specific subtype.
                    if (mtCurrent != null && (mtCurrent.majorType.Equals(majorOrMinorMediaType) || mtCurrent.subType.Equals(majorOrMinorMediaType)))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
                i++;
            }

            // Cleanup runs once after the search, on the media type and enumerator left from the
            // last pin examined.
            if (mtCurrent != null)
                DsUtils.FreeAMMediaType(mtCurrent);

            if (mtEnum != null)
            {
                mtEnum.Reset();
                Marshal.ReleaseComObject(mtEnum);
            }

            // The caller receives the matching pin with its reference still held and is
            // responsible for releasing it.
            return outPin;
        }

        /// <summary>
        /// Same pin and media type search as FindPinByMediaType, but returns the matching media
        /// type wrapped in MediaTypeDS, or null when no pin of that direction offers it.
        /// </summary>
        public static TelnoRen.Video.Interfaces.MediaTypeDS GetMediaTypeFromFilter(IBaseFilter filter, Guid majorOrMinorMediaType, PinDirection pinDirection)
        {
            IPin outPin = null;
            IEnumMediaTypes mtEnum = null;
            AMMediaType mtCurrent = null;
            try
            {
                int i = 0;
                while ((outPin = DsFindPin.ByDirection(filter, pinDirection, i)) != null)
                {
                    outPin.EnumMediaTypes(out mtEnum);

                    IntPtr fetched = IntPtr.Zero;


                    AMMediaType[] amTypes = new AMMediaType[1];

                    int count = 50;
                    while (mtEnum.Next(1, amTypes, fetched) == 0 && count-- > 0)
                    {
                        mtCurrent = amTypes[0];
                        if (mtCurrent != null && (mtCurrent.majorType.Equals(majorOrMinorMediaType)
                            || mtCurrent.subType.Equals(majorOrMinorMediaType)))
                        {
                            // The return value is built before the finally block frees this media
                            // type, so MediaTypeDS receives it while its format block is still
                            // valid.
                            return new TelnoRen.Video.Interfaces.MediaTypeDS(mtCurrent);
                        }
                    }
                    i++;
                }
            }
            finally
            {
                if (mtCurrent != null)
                    DsUtils.FreeAMMediaType(mtCurrent);

                if (mtEnum != null)
                {
                    mtEnum.Reset();
                    Marshal.ReleaseComObject(mtEnum);
                }
            }

            return null;
        }

        #region connect filters helpers
        /// <summary>
        /// Adds the filter to the graph under the name built by GetName; the two-argument call
        /// resolves to the IGraphBuilder interface method, not back to this extension.
        /// </summary>
        public static int AddFilter(this IGraphBuilder graphBuilder, IBaseFilter filter)
        {
            return graphBuilder.AddFilter(filter, filter.GetName());
        }

        /// <summary>
        /// Builds a display name from defaultName, the vendor string and the filter's own name, in
        /// that order, using the runtime type name only when all three yield nothing.
        /// </summary>
        public static string GetName(this IBaseFilter filter, string defaultName = "")
        {
            int hr;
            string msg = defaultName;
            string strData;

            hr = filter.QueryVendorInfo(out strData);
            if ((hr == 0) && (!string.IsNullOrWhiteSpace(strData)))
            {
                // A separator goes in only when text already exists and does not end in a space;
                // default "Cap", vendor "V" and name "N" give "Cap: V N", while default "Cap "
                // gives "Cap V N".
                if ((msg.Length > 0) && (msg[msg.Length - 1] != " ".ToCharArray()[0]))
                    msg += ": ";
                msg += strData;
            }
            FilterInfo filterInfo;
            hr = filter.QueryFilterInfo(out filterInfo);
            if ((hr == 0) && (!string.IsNullOrWhiteSpace(filterInfo.achName)))
            {
                if ((msg.Length > 0) && (msg[msg.Length - 1] != " ".ToCharArray()[0]))
                    msg += " ";
                msg += filterInfo.achName;
            }
            // Only a truly empty result falls back to the type name; a whitespace-only defaultName
            // with no vendor or filter name is returned as is.
            if ((msg.Length == 0) && (string.IsNullOrWhiteSpace(msg)))
                msg += filter.GetType().Name;
            return msg;
        }

        /// <summary>
        /// Tries a direct pin-to-pin connection first; on a negative HRESULT it logs and lets
        /// RenderStream connect the filters for video, possibly inserting intermediate filters. The
        /// result is that of the last attempt.
        /// </summary>
        public static int TryConnectDirectVideo(ICaptureGraphBuilder2 graphBuilder, IBaseFilter from, IBaseFilter to, int fromPinNum = 0, int toPinNum = 0, AMMediaType amMediaType = null)
        {
            int hr = ConnectDirect(from, to, fromPinNum, toPinNum, amMediaType);
            if (hr < 0)
            {
                Log.Video.Warn("TryConnectDirectVideo failed, trying renderstream: " + from.GetName() + " to " + to.GetName());
                hr = graphBuilder.RenderStream(null, MediaType.Video, from, null, to);
            }
            return hr;
        }

        public static int TryConnectDirect(ICaptureGraphBuilder2 graphBuilder, IBaseFilter from, IBaseFilter to, int fromPinNum = 0, int toPinNum = 0, AMMediaType amMediaType = null)
        {
            int hr = ConnectDirect(from, to, fromPinNum, toPinNum, amMediaType);
            if (hr < 0)
            {
                Log.Video.Warn("TryConnectDirect failed, trying renderstream: " + from.GetName() + " to " + to.GetName());
                // Unlike TryConnectDirectVideo, the fallback passes no media type, so RenderStream
                // may use any stream type the output offers.
                hr = graphBuilder.RenderStream(null, null,from, null, to);
            }
            return hr;
        }

        /// <summary>
        /// Connects the from filter's output pin at fromPinNum to the to filter's input pin at
        /// toPinNum; a null amMediaType lets the two pins negotiate the type. A missing output pin
        /// causes a NullReferenceException at the Connect call.
        /// </summary>
        public static int ConnectDirect(this IBaseFilter from, IBaseFilter to, int fromPinNum = 0, int toPinNum = 0, AMMediaType amMediaType = null)
        {
            IPin fromPin = null;
            IPin toPin = null;
            try
            {
                fromPin = DsFindPin.ByDirection(from, PinDirection.Output, fromPinNum);
                toPin = DsFindPin.ByDirection(to, PinDirection.Input, toPinNum);
                // The HRESULT from IPin.Connect is returned unchanged, and both pins are released
                // afterwards because the connection itself keeps them linked.
                return fromPin.Connect(toPin, amMediaType);
            }
            finally
            {
                ComUtils.ReleaseComObject(ref fromPin);
                ComUtils.ReleaseComObject(ref toPin);
            }
        }

        /// <summary>
        /// Disconnects both ends of the filter's pinNum-th pin, counted from 1 over all pins in
        /// enumeration order; a pinNum of 0 or less, or larger than the pin count, disconnects
        /// nothing.
        /// </summary>
        public static void DisconnectFilterByPin(IGraphBuilder graphBuilder, IBaseFilter filter, int pinNum)
        {
            IEnumPins pinsEnum;
            int hr = filter.EnumPins(out pinsEnum);
            pinsEnum.Reset();
            if ((hr == 0) && (pinsEnum != null))
            {
                IPin[] pins = new IPin[1];

                do
                {
                    // The counter is lowered before each fetch, so with pinNum 2 the first pass
                    // reaches 1 and skips pin 0, and the second reaches 0 and acts on pin 1.
                    pinNum--;
                    hr = pinsEnum.Next(1, pins, IntPtr.Zero);

                    if (hr == 0)
                    {
                        if ((pins[0] != null) && (pinNum == 0))
                        {
                            IPin nextPin;
                            // The chosen pin must be connected; otherwise ConnectedTo fails and
                            // ThrowExceptionForHR throws before anything is disconnected.
                            hr = pins[0].ConnectedTo(out nextPin);
                            DsError.ThrowExceptionForHR(hr);

                            // IPin.Disconnect acts on one side only, so both the pin and its peer
                            // are disconnected directly, without going through the graph.
                            hr = pins[0].Disconnect();
                            DsError.ThrowExceptionForHR(hr);
                            hr = nextPin.Disconnect();
                            DsError.ThrowExceptionForHR(hr);

                            ComUtils.ReleaseComObject(ref nextPin);
                            ComUtils.ReleaseComObject(ref pins[0]);
                            break;
                        }

                        ComUtils.ReleaseComObject(ref pins[0]);
                    }
                }
                while ((hr == 0) && (pinNum > 0));
                ComUtils.ReleaseComObject(ref pinsEnum);
                pinsEnum = null;
            }
        }

        /// <summary>
        /// Recursively removes every filter reachable downstream of this filter's connected output
        /// pins, deepest first; the filter passed in and anything upstream stay in the graph.
        /// </summary>
        public static void removeDownstream(IGraphBuilder graph, IBaseFilter filter)
        {
            IEnumPins pinsEnum;
            int hr = filter.EnumPins(out pinsEnum);
            pinsEnum.Reset();
            if ((hr == 0) && (pinsEnum != null))
            {
                IPin[] pins = new IPin[1];

                do
                {
                    hr = pinsEnum.Next(1, pins, IntPtr.Zero);
                    if (hr == 0)
                    {
                        if (pins[0] != null)
                        {
                            IPin nextPin = null;
                            pins[0].ConnectedTo(out nextPin);
                            if (nextPin != null)
                            {
                                PinInfo pInfo = new PinInfo();
                                hr = nextPin.QueryPinInfo(out pInfo);
                                // Only peers that are input pins are followed, so this filter's
                                // own input pins, whose peers are upstream outputs, are left
                                // connected.
                                if ((hr == 0) && (pInfo.dir == PinDirection.Input))
                                {
                                    // Recursing before disconnecting clears the peer filter's own
                                    // downstream chain while its connections can still be
                                    // followed.
                                    removeDownstream(graph, pInfo.filter);
                                    graph.Disconnect(nextPin);
                                    graph.Disconnect(pins[0]);
                                    // After both ends are disconnected through the graph, the peer
                                    // filter is removed from it; the local references are released
                                    // just below.
                                    graph.RemoveFilter(pInfo.filter);
                                }
                                ComUtils.ReleaseComObject(ref pInfo.filter);
                                ComUtils.ReleaseComObject(ref nextPin);
                            }
                            ComUtils.ReleaseComObject(ref pins[0]);
                        }
                    }
                }
                while (hr == 0);
                ComUtils.ReleaseComObject(ref pinsEnum);
                pinsEnum = null;
            }
        }

        /// <summary>
        /// Connects pinOut to filterIn's pinNumIn-th pin, counted from 1 over all pins, using
        /// IGraphBuilder.Connect, which may insert intermediate filters.
        /// </summary>
        public static int ConnectFilterToPin(IGraphBuilder graphBuilder, IPin pinOut, IBaseFilter filterIn, int pinNumIn)
        {
            IEnumPins pinsEnum;
            int hr = filterIn.EnumPins(out pinsEnum);
            pinsEnum.Reset();
            if ((hr == 0) && (pinsEnum != null))
            {
                IPin[] pins = new IPin[1];

                do
                {
                    pinNumIn--;
                    hr = pinsEnum.Next(1, pins, IntPtr.Zero);

                    if (hr == 0)
                    {
                        if ((pins[0] != null) && (pinNumIn == 0))
                        {
                            // A successful Connect leaves hr at 0 while the counter is 0, so the
                            // loop ends after this pin.
                            hr = graphBuilder.Connect(pinOut, pins[0]);
                        }

                        ComUtils.ReleaseComObject(ref pins[0]);
                    }
                }
                while ((hr == 0) && (pinNumIn > 0));
                ComUtils.ReleaseComObject(ref pinsEnum);
                pinsEnum = null;
            }

            // Returns Connect's result when the pin was reached; with pinNumIn 3 on a two-pin
            // filter the third fetch returns S_FALSE (1), which is returned instead.
            return hr;

        }

        /// <summary>
        /// Picks filterOut's pinNumOut-th pin, counted from 1 like ConnectFilterToPin, and connects
        /// it to filterIn's pinNumIn-th pin through that method.
        /// </summary>
        public static int ConnectFilterByPinNum(IGraphBuilder graphBuilder, IBaseFilter filterOut, int pinNumOut, IBaseFilter filterIn, int pinNumIn)
        {
            IEnumPins pinsEnum;
            int hr = filterOut.EnumPins(out pinsEnum);
            pinsEnum.Reset();
            if ((hr == 0) && (pinsEnum != null))
            {
                IPin[] pins = new IPin[1];

                do
                {
                    pinNumOut--;
                    hr = pinsEnum.Next(1, pins, IntPtr.Zero);

                    if (hr == 0)
                    {
                        if ((pins[0] != null) && (pinNumOut == 0))
                        {
                            // The connection result becomes hr, so a failure here stops the loop
                            // and is returned to the caller.
                            hr = ConnectFilterToPin(graphBuilder, pins[0], filterIn, pinNumIn);
                        }

                        ComUtils.ReleaseComObject(ref pins[0]);
                    }
                }
                while ((hr == 0) && (pinNumOut > 0));
                ComUtils.ReleaseComObject(ref pinsEnum);
                pinsEnum = null;
            }

            return hr;
        }

        /// <summary>
        /// Fills both dictionaries, keyed by capability index, with every format and
        /// VideoStreamConfigCaps reported by the filter's first pin of the given category; a pin
        /// without IAMStreamConfig leaves them untouched.
        /// </summary>
        public static void GetMediaTypesByPinCategory(Guid pinCategory, IBaseFilter baseFilter, Dictionary<int, TelnoRen.Video.Interfaces.MediaTypeDS> mediaTypes, Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
        {
            IAMStreamConfig streamConfig = null;
            IPin pin = null;
            try
            {
                pin = DsFindPin.ByCategory(baseFilter, pinCategory, 0);
                streamConfig = pin as IAMStreamConfig;

                if (streamConfig != null)
                {
                    int ccount;
                    int iSize;
                    // ccount is the number of capability entries and iSize the byte size of the
                    // structure each entry fills.
                    int hr = streamConfig.GetNumberOfCapabilities(out ccount, out iSize);
                    DsError.ThrowExceptionForHR(hr);

                    VideoStreamConfigCaps caps = new VideoStreamConfigCaps();

                    // Make sure they allocated the right size config struct

                    if (Marshal.SizeOf(caps) != iSize)
                    {
                        // A pin reporting a structure of another size cannot be read as
                        // VideoStreamConfigCaps, so it throws instead of misreading the buffer.
                        throw new Exception("not what I was expecting");
                    }

                    // One caps buffer is reused for every index, since each structure is copied
                    // out by PtrToStructure before the next GetStreamCaps call.
                    IntPtr ptrVSC = Marshal.AllocCoTaskMem(iSize);
                    try
                    {
                        for (int i = 0; i < ccount; i++)
                        {
                            AMMediaType mediaType = null;
                            try
                            {
                                hr = streamConfig.GetStreamCaps(i, out mediaType, ptrVSC);
                                DsError.ThrowExceptionForHR(hr);

                                // Marshal the structure
                                caps = (VideoStreamConfigCaps)Marshal.PtrToStructure(ptrVSC, typeof(VideoStreamConfigCaps));

                                // Entries are assigned by index, so keys already in the
                                // dictionaries from an earlier call are overwritten rather than
                                // rejected.
                                mediaTypes[i] = new TelnoRen.Video.Interfaces.MediaTypeDS(mediaType);
                                videoStreamConfigCaps[i] = caps;
                            }
                            finally
                            {
                                // GetStreamCaps allocates each media type, so it is freed on every
                                // pass once MediaTypeDS has been built from it.
                                DsUtils.FreeAMMediaType(mediaType);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(ptrVSC);
                    }
                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref pin);
                ComUtils.ReleaseComObject(ref streamConfig);
            }
        }

        /// <summary>
        /// Same enumeration as GetMediaTypesByPinCategory, but the pin used is the filter's first
        /// pin of the given direction instead of the first pin in a category.
        /// </summary>
        public static void GetMediaTypesByDirection(PinDirection pinDirection, IBaseFilter baseFilter, Dictionary<int, TelnoRen.Video.Interfaces.MediaTypeDS> mediaTypes, Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
        {
            IAMStreamConfig streamConfig = null;
            IPin pin = null;
            try
            {
                // A filter with no pin in this direction yields null here, which fails the
                // IAMStreamConfig cast and leaves both dictionaries unchanged.
                pin = DsFindPin.ByDirection(baseFilter, pinDirection, 0);
                streamConfig = pin as IAMStreamConfig;

                if (streamConfig != null)
                {
                    int ccount;
                    int iSize;
                    int hr = streamConfig.GetNumberOfCapabilities(out ccount, out iSize);
                    DsError.ThrowExceptionForHR(hr);

                    VideoStreamConfigCaps caps = new VideoStreamConfigCaps();

                    // Make sure they allocated the right size config struct

                    if (Marshal.SizeOf(caps) != iSize)
                    {
                        throw new Exception("not what I was expecting");
                    }

                    IntPtr ptrVSC = Marshal.AllocCoTaskMem(iSize);
                    try
                    {
                        for (int i = 0; i < ccount; i++)
                        {
                            AMMediaType mediaType = null;
                            try
                            {
                                hr = streamConfig.GetStreamCaps(i, out mediaType, ptrVSC);
                                DsError.ThrowExceptionForHR(hr);

                                // Marshal the structure
                                caps = (VideoStreamConfigCaps)Marshal.PtrToStructure(ptrVSC, typeof(VideoStreamConfigCaps));

                                mediaTypes[i] = new TelnoRen.Video.Interfaces.MediaTypeDS(mediaType);
                                videoStreamConfigCaps[i] = caps;
                            }
                            finally
                            {
                                DsUtils.FreeAMMediaType(mediaType);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(ptrVSC);
                    }
                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref pin);
                ComUtils.ReleaseComObject(ref streamConfig);
            }
        }
        #endregion
    }
}
