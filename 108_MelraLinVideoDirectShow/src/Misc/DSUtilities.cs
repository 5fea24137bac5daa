/*
 * Helpers for building and inspecting DirectShow filter graphs. They find pins by index,
 * direction, category or media type, and read connection and capture formats into MediaTypeDS
 * wrappers. They also connect and disconnect pins, either directly or through the graph builder's
 * intelligent connect, tear down filters downstream of a given one, and show a COM object's
 * property pages. The class is static and keeps no state: each call receives the filter or pin it
 * works on and frees the enumerators and AMMediaType blocks it acquires before returning. The
 * exception type lets a missing filter be reported through the video error contract as
 * VideoErrorEnum.MissingFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using DirectShowLib;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Video.DirectShow.Filters;
using MotionCatalyst.Logging;
using IVideoErrorType = MelraLin.Video.Core.IVideoErrorType;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.DirectShow.Misc;

/// <summary>
/// Raised when a required DirectShow filter is absent. The message embeds the enum name of the
/// missing filter, and ErrorType always reports MissingFilter, so handlers can branch on the error
/// kind without parsing text.
/// </summary>
public sealed class MissingDShowFilterException : Exception, IVideoErrorType
{
    public MissingDShowFilterException(ScDsFilters filter, Exception? innerException = null) : base(
        $"Missing Directshow filter: {filter.ToString()}", innerException)
    {
        this.Filter = filter;
    }

    public ScDsFilters Filter { get; }
    public VideoErrorEnum ErrorType => VideoErrorEnum.MissingFilter;
}

public static class DSUtilities
{
    /// <summary>
    /// Imports the OLE property frame function; it returns an HRESULT, which callers pass to
    /// DsError. SizeParamIndex 4 ties the marshalled length of lplpUnk to cObjects, the fifth
    /// parameter counted from zero. lpPageClsID is a raw pointer to an array of cPages page CLSIDs,
    /// as returned by ISpecifyPropertyPages.GetPages.
    /// </summary>
    [DllImport("oleaut32.dll", EntryPoint = "OleCreatePropertyFrame")]

    /// <summary> Display the ppg of an object that supports ISpecifyPropertyPages by supplying only the object (internally gets the ISpecifyProperyPages)
    ///
    /// References:
    /// http://stackoverflow.com/questions/7828158/how-to-deal-with-oleprecreatepropertyframe-in-c-sharp
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms678683.aspx
    /// http://forums.dvsource.org/viewtopic.php?t=7989
    /// </summary>
    public static extern int OleCreatePropertyFrame(
        HWND hWndOwner,
        uint x,
        uint y,
        [MarshalAs(UnmanagedType.LPWStr)] string lpszCaption,
        uint cObjects,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown, SizeParamIndex = 4)]
        object[] lplpUnk,
        uint cPages,
        nint lpPageClsID,
        uint lcid,
        uint dwReserved,
        nint lpvReserved);


    /// <summary>
    /// Reads the media type negotiated on an existing connection of the filter's pinNumber-th pin
    /// in the given direction. Returns null when that pin reports no peer. When no pin exists at
    /// that index, the result wraps the freshly constructed, unfilled AMMediaType instead.
    /// </summary>
    public static MediaTypeDS? GetConnectionMediaType(IBaseFilter filter, PinDirection pinDirection = PinDirection.Input, int pinNumber = 0)
    {
        IPin? p = null;
        IPin? q = null;

        // Allocated up front so the finally block can always free it, whichever path exits.
        var media = new AMMediaType();

        try
        {
            p = DsFindPin.ByDirection(filter, pinDirection, pinNumber);
            if (p != null)
            {
                // A failing HRESULT from ConnectedTo means the pin has no peer, so there is no
                // negotiated format to read.
                if (p.ConnectedTo(out q) < 0)
                {
                    // Not connected
                    return null;
                }

                if (q != null)
                {
                    DsError.ThrowExceptionForHR(p.ConnectionMediaType(media));
                }
            }

            // MediaTypeDS is constructed here, before the finally frees the format block of media.
            return new MediaTypeDS(media);
        }
        finally
        {
            DsUtils.FreeAMMediaType(media);
            ComUtils.ReleaseComObject(ref p);
            // Both the found pin and its peer are released, since each call handed back a
            // reference.
            ComUtils.ReleaseComObject(ref q);
        }
    }

    /// <summary>
    /// Shows a configuration UI for a COM object. Objects exposing ISpecifyPropertyPages get a
    /// modal OLE property frame owned by windowHandle and captioned with title. Otherwise, objects
    /// exposing IAMVfwCompressDialogs get their config dialog. Objects with neither interface are
    /// left alone, with no error.
    /// </summary>
    public static void DisplayPropertyPage(object comObject, HWND windowHandle, string title = "Configuration")
    {
        ISpecifyPropertyPages? ispp = null;

        try
        {
            ispp = comObject as ISpecifyPropertyPages;
            if (ispp == null)
            {
                var comp = comObject as IAMVfwCompressDialogs;
                if (comp != null)
                {
                    DsError.ThrowExceptionForHR(comp.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero));
                    return;
                }
            }
            else
            {
                // GetPages fills this with a count and a CoTaskMem array of page CLSIDs that the
                // caller must free.
                DsCAUUID ppp = new DsCAUUID();

                try
                {
                    DsError.ThrowExceptionForHR(ispp.GetPages(out ppp));

                    // The property frame takes an array of objects; here it holds the single
                    // object whose pages are shown.
                    object[] oa1 = { comObject };
                    DsError.ThrowExceptionForHR(OleCreatePropertyFrame(windowHandle, 0, 0, title, (uint)oa1.Length, oa1
                        , (uint)ppp.cElems, ppp.pElems, 0, 0, IntPtr.Zero));
                }
                finally
                {
                    // Freed even if OleCreatePropertyFrame throws through DsError, so the CLSID
                    // array never outlives the call.
                    if (ppp.pElems != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(ppp.pElems);
                    }
                }
            }
        }
        finally
        {
        }
    }


    /// <summary>
    ///     Return a pin off the given filter based on the major media type or the minor media type of each of the
    ///     filter's pin's media type
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="majorOrMinorMediaType"></param>
    /// <param name="pinDirection"></param>
    /// <returns></returns>
    public static IPin? FindPinByMediaType(IBaseFilter filter, Guid majorOrMinorMediaType, PinDirection pinDirection)
    {
        // The result is the pin variable itself: it holds the matching pin after a break, or null
        // once DsFindPin runs out of pins in that direction.
        IPin? pin;
        IEnumMediaTypes? mediaTypesEnum = null;
        AMMediaType? mediaType = null;

        var i = 0;
        var found = false;
        // Pins are visited by index 0, 1, 2 and so on within the requested direction, so the first
        // pin that has any matching media type wins.
        while ((pin = DsFindPin.ByDirection(filter, pinDirection, i)) != null)
        {
            // The enumerator from the previous pin is released before it is overwritten by the
            // next pin's enumerator.
            if (mediaTypesEnum != null)
            {
                Marshal.ReleaseComObject(mediaTypesEnum);
            }

            pin.EnumMediaTypes(out mediaTypesEnum);
            var pceltFetched = IntPtr.Zero;
            AMMediaType[] mediaTypes = { null };
            // At most about 50 media types per pin are inspected, which bounds the loop for pins
            // that enumerate very long or endless lists.
            var mediaTypesMax = 50;
            while (mediaTypesEnum.Next(1, mediaTypes, pceltFetched) == 0 && mediaTypesMax-- > 0)
            {
                // Each fetched type replaces the previous one, which is freed first, so at most
                // one AMMediaType is held at a time.
                if (mediaType != null)
                {
                    DsUtils.FreeAMMediaType(mediaType);
                }

                mediaType = mediaTypes[0];
                // A single Guid matches either field. For example, MediaType.Video matches any
                // video type, and a subtype Guid such as MediaSubType.RGB24 matches only that
                // format.
                if (mediaType != null && (mediaType.majorType == majorOrMinorMediaType ||
                                          mediaType.subType == majorOrMinorMediaType))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                break;
            }

            i++;
        }

        // The matched or last inspected media type is freed here, so the caller gets only the pin
        // and no format block.
        if (mediaType != null)
        {
            DsUtils.FreeAMMediaType(mediaType);
        }

        if (mediaTypesEnum != null)
        {
            // Cleanup of the last pin's enumerator, done after the search whether or not a match
            // was found.
            mediaTypesEnum.Reset();
            Marshal.ReleaseComObject(mediaTypesEnum);
        }

        return pin;
    }

    /// <summary>
    ///     Return a pin off the given filter based on the major media type or the minor media type of each of the
    ///     filter's pin's media type
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="majorOrMinorMediaType"></param>
    /// <param name="pinDirection"></param>
    /// <returns></returns>
    public static IPin? FindPinByMediaType(IBaseFilter filter, IEnumerable<Guid> majorOrMinorMediaType,
        PinDirection pinDirection)
    {
        // Same search as the single-Guid overload, but a media type matches when its major type or
        // subtype is any member of the set. An empty set therefore never matches, and the result
        // is null.
        IPin? pin;
        IEnumMediaTypes? mediaTypesEnum = null;
        AMMediaType? mediaType = null;

        var i = 0;
        var found = false;
        while ((pin = DsFindPin.ByDirection(filter, pinDirection, i)) != null)
        {
            if (mediaTypesEnum != null)
            {
                Marshal.ReleaseComObject(mediaTypesEnum);
            }

            pin.EnumMediaTypes(out mediaTypesEnum);
            var pceltFetched = IntPtr.Zero;
            AMMediaType[] mediaTypes = { null };
            var mediaTypesMax = 50;
            while (mediaTypesEnum.Next(1, mediaTypes, pceltFetched) == 0 && mediaTypesMax-- > 0)
            {
                if (mediaType != null)
                {
                    DsUtils.FreeAMMediaType(mediaType);
                }

                mediaType = mediaTypes[0];
                // Contains is evaluated twice per media type against the enumerable, so a lazily
                // computed sequence is re-enumerated on every check.
                if (mediaType != null && (majorOrMinorMediaType.Contains(mediaType.majorType) ||
                                          majorOrMinorMediaType.Contains(mediaType.subType)))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                break;
            }

            i++;
        }

        if (mediaType != null)
        {
            DsUtils.FreeAMMediaType(mediaType);
        }

        if (mediaTypesEnum != null)
        {
            mediaTypesEnum.Reset();
            Marshal.ReleaseComObject(mediaTypesEnum);
        }

        return pin;
    }

    /// <summary>
    ///     Get a media type based on majorType or subType
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="majorOrMinorMediaType"></param>
    /// <param name="pinDirection"></param>
    /// <returns></returns>
    public static MediaTypeDS? GetMediaTypeFromFilter(IBaseFilter filter, Guid majorOrMinorMediaType,
        PinDirection pinDirection)
    {
        // Held outside the try so the finally can free whatever is current when the search returns
        // or throws.
        IEnumMediaTypes? mediaTypesEnum = null;
        AMMediaType? mediaType = null;
        try
        {
            var pinNum = 0;
            IPin? pin;
            // Visits pins of the requested direction in index order and returns a wrapper for the
            // first media type, on any pin, whose major type or subtype equals the Guid.
            while ((pin = DsFindPin.ByDirection(filter, pinDirection, pinNum)) != null)
            {
                if (mediaTypesEnum != null)
                {
                    Marshal.ReleaseComObject(mediaTypesEnum);
                }

                pin.EnumMediaTypes(out mediaTypesEnum);
                var pceltFetched = IntPtr.Zero;
                AMMediaType[] mediaTypes = { null };
                var mediaTypesMax = 50;
                // Same cap of about 50 media types per pin as the pin search.
                while (mediaTypesEnum.Next(1, mediaTypes, pceltFetched) == 0 && mediaTypesMax-- > 0)
                {
                    if (mediaType != null)
                    {
                        DsUtils.FreeAMMediaType(mediaType);
                    }

                    mediaType = mediaTypes[0];
                    if (mediaType != null && (mediaType.majorType == majorOrMinorMediaType ||
                                              mediaType.subType == majorOrMinorMediaType))
                    {
                        // The wrapper is built before the finally frees mediaType, so the returned
                        // MediaTypeDS is produced while the native type is still valid.
                        return new MediaTypeDS(mediaType);
                    }
                }

                pinNum++;
            }
        }
        finally
        {
            // Runs on both the match return and the fall-through, so the last fetched type is
            // always freed exactly once here.
            if (mediaType != null)
            {
                DsUtils.FreeAMMediaType(mediaType);
            }

            if (mediaTypesEnum != null)
            {
                mediaTypesEnum.Reset();
                Marshal.ReleaseComObject(mediaTypesEnum);
            }
        }

        // Reached only when every pin in the direction was exhausted without a match.
        return null;
    }

    /// <summary>
    /// Caller must release media type
    /// </summary>
    /// <param name="pin"></param>
    /// <returns></returns>
    public static IEnumerable<AMMediaType> EnumMediaTypes(IPin pin)
    {
        // Lazy iterator: no COM call happens until the first MoveNext. Each yielded AMMediaType
        // becomes the caller's to free with DsUtils.FreeAMMediaType.
        IEnumMediaTypes? mediaTypesEnum = null;

        try
        {
            // A failing EnumMediaTypes ends the sequence empty rather than throwing.
            if (pin.EnumMediaTypes(out mediaTypesEnum) != 0)
            {
                yield break;
            }

            var mediaTypesFetched = IntPtr.Zero;
            AMMediaType?[] mediaTypes = { null };
            // Allows up to about 150 types, a larger cap than the search helpers use.
            var mediaTypesMax = 150;
            while (mediaTypesEnum.Next(1, mediaTypes, mediaTypesFetched) == 0 && mediaTypesMax-- > 0)
            {
                var mediaType = mediaTypes[0];
                if (mediaType != null)
                {
                    yield return mediaType;
                }
            }
        }
        finally
        {
            // The finally runs when iteration completes or when the consumer disposes the iterator
            // early, for example by breaking out of foreach, so the enumerator is released either
            // way.
            if (mediaTypesEnum != null)
            {
                mediaTypesEnum.Reset();
                Marshal.ReleaseComObject(mediaTypesEnum);
            }
        }
    }

    /// <summary>
    ///     Get a media type based on majorType or subType
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="majorOrMinorMediaType"></param>
    /// <param name="pinDirection"></param>
    /// <returns></returns>
    public static MediaTypeDS? GetMediaTypeFromFilter(IBaseFilter filter, IEnumerable<Guid> majorOrMinorMediaType,
        PinDirection pinDirection)
    {
        // Set-based variant of GetMediaTypeFromFilter: it returns the first media type whose major
        // type or subtype appears in the given Guids, or null if none does, including when the set
        // is empty.
        IEnumMediaTypes? mediaTypesEnum = null;
        AMMediaType? mediaType = null;
        try
        {
            var pinNum = 0;
            IPin? pin;
            while ((pin = DsFindPin.ByDirection(filter, pinDirection, pinNum)) != null)
            {
                if (mediaTypesEnum != null)
                {
                    Marshal.ReleaseComObject(mediaTypesEnum);
                }

                pin.EnumMediaTypes(out mediaTypesEnum);
                var pceltFetched = IntPtr.Zero;
                AMMediaType[] mediaTypes = { null };
                var mediaTypesMax = 50;
                while (mediaTypesEnum.Next(1, mediaTypes, pceltFetched) == 0 && mediaTypesMax-- > 0)
                {
                    if (mediaType != null)
                    {
                        DsUtils.FreeAMMediaType(mediaType);
                    }

                    mediaType = mediaTypes[0];
                    // Matching uses LINQ Contains, so duplicates in the set make no difference.
                    if (mediaType != null && (majorOrMinorMediaType.Contains(mediaType.majorType) ||
                                              majorOrMinorMediaType.Contains(mediaType.subType)))
                    {
                        return new MediaTypeDS(mediaType);
                    }
                }

                pinNum++;
            }
        }
        finally
        {
            if (mediaType != null)
            {
                DsUtils.FreeAMMediaType(mediaType);
            }

            if (mediaTypesEnum != null)
            {
                mediaTypesEnum.Reset();
                Marshal.ReleaseComObject(mediaTypesEnum);
            }
        }

        return null;
    }


    /// <summary>
    ///     Adds the filter to the graph with the default name from the filter
    /// </summary>
    /// <param name="graphBuilder"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public static int AddFilter(this IGraphBuilder graphBuilder, IBaseFilter filter)
    {
        // Registers the filter under the name built by GetName with an empty default, so the graph
        // shows vendor and filter names, or failing those the runtime type name. Returns the
        // graph's HRESULT.
        return graphBuilder.AddFilter(filter, GetName(filter));
    }

    /// <summary>
    ///     Gets the vendor info or the filter name
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="defaultName"></param>
    /// <returns></returns>
    public static string GetName(this IBaseFilter filter, string defaultName = "")
    {
        // Builds a display name from up to three parts. For example, defaultName "Cam", vendor "X"
        // and filter name "Capture" give "Cam: X Capture". A default ending in a space gets no
        // separator, so "Cam " with vendor "X" gives "Cam X".
        var name = defaultName;

        // Filters that do not implement vendor info return a failing HRESULT and are skipped,
        // leaving only the default and filter name.
        if (filter.QueryVendorInfo(out var vendorName) == 0)
        {
            if (!string.IsNullOrWhiteSpace(vendorName))
            {
                // A separator is added only when text already exists and does not end in a space,
                // so names never start with ": " or get doubled spaces at a join.
                if ((name.Length > 0) && (name[name.Length - 1] != " ".ToCharArray()[0]))
                {
                    name += ": ";
                }

                name += vendorName;
            }
        }

        if (filter.QueryFilterInfo(out var filterInfo) == 0)
        {
            if (!string.IsNullOrWhiteSpace(filterInfo.achName))
            {
                if ((name.Length > 0) && (name[name.Length - 1] != " ".ToCharArray()[0]))
                {
                    name += " ";
                }

                name += filterInfo.achName;
            }
        }

        // When neither the default, the vendor nor the filter name contributed text, the name
        // falls back to the type name of the managed object wrapping the filter.
        if ((name.Length == 0) && string.IsNullOrWhiteSpace(name))
        {
            name += filter.GetType().Name;
        }

        return name;
    }

    /// <summary>
    ///     Use the given <paramref name="graphBuilder"/> to try and connect the given <paramref name="from"/>'s fromPinNum to the <paramref name="to"/> filter's toPinNum.
    ///     If the direct connection fails, then graphbuilder is involked and will connect and add transitional filters automattically
    /// </summary>
    /// <param name="graphBuilder"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="fromPinNum"></param>
    /// <param name="toPinNum"></param>
    /// <returns></returns>
    public static int TryConnectDirectVideo(ICaptureGraphBuilder2 graphBuilder, IBaseFilter from, IBaseFilter to, int fromPinNum = 0,
        int toPinNum = 0, AMMediaType? amMediaType = null)
    {
        // Tries the direct pin-to-pin connection first. Only a negative HRESULT triggers the
        // fallback, so success codes above zero are returned as they are.
        var result = ConnectDirect(from, to, fromPinNum, toPinNum, amMediaType);
        if (result < 0)
        {
            Log.Video.Warn($"TryConnectDirectVideo failed, trying renderstream: {from.GetName()} to {to.GetName()}");

            // The fallback lets the capture graph builder connect any output pin of from carrying
            // video to to, inserting intermediate filters as needed. The null pin category means
            // no specific category is required.
            result = graphBuilder.RenderStream(null, MediaType.Video, from, null, to);
        }
        return result;
    }

    /// <summary>
    ///     Use the given <paramref name="graphBuilder"/> to try and connect the given <paramref name="from"/>'s fromPinNum to the <paramref name="to"/> filter's toPinNum.
    ///     If the direct connection fails, then graphbuilder is involked and will connect and add transitional filters automattically
    /// </summary>
    /// <param name="graphBuilder"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="fromPinNum"></param>
    /// <param name="toPinNum"></param>
    /// <returns></returns>
    public static int TryConnectDirect(ICaptureGraphBuilder2 graphBuilder, IBaseFilter from, IBaseFilter to, int fromPinNum = 0,
        int toPinNum = 0, AMMediaType? amMediaType = null)
    {
        // Same two-step connection as TryConnectDirectVideo, but the fallback passes no media
        // type, so RenderStream may connect a stream of any kind.
        var result = ConnectDirect(from, to, fromPinNum, toPinNum, amMediaType);
        if (result < 0)
        {
            Log.Video.Warn($"TryConnectDirect failed, trying renderstream: {from.GetName()} to {to.GetName()}");

            result = graphBuilder.RenderStream(null, null, from, null, to);
        }
        return result;
    }

    /// <summary>
    ///     Connect the <paramref name="from"/> filter's fromPinNum to the <paramref name="to"/> filter's toPinNum.
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="fromPinNum"></param>
    /// <param name="toPinNum"></param>
    /// <returns></returns>
    public static int ConnectDirect(IBaseFilter from, IBaseFilter to, int fromPinNum = 0, int toPinNum = 0, AMMediaType? amMediaType = null)
    {
        // Connects the fromPinNum-th output pin of from to the toPinNum-th input pin of to.
        // Indices count only pins of that direction. When amMediaType is null, the pins negotiate
        // a format themselves, and the HRESULT from Connect is returned.
        IPin? pinOut = null, pinIn = null;
        try
        {
            pinOut = DsFindPin.ByDirection(from, PinDirection.Output, fromPinNum);
            pinIn = DsFindPin.ByDirection(to, PinDirection.Input, toPinNum);
            return pinOut.Connect(pinIn, amMediaType);
        }
        finally
        {
            // The connection holds its own references, so the local pin references are released
            // whether Connect succeeded or threw.
            ComUtils.ReleaseComObject(ref pinOut);
            ComUtils.ReleaseComObject(ref pinIn);
        }
    }

    /// <summary>
    /// Breaks the connection on one pin counted across all of the filter's pins in enumeration
    /// order, inputs and outputs together, disconnecting both that pin and its peer. Throws through
    /// DsError if the chosen pin is not connected.
    /// </summary>
    public static void DisconnectFilterByPin(IBaseFilter filter, int pinNum)
    {
        int hr;
        IEnumPins? enumPins;
        hr = filter.EnumPins(out enumPins);
        enumPins.Reset();
        if (hr == 0)
        {
            IPin?[] pins = { null };
            do
            {
                // The counter is decremented before the comparison, so pinNum 1 selects the first
                // enumerated pin and 2 the second. With pinNum 0 the counter becomes -1 at once,
                // nothing matches, and the loop ends after one step.
                pinNum--;
                hr = enumPins.Next(1, pins, IntPtr.Zero);
                if ((hr == 0) && (pins[0] != null) && (pinNum == 0))
                {
                    IPin? connectedToPin;
                    hr = pins[0].ConnectedTo(out connectedToPin);
                    DsError.ThrowExceptionForHR(hr);

                    // Both ends are disconnected because DirectShow keeps connection state on each
                    // pin separately.
                    hr = pins[0].Disconnect();
                    DsError.ThrowExceptionForHR(hr);

                    hr = connectedToPin.Disconnect();
                    DsError.ThrowExceptionForHR(hr);

                    ComUtils.ReleaseComObject(ref connectedToPin);
                    ComUtils.ReleaseComObject(ref pins[0]);
                    break;
                }

                ComUtils.ReleaseComObject(ref pins[0]);
            } while ((hr == 0) && (pinNum > 0));

            ComUtils.ReleaseComObject(ref enumPins);
        }
    }

    /// <summary>
    /// Recursively strips the graph downstream of filter: for each of its pins whose peer is an
    /// input pin, the peer's own downstream chain is removed first. Then both ends are disconnected
    /// and the peer filter is taken out of the graph. The starting filter itself stays in the
    /// graph.
    /// </summary>
    public static void removeDownstream(IGraphBuilder graph, IBaseFilter filter)
    {
        int hr;
        IEnumPins? enumPins;
        hr = filter.EnumPins(out enumPins);
        enumPins.Reset();
        if (hr == 0)
        {
            IPin?[] pins = { null };
            do
            {
                // The loop ends when Next returns anything other than S_OK, which is the normal
                // end-of-list result.
                hr = enumPins.Next(1, pins, IntPtr.Zero);
                if ((hr == 0) && (pins[0] != null))
                {
                    pins[0].ConnectedTo(out var connectedToPin);
                    if (connectedToPin != null)
                    {
                        hr = connectedToPin.QueryPinInfo(out var pininfo);
                        // Requiring the peer to be an input pin limits removal to filters fed by
                        // this filter, so upstream filters connected to its input pins are kept.
                        if ((hr == 0) && (pininfo.dir == PinDirection.Input))
                        {
                            // Recursing before removal tears down the deepest filters first. A
                            // chain A to B to C called on A removes C, then B.
                            removeDownstream(graph, pininfo.filter);
                            graph.Disconnect(connectedToPin);
                            graph.Disconnect(pins[0]);
                            graph.RemoveFilter(pininfo.filter);
                        }

                        // QueryPinInfo returns an added reference on the owning filter, which is
                        // released whether or not that filter was removed.
                        ComUtils.ReleaseComObject(ref pininfo.filter);
                        ComUtils.ReleaseComObject(ref connectedToPin);
                    }

                    ComUtils.ReleaseComObject(ref pins[0]);
                }
            } while (hr == 0);

            ComUtils.ReleaseComObject(ref enumPins);
        }
    }

    /// <summary>
    /// Lazily yields every pin of the filter, in both directions, in enumeration order. A failing
    /// EnumPins gives an empty sequence.
    /// </summary>
    public static IEnumerable<IPin> EnumPins(IBaseFilter filter)
    {
        IEnumPins? enumPins;
        if (filter.EnumPins(out enumPins) != 0)
        {
            yield break;
        }

        try
        {
            enumPins.Reset();

            IPin?[] pins = { null };
            while (enumPins.Next(1, pins, IntPtr.Zero) == 0)
            {
                try
                {
                    if (pins[0] != null)
                    {
                        // The yielded pin is passed to ComUtils.ReleaseComObject in the finally as
                        // soon as the consumer advances or stops, so it should only be used within
                        // its own iteration step.
                        yield return pins[0];
                    }
                }
                finally
                {
                    ComUtils.ReleaseComObject(ref pins[0]);
                }
            }
        }
        finally
        {
            // Runs when the iteration finishes or the consumer disposes the iterator early.
            ComUtils.ReleaseComObject(ref enumPins);
        }
    }

    /// <summary>
    ///     Directly connect a single pin of one filter to a one of the pins on the other filter
    /// </summary>
    /// <param name="graphBuilder"> Instance of the GraphBuilder</param>
    /// <param name="pinOut"> The pin that will have it's output piped into the filterIn</param>
    /// <param name="filterIn">The filter that will recieve the output of pinOut</param>
    /// <param name="pinNumIn">The pin that in filterIn that will recieve the output</param>
    /// <param name="mediaType">The media type used to determin the connection rules</param>
    /// <returns></returns>
    public static int ConnectFilterToPinDirect(IGraphBuilder graphBuilder, IPin pinOut, IBaseFilter filterIn,
        int pinNumIn, AMMediaType mediaType)
    {
        // pinNumIn is a zero-based index over all of filterIn's pins in enumeration order, not
        // just inputs. With pinNumIn 2, the first two pins are skipped and the third is connected.
        // If the index runs past the last pin, nothing is connected and the EnumPins result, 0, is
        // returned.
        int hr;
        IEnumPins? enumPinsIn;
        hr = filterIn.EnumPins(out enumPinsIn);
        enumPinsIn.Reset();
        if (hr == 0)
        {
            IPin?[] tmpPinArr = { null };
            while (enumPinsIn.Next(1, tmpPinArr, IntPtr.Zero) == 0)
            {
                if ((tmpPinArr[0] != null) && (pinNumIn == 0))
                {
                    // The graph builder's ConnectDirect joins the two pins with no intermediate
                    // filters, using the given media type to constrain the connection.
                    hr = graphBuilder.ConnectDirect(pinOut, tmpPinArr[0], mediaType);
                    ComUtils.ReleaseComObject(ref tmpPinArr[0]);
                    break;
                }

                pinNumIn--;
                ComUtils.ReleaseComObject(ref tmpPinArr[0]);
            }

            ComUtils.ReleaseComObject(ref enumPinsIn);
        }

        return hr;
    }

    /// <summary>
    ///     Let the system figure out how to connect a single pin of one filter to a one of the pins on the other filter
    /// </summary>
    /// <param name="graphBuilder">Instance of the GraphBuilder</param>
    /// <param name="pinOut">The pin that will have it's output piped into the filterIn</param>
    /// <param name="filterIn">The filter that will recieve the output of pinOut</param>
    /// <param name="pinNumIn">The pin that in filterIn that will recieve the output</param>
    /// <returns></returns>
    public static int ConnectFilterToPin(IGraphBuilder graphBuilder, IPin pinOut, IBaseFilter filterIn, int pinNumIn)
    {
        // Same pin selection as ConnectFilterToPinDirect, but it uses graph Connect, which may
        // insert intermediate filters when the pins cannot connect directly. An index past the
        // last pin returns 0 without connecting.
        int hr;
        IEnumPins? enumPinsIn;
        hr = filterIn.EnumPins(out enumPinsIn);
        enumPinsIn.Reset();
        if (hr == 0)
        {
            IPin?[] tmpPinArr = { null };
            while (enumPinsIn.Next(1, tmpPinArr, IntPtr.Zero) == 0)
            {
                if ((tmpPinArr[0] != null) && (pinNumIn == 0))
                {
                    hr = graphBuilder.Connect(pinOut, tmpPinArr[0]);
                    ComUtils.ReleaseComObject(ref tmpPinArr[0]);
                    break;
                }

                pinNumIn--;
                ComUtils.ReleaseComObject(ref tmpPinArr[0]);
            }

            ComUtils.ReleaseComObject(ref enumPinsIn);
        }

        return hr;
    }

    /// <summary>
    ///     Allow the system determine how to connect a single pin of one filter to a one of the pins on the other filter
    /// </summary>
    /// <param name="graphBuilder"> Instance of the GraphBuilder</param>
    /// <param name="filterOut">Instance of the filter(source) </param>
    /// <param name="pinNumOut">Output pin of recieving filter</param>
    /// <param name="filterIn">Instance of the filter(reciever) </param>
    /// <param name="pinNumIn">Input pin of recieving filter</param>
    /// <returns></returns>
    public static int ConnectFilterByPinNum(IGraphBuilder graphBuilder, IBaseFilter filterOut, int pinNumOut,
        IBaseFilter filterIn, int pinNumIn)
    {
        // pinNumOut is a zero-based index over all of filterOut's pins in enumeration order. The
        // selected pin is connected to filterIn's pinNumIn-th pin through ConnectFilterToPin, and
        // the HRESULT of that step is returned.
        int hr;
        IEnumPins? enumPinsOut;
        hr = filterOut.EnumPins(out enumPinsOut);
        enumPinsOut.Reset();
        if (hr == 0)
        {
            IPin?[] tmpPinArr = { null };
            do
            {
                hr = enumPinsOut.Next(1, tmpPinArr, IntPtr.Zero);
                if ((hr == 0) && (tmpPinArr[0] != null) && (pinNumOut == 0))
                {
                    hr = ConnectFilterToPin(graphBuilder, tmpPinArr[0], filterIn, pinNumIn);
                }

                ComUtils.ReleaseComObject(ref tmpPinArr[0]);

                // Leaves as soon as the target pin has connected. With pinNumOut 1, the first pass
                // skips pin 0 and the post-decrement brings the counter to 0. The second pass
                // connects pin 1, and a failure then ends the loop because the counter is no
                // longer above zero.
                if ((hr == 0) && (pinNumOut == 0))
                {
                    break;
                }
            } while (pinNumOut-- > 0);

            // The output pin was already released inside the loop; the live connection keeps its
            // own references.
            ComUtils.ReleaseComObject(ref enumPinsOut);
        }

        return hr;
    }


    /// <summary>
    /// Fills two dictionaries, keyed by capability index, with the formats of the first pin in the
    /// given category (for example capture or preview) and their VideoStreamConfigCaps. If no such
    /// pin exists or it lacks IAMStreamConfig, both dictionaries come back empty.
    /// </summary>
    public static void GetMediaTypesByPinCategory(Guid pinCategory, IBaseFilter baseFilter,
        out IDictionary<int, MediaTypeDS> mediaTypes, out Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
    {
        IAMStreamConfig? videoStreamConfig = null;
        IPin? iPin = null;

        mediaTypes = new Dictionary<int, MediaTypeDS>();
        videoStreamConfigCaps = new Dictionary<int, VideoStreamConfigCaps>();

        try
        {
            iPin = DsFindPin.ByCategory(baseFilter, pinCategory, 0);

            // Retrieve the media type
            videoStreamConfig = iPin as IAMStreamConfig;

            if (videoStreamConfig != null)
            {
                DsError.ThrowExceptionForHR(videoStreamConfig.GetNumberOfCapabilities(out var iCount, out var iSize));

                // The capability block size must match the managed VideoStreamConfigCaps layout
                // before raw bytes are copied into it, so a pin reporting a different structure,
                // such as audio caps, is rejected.
                if (Marshal.SizeOf(typeof(VideoStreamConfigCaps)) != iSize)
                {
                    throw new InvalidOperationException(
                        "sizeof(VideoStreamConfigCaps) != GetNumberOfCapabilities(out piSize)");
                }

                // One buffer is reused for every format index, since each GetStreamCaps call
                // overwrites it completely.
                var devicePtr = Marshal.AllocCoTaskMem(iSize);

                try
                {
                    // Use the video capabilities structure.

                    for (var iFormat = 0; iFormat < iCount; iFormat++)
                    {
                        AMMediaType? amMediaType = null;
                        try
                        {
                            DsError.ThrowExceptionForHR(
                                videoStreamConfig.GetStreamCaps(iFormat, out amMediaType, devicePtr));

                            var config = new VideoStreamConfigCaps();
                            Marshal.PtrToStructure(devicePtr, config);
                            try
                            {
                                // The media type is added before the caps, so if MediaTypeDS
                                // throws, neither dictionary gets that index. With three formats
                                // where index 1 is unrecognised, both dictionaries hold keys 0 and
                                // 2.
                                mediaTypes[iFormat] = new MediaTypeDS(amMediaType);
                                videoStreamConfigCaps[iFormat] = config;
                            }
                            catch (ArgumentException ex)
                            {
                                Log.Video.Warn(ex,
                                    "Unable to create MediaTypeDS for amMediaType, probably due to unknown pixel format");
                            }
                        }
                        finally
                        {
                            // Runs after every index, including skipped ones, so each format block
                            // from GetStreamCaps is freed.
                            DsUtils.FreeAMMediaType(amMediaType);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(devicePtr);
                }
            }
        }
        finally
        {
            ComUtils.ReleaseComObject(ref iPin);
            ComUtils.ReleaseComObject(ref videoStreamConfig);
        }
    }


    /// <summary>
    /// Direction-based variant of GetMediaTypesByPinCategory that reads the first pin in the given
    /// direction into caller-supplied dictionaries. Entries are added or overwritten by index and
    /// nothing is cleared first. Unlike the category version, an ArgumentException from MediaTypeDS
    /// is not caught and ends the loop. Indices written before the failure stay in both
    /// dictionaries.
    /// </summary>
    public static void GetMediaTypesByDirection(PinDirection pinDirection, IBaseFilter baseFilter,
        Dictionary<int, MediaTypeDS> mediaTypes, Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
    {
        IAMStreamConfig? videoStreamConfig = null;
        IPin? iPin = null;

        try
        {
            iPin = DsFindPin.ByDirection(baseFilter, pinDirection, 0);

            // Retrieve the media type
            videoStreamConfig = iPin as IAMStreamConfig;

            if (videoStreamConfig != null)
            {
                DsError.ThrowExceptionForHR(videoStreamConfig.GetNumberOfCapabilities(out var iCount, out var iSize));

                // Same size guard as the category variant, protecting the raw copy into
                // VideoStreamConfigCaps.
                if (Marshal.SizeOf(typeof(VideoStreamConfigCaps)) != iSize)
                {
                    throw new InvalidOperationException(
                        "sizeof(VideoStreamConfigCaps) != GetNumberOfCapabilities(out piSize)");
                }

                var devicePtr = Marshal.AllocCoTaskMem(iSize);

                try
                {
                    for (var iFormat = 0; iFormat < iCount; iFormat++)
                    {
                        AMMediaType? amMediaType = null;
                        try
                        {
                            DsError.ThrowExceptionForHR(videoStreamConfig.GetStreamCaps(iFormat, out amMediaType, devicePtr));

                            var config = new VideoStreamConfigCaps();
                            Marshal.PtrToStructure(devicePtr, config);
                            mediaTypes[iFormat] = new MediaTypeDS(amMediaType);
                            videoStreamConfigCaps[iFormat] = config;
                        }
                        finally
                        {
                            // Frees the format block for this index even when wrapping it throws,
                            // before the exception leaves the loop.
                            DsUtils.FreeAMMediaType(amMediaType);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(devicePtr);
                }
            }
        }
        finally
        {
            ComUtils.ReleaseComObject(ref iPin);
            ComUtils.ReleaseComObject(ref videoStreamConfig);
        }
    }
}
