/*
 * Finds a DirectShow filter for an audio device identifier, and maps WinMM wave-in device numbers
 * to Core Audio endpoint ids. For capture devices it walks the DirectX.Capture audio input filters
 * and reads the WaveInId, DSGuid and EndpointGuid values through the string GetProperty overload.
 * That overload parses the display name into a moniker and hands it to the IMoniker overload,
 * which reads the property bag. When EndpointGuid is empty, the endpoint id is derived from the
 * wave-in number through waveInMessage. Playback devices skip monikers and activate an IBaseFilter
 * directly on the Core Audio device.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using DirectShowLib;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Win32;
using Vanara.InteropServices;
using Vanara.PInvoke;

// ReSharper disable InconsistentNaming

namespace MelraLin.Video.DirectShow.Extensions;

public static class AudioDeviceExtensions
{
    /// <summary>
    /// Either returns a filter or throws. A capture device with no matching moniker leaves the loop
    /// and reaches the break, then the exception after the switch.
    /// </summary>
    public static IBaseFilter? CreateDirectXCaptureFilter(this AudioDeviceIdentifier id)
    {
        switch (id.Type)
        {
            case AudioDeviceTypeEnum.Capture:
            {
                var devices = new DirectX.Capture.Filters();
                foreach (DirectX.Capture.Filter device in devices.AudioInputDevices)
                {
                    var waveInId         = GetProperty(device.MonikerString, "WaveInId");
                    var dsGuid           = GetProperty(device.MonikerString, "DSGuid");
                    // A missing EndpointGuid becomes an empty string, so the wave-in fallback
                    // below can fire. The string overload returns null when binding or parsing
                    // fails, and an empty string when the bag read fails.
                    var coreAudioGuidStr = GetProperty(device.MonikerString, "EndpointGuid") ?? string.Empty;
                    if ((string.IsNullOrWhiteSpace(coreAudioGuidStr)) && (!string.IsNullOrWhiteSpace(waveInId)))
                    {
                        // int.Parse runs outside the try below, so a non-numeric WaveInId throws
                        // FormatException unwrapped.
                        coreAudioGuidStr = GetWaveInEndpointCoreAudioId(int.Parse(waveInId));
                    }
                    try
                    {
                        // A device matches if the DirectSound guid text equals the identifier
                        // exactly, or if both parse to equal Guids. Because of short-circuiting,
                        // new Guid(id.Identifier) runs only after TryParse succeeds, and its
                        // FormatException is wrapped by the catch.
                        if ((id.Identifier.Equals(dsGuid)) || (Guid.TryParse(coreAudioGuidStr, out var coreAudioGuid) && new Guid(id.Identifier).Equals(coreAudioGuid)))
                        {
                            var source = (IBaseFilter?)Marshal.BindToMoniker(device.MonikerString);
                            return source;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while matching or binding ends the whole search rather than
                        // moving on to the next device. waveInId and dsGuid are attached to help
                        // tell which device failed.
                        var exception = new InvalidOperationException("Failed to get matching directshow filter", e)
                                       .AddData(waveInId, nameof(waveInId))
                                       .AddData(dsGuid, nameof(dsGuid));
                        throw exception;
                    }
                }
                break;
            }
            case AudioDeviceTypeEnum.Playback:
            {
                Guid       type = typeof(IBaseFilter).GUID;
                HRESULT    hres;
                IBaseFilter device;
                object?    activated = null;
                // The enumerator is released when the using block ends, after the filter object
                // has already been taken out of activated.
                using (var enumeratorReleaser = ComReleaserFactory.Create((Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator)new Vanara.PInvoke.CoreAudio.MMDeviceEnumerator()))
                {
                    var deviceOut = enumeratorReleaser.Item.GetDevice(id.Identifier);
                    if (deviceOut == null)
                        throw new NotSupportedException("Failed to create IMMDevice for identifier").AddData(id, nameof(id));

                    // The IMMDevice is asked for the IBaseFilter interface id, so the object it
                    // returns can be used as a DirectShow filter.
                    hres = deviceOut.Activate(ref type,
                                              Vanara.PInvoke.Ole32.CLSCTX.CLSCTX_ALL,
                                              IntPtr.Zero,
                                              ref activated);
                    // A failing HRESULT throws here, before the null check on activated.
                    hres.ThrowIfFailed();
                    device = (IBaseFilter?)activated ?? throw new InvalidOperationException("device.Activate returned null filter object")
                                                       .AddData(id, nameof(id));
                }
                return device;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
        throw new InvalidOperationException("Unable to match/find DirectShow filter for audio device")
             .AddData(id, nameof(id));
    }

    /// <summary>
    /// Returns the first moniker in the video compressor category, or null when the enumerator
    /// yields nothing. The enumerator is released in every path.
    /// </summary>
    private static IMoniker GetAnyMoniker()
    {
        /*
           Another possible category is the FilterCategory.VideoCompressorCategory
           for video compressors. This searches for video input and video compressor devices. You can add to the list
           with defined filters from uuids.h. Just a reminder that device names are localized.
         */
        var         category  = FilterCategory.VideoCompressorCategory;
        IEnumMoniker? classEnum = null;
        IMoniker[]? moniker = [null!];
        try
        {
            ICreateDevEnum? enumDev = (ICreateDevEnum)new CreateDevEnum();
            var res = enumDev!.CreateClassEnumerator(category, out classEnum, 0);
            // CreateClassEnumerator returns S_FALSE when the category is empty. That value is
            // non-zero, so an empty category throws here.
            if (res != 0)
            {
                throw new NotSupportedException("No devices of the category");
            }
            var n = IntPtr.Zero;
            res = classEnum!.Next(1, moniker, n);
            if (res != 0)
            {
                moniker[0] = null!;
            }
            return moniker[0];
        }
        finally
        {
            if (classEnum != null)
            {
                Marshal.ReleaseComObject(classEnum);
            }
        }
    }

    /// <summary>
    /// A failing Read HRESULT is turned into an exception and then caught, so failures, null values
    /// and empty values all return an empty string. The bag is released in finally.
    /// </summary>
    private static string? GetProperty(IMoniker moniker, string propertyName)
    {
        object? bag = null;
        try
        {
            var retval = typeof(IPropertyBag).GUID;
            moniker.BindToStorage(null, null, ref retval, out bag);
            
            var hr = ((IPropertyBag?)bag)!.Read(propertyName, out var returnValue, null);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            string? ret = returnValue?.ToString();
            if (ret == null || ret.Length < 1)
            {
                return string.Empty;
            }
            return ret;
        }
        catch (Exception)
        {
            return "";
        }
        finally
        {
            if (bag != null)
            {
                Marshal.ReleaseComObject(bag);
            }
        }
    }

    /// <summary>
    /// Unlike the IMoniker overload, this returns null when the bind context can't be created or
    /// the display name can't be parsed.
    /// </summary>
    private static string? GetProperty(string monikerString, string property)
    {
        IMoniker? moniker = null;
        IBindCtx? bindCtx = null;
        try
        {
            HRESULT r;
            r = Ole32.CreateBindCtx(0,
                                    out bindCtx);
            
            if (r != 0 || bindCtx == null)
            {
                return null;
            }
            uint  p = 0;
            r = Ole32.MkParseDisplayName(bindCtx, monikerString, ref p, ref moniker);
            if (r != 0)
            {
                return null;
            }
            return GetProperty(moniker!, property);
        }
        finally
        {
            if (moniker != null)
            {
                Marshal.ReleaseComObject(moniker);
            }
            if (bindCtx != null)
            {
                Marshal.ReleaseComObject(bindCtx);
            }
        }
    }

    /// <summary>
    /// Works in two steps: it first asks the driver for the size in bytes of the function instance
    /// id, then reads the id into a CoTaskMem buffer of that size. Either failure returns an empty
    /// string.
    /// </summary>
    public static unsafe string? GetWaveInEndpointCoreAudioId(int devNumber)
    {
        /*
          WINMM device number does not match MMDevice Core Audio id

          https://stackoverflow.com/questions/12886417/how-to-get-microphone-wave-in-id-and-device-name-from-imaadriver
         */
        var endpointId       = string.Empty;
        var pathSchemeLength = 0; // in bytes
        // The device number is passed where a wave-in handle would go, and the size is written
        // into the local through its address.
        var r                = WinMm.waveInMessage((WinMm.HWAVEIN)(nint)devNumber, 2066u /* DRV_QUERYFUNCTIONINSTANCEIDSIZE */, (nint)(&pathSchemeLength), IntPtr.Zero);
        if (r != WinMm.MMRESULT.MMSYSERR_NOERROR)
        {
            // don't know what to write this for can't find example where it could fail
            return string.Empty;
        }
        
        // The buffer is freed when the method returns, after the string has been copied out of it.
        using var buffer = new SafeCoTaskMemHandle((SizeT)pathSchemeLength);
        r = WinMm.waveInMessage((WinMm.HWAVEIN)(nint)devNumber, 2065u /* DRV_QUERYFUNCTIONINSTANCEID */, (IntPtr)buffer, (nint)pathSchemeLength);
        if (r != WinMm.MMRESULT.MMSYSERR_NOERROR)
        {
            return endpointId;
        }
        // Reads the buffer up to its first null character. On Windows it is read as UTF-16.
        endpointId = Marshal.PtrToStringAuto((IntPtr)buffer!);
        return endpointId;
    }
}
