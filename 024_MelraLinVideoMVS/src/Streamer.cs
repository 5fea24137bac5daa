/*
 * Wraps one MvCamCtrl camera device as a video streamer: it creates the native device handle,
 * chooses the video buffer pool, lists the pixel formats the camera offers, and applies a chosen
 * pixel format together with a matching ADCBitDepth. The native handle is created in the
 * constructor, shared by the open and acquisition scopes and the configurator, and destroyed in
 * Dispose. Pixel formats can only be listed or set while the camera is open and not acquiring. A
 * format set through DesiredPixelFormat is stored and applied again by CreateOpenScope on each
 * reopen. Members that read camera state do so under SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.MVS
{
    public sealed class Streamer : VideoStreamerTypedBase<VideoSourceMVS, OpenScope, AcquisitionScope>, IPixelFormatSelector
    {
        /// <summary>
        /// Native device handle owned by this streamer: created in the constructor, handed to every
        /// OpenScope, AcquisitionScope and the configurator, and destroyed only in Dispose.
        /// </summary>
        private readonly MyCamera _camera;
        private readonly VideoSourceIdentifier _id;
        private readonly MyCamera.MV_CC_DEVICE_INFO _stDevInfo;

        private readonly IPrecisionClockFactory _clockFactory;
        private readonly Connectivity _connectivityService;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Guards Dispose so the native destroy call runs at most once.
        /// </summary>
        private bool _isDisposed;

        // Global configurator instance that survives across start/stop cycles
        private readonly Configurator _configurator;

        /// <summary>
        /// Read with Latest() each time a buffer pool is created, so the choice of pool follows the
        /// quick-buffering value at that moment.
        /// </summary>
        private readonly INonBlockingObservable<bool> _isUsingQuickBufferingObs;

        // Desired pixel format setting
        private ImagePixelFormatEnum? _desiredPixelFormat;

        /// <summary>
        /// The camera device is created here rather than on open, so a failure surfaces when the
        /// streamer is built; the base class is told to close the camera on disconnect.
        /// </summary>
        public Streamer(
            VideoSourceIdentifier id,
            MyCamera.MV_CC_DEVICE_INFO stDevInfo,
            IPrecisionClockFactory clockFactory,
            IPrecisionTimerFactory timerFactory,
            Initializer initializer,
            Connectivity connectivityService,
            ISchedulers schedulers,
            IObservable<bool> isUsingQuickBufferingObs)
        : base(id, initializer, clockFactory, timerFactory, closeCameraOnDisconnect: true)
        {
            _id = id;
            _stDevInfo = stDevInfo;

            _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
            _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            // Unlike the three arguments above, this one is not null-checked before the call.
            _isUsingQuickBufferingObs = isUsingQuickBufferingObs.CastToNonBlocking();

            _camera = new MyCamera();

            // Creates the device handle from the device info; ThrowIfError turns a non-MV_OK code
            // into an exception, so no half-built streamer is returned.
            VideoExceptionMVS.ThrowIfError(
                _camera.MV_CC_CreateDevice_NET(ref stDevInfo),
                "MV_CC_CreateDevice_NET");

            // The configurator gets a stream that carries the current OpenScope for every state
            // except Closed and null when Closed, so it can tell whether a live scope is there to
            // write settings to.
            try
            {
                // Create global configurator that survives across start/stop cycles
                _configurator = new Configurator(_camera, id, CurrentState.Select(v => v != StreamerState.Closed ? OpenScope : null).CastToNonBlocking());
            }
            catch
            {
                // If the configurator cannot be built, the device handle created above would
                // otherwise never be released, because no streamer is returned to dispose it; it
                // is destroyed before the exception is rethrown.
                _camera.MV_CC_DestroyDevice_NET();
                throw;
            }
        }

        public MyCamera.MV_CC_DEVICE_INFO DeviceInfo => _stDevInfo;

        /// <summary>
        /// Picks the pool type from two flags. Zero-copy defaults to true when VideoSource is null.
        /// Examples: zero-copy true and quick buffering false gives VideoBufferPoolZeroCopy; quick
        /// buffering true gives the copying pool and a warning; zero-copy false gives the copying
        /// pool, silently. The caller receives an owning Ref.
        /// </summary>
        public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
        {
            // Only a snapshot; later changes to quick buffering do not affect a pool already
            // returned.
            var isQuickBuffering = _isUsingQuickBufferingObs.Latest();

            var imageAllocator = new NativeImageAllocator(null);

            // Check if zero-copy buffering is enabled in settings
            var useZeroCopyBuffering = VideoSource?.SettingsMVS.UseZeroCopyBuffering2 ?? true;

            // Warns only in the case where the requested zero-copy mode is overridden; the branch
            // below still falls back to copying.
            if (useZeroCopyBuffering && isQuickBuffering)
            {
                Log.Video.Warn("Unable to use zero-copy video sink because quick buffering is enabled");
            }

            if (!isQuickBuffering && useZeroCopyBuffering)
            {
                // Zero-copy mode: embed buffer pool in camera's data stream completion handler
                return Ref.Own<IVideoBufferPool>(new VideoBufferPoolZeroCopy(imageAllocator, VideoSourceIdentifier.ToString(), _schedulers));
            }
            else
            {
                // Zero-copy disabled or quick buffering enabled: use copying approach with streaming compression
                return Ref.Own<IVideoBufferPool>(new VideoBufferPoolCopyingConstSize(imageAllocator, imageAllocator, VideoSourceIdentifier.ToString(), _schedulers));
            }
        }

        /// <summary>
        /// Returns the union of formats over every ADC bit depth the camera accepts, then restores
        /// the ADC and pixel format it found. Returns an empty list when the camera is closed,
        /// while acquiring, or on any exception. Without an ADCBitDepth node it just reports the
        /// formats at the current setting.
        /// </summary>
        public IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormats()
        {
            lock (SyncRoot)
            {
                // No open scope means no GenApi description and no usable device session to query.
                if (OpenScope == null)
                {
                    return Array.Empty<ImagePixelFormatEnum>();
                }

                // The sweep below rewrites ADCBitDepth and PixelFormat, which the camera must not
                // do under a running acquisition.
                if (AcquisitionScope != null)
                {
                    Log.Video.Warn("Cannot enumerate pixel formats while acquisition is running");
                    return Array.Empty<ImagePixelFormatEnum>();
                }

                try
                {
                    // Check if ADCBitDepth exists
                    var adcBitDepthDescription = OpenScope.GenApiDescription.TryGet<IEnumerationType>("ADCBitDepth");
                    // Cameras without this node have a single format list, so one query is enough.
                    if (adcBitDepthDescription == null)
                    {
                        return GetAvailablePixelFormatsAtCurrentAdc();
                    }

                    // Save original values so we can restore them
                    var originalAdcValue = new MyCamera.MVCC_ENUMVALUE();
                    // If the original ADC value cannot be read it could not be restored, so the
                    // sweep is skipped and only the current formats are returned.
                    var ret = _camera.MV_CC_GetEnumValue_NET("ADCBitDepth", ref originalAdcValue);
                    if (ret != MyCamera.MV_OK)
                    {
                        Log.Video.Warn($"Failed to get current ADCBitDepth: error code {ret}");
                        return GetAvailablePixelFormatsAtCurrentAdc();
                    }

                    // PixelFormat is saved as well, so that any change the ADC sweep causes to it
                    // is undone in the finally block.
                    var originalPixelFormat = new MyCamera.MVCC_ENUMVALUE();
                    ret = _camera.MV_CC_GetEnumValue_NET("PixelFormat", ref originalPixelFormat);
                    if (ret != MyCamera.MV_OK)
                    {
                        Log.Video.Warn($"Failed to get current PixelFormat: error code {ret}");
                        return GetAvailablePixelFormatsAtCurrentAdc();
                    }

                    var originalAdcEnum = originalAdcValue.nCurValue;
                    var originalPixelFormatEnum = originalPixelFormat.nCurValue;

                    Log.Video.Debug($"Saving original state: ADC=0x{originalAdcEnum:X}, PixelFormat=0x{originalPixelFormatEnum:X}");

                    // A set, because the same format is usually reported at several ADC depths.
                    var allFormats = new HashSet<ImagePixelFormatEnum>();

                    // Collect all ADC entries with their bit depths
                    var adcEntries = new List<(IEnumEntryType entry, int bitDepth, uint value)>();
                    foreach (var entry in adcBitDepthDescription.Entries)
                    {
                        // An entry with neither Name nor Symbolic becomes an empty string, matches
                        // no depth and is dropped.
                        var name = entry.Name ?? entry.Symbolic ?? "";
                        var bitDepth = 0;
                        // Checks run in the order 12, 10, 8, and the first match wins. Example:
                        // "Bits_12" gives 12; a name containing "8" but neither "12" nor "10"
                        // gives 8.
                        if (name.Contains("12", StringComparison.Ordinal))
                        {
                            bitDepth = 12;
                        }
                        else if (name.Contains("10", StringComparison.Ordinal))
                        {
                            bitDepth = 10;
                        }
                        else if (name.Contains('8'))
                        {
                            bitDepth = 8;
                        }

                        // Entries are kept only when a depth was found and Value parses as uint,
                        // because that number is what gets written to the camera.
                        if (bitDepth > 0 && uint.TryParse(entry.Value, out var enumValue))
                        {
                            adcEntries.Add((entry, bitDepth, enumValue));
                            Log.Video.Debug($"ADC entry for format enum: Name='{entry.Name}', Value={enumValue}, BitDepth={bitDepth}");
                        }
                    }

                    // Sort by bit depth descending to prioritize higher bit depths
                    adcEntries.Sort((a, b) => b.bitDepth.CompareTo(a.bitDepth));

                    // The try/finally ensures the camera is put back to its saved ADC and pixel
                    // format even if a query throws. ADC is restored before PixelFormat, because
                    // the formats on offer depend on the ADC setting, as this sweep itself relies
                    // on.
                    try
                    {
                        // Iterate through each ADC bit depth option
                        foreach (var (entry, bitDepth, enumValue) in adcEntries)
                        {
                            // Set ADC to this bit depth
                            ret = _camera.MV_CC_SetEnumValue_NET("ADCBitDepth", enumValue);
                            if (ret != MyCamera.MV_OK)
                            {
                                // A depth the camera refuses is skipped, so it adds nothing to the
                                // union.
                                Log.Video.Debug($"Could not set ADCBitDepth to {bitDepth}-bit (value={enumValue}), skipping");
                                continue;
                            }

                            Log.Video.Debug($"Set ADCBitDepth to {bitDepth}-bit, querying formats...");

                            // Query available formats at this ADC setting
                            var formatsAtThisAdc = GetAvailablePixelFormatsAtCurrentAdc();
                            foreach (var format in formatsAtThisAdc)
                            {
                                allFormats.Add(format);
                            }
                        }
                    }
                    finally
                    {
                        // Restore original values
                        ret = _camera.MV_CC_SetEnumValue_NET("ADCBitDepth", originalAdcEnum);
                        if (ret != MyCamera.MV_OK)
                        {
                            Log.Video.Warn($"Failed to restore original ADCBitDepth value 0x{originalAdcEnum:X}: error code {ret}");
                        }

                        // A failure to restore is only logged; the caller still receives the
                        // discovered list.
                        ret = _camera.MV_CC_SetEnumValue_NET("PixelFormat", originalPixelFormatEnum);
                        if (ret != MyCamera.MV_OK)
                        {
                            Log.Video.Warn($"Failed to restore original PixelFormat value 0x{originalPixelFormatEnum:X}: error code {ret}");
                        }

                        Log.Video.Debug($"Restored original state: ADC=0x{originalAdcEnum:X}, PixelFormat=0x{originalPixelFormatEnum:X}");
                    }

                    Log.Video.Debug($"Total unique formats discovered: {allFormats.Count}");

                    // Filter: if any color (Bayer) formats were found, exclude mono formats (color cameras don't support mono outputs)
                    // If no color formats were found, return only mono formats
                    var hasBayerFormats = allFormats.Any(f => f.IsBayerFormat());
                    // Same color/mono rule as in GetAvailablePixelFormatsAtCurrentAdc, applied
                    // again to the union; formats that are neither Bayer nor gray are dropped in
                    // both cases.
                    var filteredFormats = allFormats
                        .Where(f => hasBayerFormats ? f.IsBayerFormat() : f.IsGrayFormat())
                        .ToList();

                    Log.Video.Debug($"Filtered to {filteredFormats.Count} formats (camera type: {(hasBayerFormats ? "color" : "mono")})");

                    return filteredFormats.AsReadOnly();
                }
                catch (Exception ex)
                {
                    // The finally block has already tried to restore the camera when this runs;
                    // callers see an empty list instead of an exception.
                    Log.Video.Error(ex, "Failed to enumerate available pixel formats from MVS camera");
                    return Array.Empty<ImagePixelFormatEnum>();
                }
            }
        }

        /// <summary>
        /// Reads the PixelFormat node once and maps its supported values to ImagePixelFormatEnum.
        /// It takes no lock itself; the shown callers hold SyncRoot. Returns an empty list if the
        /// read fails.
        /// </summary>
        private IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormatsAtCurrentAdc()
        {
            var pixelFormatEnumValue = new MyCamera.MVCC_ENUMVALUE();
            var ret = _camera.MV_CC_GetEnumValue_NET("PixelFormat", ref pixelFormatEnumValue);

            if (ret != MyCamera.MV_OK)
            {
                Log.Video.Warn($"Failed to get supported pixel formats from MVS camera: error code {ret}");
                return Array.Empty<ImagePixelFormatEnum>();
            }

            var formats = new List<ImagePixelFormatEnum>();
            // nSupportedNum says how many entries of nSupportValue are valid.
            var supportedCount = (int)pixelFormatEnumValue.nSupportedNum;

            Log.Video.Debug($"MVS PixelFormat query: nSupportedNum={supportedCount}, nCurValue=0x{pixelFormatEnumValue.nCurValue:X}");

            // The loop is bounded by the array length too, so a count larger than the array cannot
            // index past its end.
            for (var i = 0; i < supportedCount && i < pixelFormatEnumValue.nSupportValue.Length; i++)
            {
                var supportedValue = pixelFormatEnumValue.nSupportValue[i];
                try
                {
                    var mvGvspPixelType = (MyCamera.MvGvspPixelType)supportedValue;
                    // GetPixelFormat throws ArgumentOutOfRangeException for values it cannot map;
                    // the catch below logs and skips them, so one unknown value does not stop the
                    // listing.
                    var format = NativeImageMVS.GetPixelFormat(mvGvspPixelType);

                    // Skip packed bit switching modes
                    if (format.IsBayer10BitPackedFormat() || 
                        format.IsBayer12BitUnpackedFormat() ||
                        format.IsGray10BitPackedFormat() || 
                        format.IsGray12BitUnpackedFormat())
                    {
                        Log.Video.Debug($"MVS PixelFormat[{i}]: 0x{supportedValue:X} ({mvGvspPixelType}) -> {format} (skipped)");
                        continue;
                    }

                    Log.Video.Debug($"MVS PixelFormat[{i}]: 0x{supportedValue:X} ({mvGvspPixelType}) -> {format}");
                    formats.Add(format);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Only this exception type is caught per entry; any other error ends the loop
                    // and reaches the caller.
                    Log.Video.Debug($"MVS PixelFormat[{i}]: 0x{supportedValue:X} -> unsupported, skipped");
                }
            }

            // Filter: if any color (Bayer) formats were found, exclude mono formats (color cameras don't support mono outputs)
            // If no color formats were found, return only mono formats
            var hasBayerFormats = formats.Any(f => f.IsBayerFormat());
            // A list that contains any Bayer format keeps only Bayer formats; otherwise it keeps
            // only gray formats. Example: {BayerRG8, Mono8} gives {BayerRG8}; {Mono8, Mono10}
            // gives both.
            var filteredFormats = formats
                .Where(f => hasBayerFormats ? f.IsBayerFormat() : f.IsGrayFormat())
                .ToList();

            Log.Video.Debug($"MVS returning {filteredFormats.Count} pixel formats (camera type: {(hasBayerFormats ? "color" : "mono")})");

            return filteredFormats.AsReadOnly();
        }

        /// <summary>
        /// Debug method to check packed mono enum values
        /// </summary>
        public string DebugMonoPackedEnumValues()
        {
            // Builds text from enum constants only, formatted as 8-digit hex; it does not touch
            // the camera and needs no lock.
            var debug = new StringBuilder();
            debug.AppendLine("MVS SDK Mono Packed Enum Values:");
            debug.AppendLine($"  PixelType_Gvsp_Mono10_Packed = 0x{(uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10_Packed:X8}");
            debug.AppendLine($"  PixelType_Gvsp_Mono12_Packed = 0x{(uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12_Packed:X8}");
            debug.AppendLine($"  PixelType_Gvsp_Mono10 = 0x{(uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10:X8}");
            debug.AppendLine($"  PixelType_Gvsp_Mono12 = 0x{(uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12:X8}");
            return debug.ToString();
        }

        /// <summary>
        /// Writes an ADCBitDepth able to carry the given format and returns whether the camera ends
        /// up with a suitable setting. It returns true without touching the camera when there is no
        /// scope or no ADCBitDepth node. Callers set PixelFormat only after this succeeds.
        /// </summary>
        private bool SetAdcBitDepthForPixelFormat(OpenScope openScope, ImagePixelFormatEnum pixelFormat)
        {
            // A null scope is treated as nothing to configure rather than as an error.
            if (openScope == null)
            {
                return true;
            }

            // Cameras without this node have no ADC setting to match, so any format counts as
            // fine.
            var adcBitDepthDescription = openScope.GenApiDescription.TryGet<IEnumerationType>("ADCBitDepth");
            if (adcBitDepthDescription == null)
            {
                return true;
            }

            // The depth the format needs; the bit-depth parsing and the candidate list come from
            // AdcBitDepthSelection.
            var requiredBitDepth = AdcBitDepthSelection.RequiredBitDepth(pixelFormat);

            // Log all available ADC options for debugging
            Log.Video.Debug($"Enumerating available ADC bit depths for {pixelFormat} (requires >= {requiredBitDepth}-bit):");
            foreach (var entryType in adcBitDepthDescription.Entries)
            {
                Log.Video.Debug($"  ADC entry: Name='{entryType.Name}', Symbolic='{entryType.Symbolic}', Value={entryType.Value}, parsed={AdcBitDepthSelection.ParseEntryBitDepth(entryType.Name ?? entryType.Symbolic)}-bit");
            }

            // Collect candidates and sort by highest ADC first
            var candidates = AdcBitDepthSelection.Candidates(
                adcBitDepthDescription.Entries.Select(e => (name: e.Name ?? e.Symbolic ?? "", value: e.Value)),
                requiredBitDepth);

            // With no candidate, success depends only on the requirement: an 8-bit need is
            // reported as met, while anything higher fails.
            if (candidates.Count == 0)
            {
                Log.Video.Warn($"Could not find suitable ADCBitDepth for {requiredBitDepth}-bit requirement");
                // Example: Mono8 needing 8 bits returns true; a 12-bit format needing 12 returns
                // false, and the setter then throws.
                return requiredBitDepth <= 8; // If only 8-bit needed, ADC settings don't matter
            }

            // Check current value once
            var currentValue = new MyCamera.MVCC_ENUMVALUE();
            // Read once before the loop; a failed read returns false without trying any candidate.
            var ret = _camera.MV_CC_GetEnumValue_NET("ADCBitDepth", ref currentValue);
            if (ret != MyCamera.MV_OK)
            {
                Log.Video.Warn($"Failed to get current ADCBitDepth: error code {ret}");
                return false;
            }

            // Try each candidate until one succeeds
            foreach (var (bitDepth, value, name) in candidates)
            {
                // Check if already set to this value
                if (currentValue.nCurValue == value)
                {
                    // Candidates are walked in the order Candidates returns them, so an earlier
                    // one may be written even when the current value matches a later one. Example:
                    // candidates [12-bit = 2, 10-bit = 1] with current 1 first try writing 2, and
                    // return true at 12 bits if that works.
                    Log.Video.Debug($"ADC bit depth already set to {bitDepth}-bit");
                    return true;
                }

                Log.Video.Info($"Trying ADC bit depth {bitDepth}-bit ({name}) for pixel format {pixelFormat} (required: {requiredBitDepth}-bit)");
                // A refused candidate does not stop the search; the next one is tried.
                ret = _camera.MV_CC_SetEnumValue_NET("ADCBitDepth", value);
                if (ret == MyCamera.MV_OK)
                {
                    Log.Video.Info($"Successfully set ADC bit depth to {bitDepth}-bit for pixel format {pixelFormat}");
                    return true;
                }

                Log.Video.Debug($"Failed to set ADCBitDepth to {bitDepth}-bit: error code {ret}, trying next candidate...");
            }

            // Reached only when every candidate was refused by the camera.
            Log.Video.Warn($"All ADC bit depth candidates failed for pixel format {pixelFormat}");
            return false;
        }

        /// <summary>
        /// Read: the stored format, or the camera's current format when none is stored, or null
        /// when nothing is stored and the camera is closed. Write: allowed only while open and not
        /// acquiring.
        /// </summary>
        public ImagePixelFormatEnum? DesiredPixelFormat
        {
            get
            {
                // The fallback does not store anything, so CreateOpenScope still sees no stored
                // format afterwards.
                lock (SyncRoot)
                {
                    // Return the desired pixel format if set, otherwise fall back to current format
                    return _desiredPixelFormat ??
                           OpenScope?.GetCurrentPixelFormat();
                }
            }
            // On success the value is written to the camera and also stored in
            // _desiredPixelFormat, so CreateOpenScope applies it again after each reopen. The
            // store happens only after both camera writes succeed.
            set
            {
                lock (SyncRoot)
                {
                    // Both checks throw instead of queuing the value, so a format is never stored
                    // without having been applied.
                    if (OpenScope == null)
                    {
                        throw new InvalidOperationException(
                            "Cannot set pixel format when camera is not open. " +
                            "Camera must be in Open state (opened but not started).");
                    }

                    if (AcquisitionScope != null)
                    {
                        throw new InvalidOperationException(
                            "Cannot set pixel format while acquisition is running. " +
                            "Camera must be in Open state (opened but not started).");
                    }

                    // Null clears only the stored format; the camera keeps whatever format it has,
                    // and later opens fall back to ADC matching.
                    if (!value.HasValue)
                    {
                        _desiredPixelFormat = null;
                        return;
                    }

                    // ADC is set before PixelFormat so the camera can accept the new format at a
                    // suitable depth; a failed ADC step throws before PixelFormat is touched.
                    try
                    {
                        // First, ensure ADC bit depth supports this pixel format
                        if (!SetAdcBitDepthForPixelFormat(OpenScope, value.Value))
                        {
                            throw new VideoException(
                                VideoErrorEnum.Error,
                                $"Cannot set pixel format to {value.Value}: camera does not support the required ADC bit depth")
                                .AddData(value);
                        }

                        // ToMvGvspPixelType can throw ArgumentOutOfRangeException for formats it
                        // cannot map; the catch below turns that into a VideoException. A
                        // VideoException thrown inside this block is not caught and reaches the
                        // caller unchanged.
                        var mvGvspPixelType = NativeImageMVS.ToMvGvspPixelType(value.Value);
                        var ret = _camera.MV_CC_SetEnumValue_NET("PixelFormat", (uint)mvGvspPixelType);

                        if (ret != MyCamera.MV_OK)
                        {
                            throw new VideoException(
                                VideoErrorEnum.Error,
                                $"Failed to set pixel format to {value.Value}: MVS error code {ret}")
                                .AddData(value);
                        }

                        // Store the desired pixel format so it can be reapplied when the camera reopens
                        _desiredPixelFormat = value.Value;

                        Log.Video.Info($"Successfully set MVS camera pixel format to {value.Value}");
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        // The original exception is kept as the inner exception, and the requested
                        // value is attached as data.
                        throw new VideoException(
                            VideoErrorEnum.Error,
                            $"Pixel format {value.Value} is not supported by MVS cameras",
                            ex)
                            .AddData(value);
                    }
                }
            }
        }

        /// <summary>
        /// Base disposal runs first, then the native device is destroyed. A second call returns at
        /// once.
        /// </summary>
        public override void Dispose()
        {
            // If base.Dispose throws, the flag stays false, so a later call runs the whole
            // sequence again.
            if (_isDisposed) return;
            base.Dispose();

            // The flag is set in finally, so the destroy call is not repeated on a later Dispose
            // whether or not it fails.
            try
            {
                VideoExceptionMVS.ThrowIfError(
                    _camera.MV_CC_DestroyDevice_NET(),
                    "MV_CC_DestroyDevice_NET");
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Always the same instance built in the constructor, so settings made through it persist
        /// across open and close cycles.
        /// </summary>
        public override IVideoSourceConfigurator GetConfig()
        {
            return _configurator;
        }

        public override VideoStreamerStatistics? GetStatistics()
        {
            lock (SyncRoot)
            {
                // Both rates are 0.0 when the camera is not open.
                return new VideoStreamerStatistics()
                {
                    FrameRate = OpenScope?.GetCurrentFrameRate() ?? 0.0,
                    MaxFrameRate = OpenScope?.GetMaxFrameRate() ?? 0.0,
                };
            }
        }

        /// <summary>
        /// Debug method to check ADCBitDepth availability
        /// </summary>
        public string DebugADCBitDepth()
        {
            // Walks the supported ADCBitDepth values, writes each one to the camera, and reports
            // the formats seen after each write. Each successful write stays in effect, so
            // afterwards the camera keeps the last value that could be applied.
            lock (SyncRoot)
            {
                if (OpenScope == null)
                {
                    return "Camera is not open";
                }

                // Any exception is returned as text, with its message and stack trace, instead of
                // being thrown.
                try
                {
                    var debug = "=== ADCBitDepth Analysis ===\n\n";

                    // Check GenICam definition
                    var adcBitDepthDescription = OpenScope.GenApiDescription.TryGet<IEnumerationType>("ADCBitDepth");
                    // Without the GenICam description, the enum values are still listed but shown
                    // as Unknown.
                    if (adcBitDepthDescription != null)
                    {
                        debug += "GenICam ADCBitDepth entries:\n";
                        foreach (var entry in adcBitDepthDescription.Entries)
                        {
                            debug += $"  {entry.Symbolic} = {entry.Value}\n";
                        }

                        debug += "\n";
                    }
                    else
                    {
                        debug += "⚠️ ADCBitDepth not found in GenICam XML\n\n";
                    }

                    // Check current value
                    var currentValue = new MyCamera.MVCC_ENUMVALUE();
                    // A failed read ends the report early and returns the text gathered so far.
                    var ret = _camera.MV_CC_GetEnumValue_NET("ADCBitDepth", ref currentValue);
                    if (ret != MyCamera.MV_OK)
                    {
                        return debug + $"Failed to get ADCBitDepth: error code {ret}";
                    }

                    debug += $"Current ADCBitDepth enum value: {currentValue.nCurValue}\n";

                    // Only the first nSupportedNum entries of the fixed array are valid, hence the
                    // Take.
                    var suppNum = (int)currentValue.nSupportedNum;
                    var supportedValues = currentValue.nSupportValue
                        .Take(suppNum)
                        .ToList();
                    debug += $"Supported enum values ({suppNum}): {string.Join(", ", supportedValues)}\n\n";

                    // Map supported values to GenICam descriptions
                    if (adcBitDepthDescription != null)
                    {
                        debug += "Supported ADCBitDepth modes:\n";
                        foreach (var enumValue in supportedValues)
                        {
                            // Matches by parsing each entry's Value as uint; entries whose Value
                            // does not parse never match.
                            var entry = adcBitDepthDescription.Entries
                                .FirstOrDefault(e => uint.TryParse(e.Value, out var val) && val == enumValue);

                            if (entry != null)
                            {
                                debug += $"  {entry.Symbolic} (enum value: {enumValue})\n";
                            }
                            else
                            {
                                debug += $"  Unknown (enum value: {enumValue})\n";
                            }
                        }

                        debug += "\n";
                    }

                    // Try to set different ADCBitDepth values
                    debug += "Testing different ADCBitDepth settings:\n";
                    // Only values the camera reports as supported are tried, in the order it
                    // reports them.
                    foreach (var adcValue in supportedValues)
                    {
                        var symbolic = "Unknown";
                        if (adcBitDepthDescription != null)
                        {
                            var entry = adcBitDepthDescription.Entries
                                .FirstOrDefault(e => uint.TryParse(e.Value, out var val) && val == adcValue);
                            if (entry != null)
                            {
                                symbolic = entry.Symbolic;
                            }
                        }

                        debug += $"\nSetting ADCBitDepth to {symbolic} (enum value: {adcValue})...\n";

                        // A refused value is noted in the report, and the loop moves on to the
                        // next one.
                        ret = _camera.MV_CC_SetEnumValue_NET("ADCBitDepth", adcValue);
                        if (ret != MyCamera.MV_OK)
                        {
                            debug += $"  ❌ Failed to set ADCBitDepth: error code {ret}\n";
                            continue;
                        }

                        debug += $"  ✅ Successfully set ADCBitDepth to {symbolic}\n";

                        // Query pixel formats after setting ADCBitDepth
                        var availableFormats = GetAvailablePixelFormats();
                        // GetAvailablePixelFormats takes SyncRoot again on the same thread, which
                        // lock allows; it saves the ADC value just written and restores it before
                        // returning.
                        debug += $"  Available pixel formats ({availableFormats.Count}): {string.Join(", ", availableFormats)}\n";
                    }

                    return debug;
                }
                catch (Exception ex)
                {
                    // The lock is released as normal when this returns.
                    return "Exception during ADCBitDepth debug: " + ex.Message + "\n" + ex.StackTrace;
                }
            }
        }

        /// <summary>
        /// Runs on start. When no format is stored, the ADC is matched to the camera's current
        /// format again, since it may have changed while the camera was open. The new scope
        /// receives the shared device handle and the buffer pool Ref.
        /// </summary>
        protected override AcquisitionScope CreateAcquisitionScope(OpenScope openScope, TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef, VideoSourceMVS videoSource)
        {
            // Ensure ADC bit depth is set for the pixel format if not already configured
            // (The configurator may have been updated while the camera was open, so re-apply if needed)
            if (!_desiredPixelFormat.HasValue)
            {
                // Errors here are logged inside the helper and never stop acquisition from
                // starting.
                MatchAdcBitDepthToCurrentPixelFormat(openScope);
            }

            // The video source passed on is the one held by the open scope.
            return new AcquisitionScope(
                _id,
                DeviceInfo,
                openScope,
                _camera,
                videoBufferPoolRef,
                _clockFactory,
                openScope.VideoSource,
                bufferDuration);
        }

        /// <summary>
        /// Runs on open and builds a new OpenScope each time from the shared camera and
        /// configurator. It then applies the stored format (ADC first, then PixelFormat), or, with
        /// none stored, matches the ADC to the current format.
        /// </summary>
        protected override OpenScope CreateOpenScope(VideoSourceMVS videoSource)
        {
            // Always create a fresh OpenScope with the current configurator state
            // The configurator persists across restarts and can be updated while the camera is open
            var openScope = new OpenScope(_camera, DeviceInfo, VideoSource, _configurator, _connectivityService);

            // Re-apply pixel format if one was set, since the camera was closed and reopened
            if (_desiredPixelFormat.HasValue)
            {
                // Every failure in this block is only logged, so opening never fails because the
                // stored format cannot be applied; the stored value is kept for the next open.
                try
                {
                    // Set ADC bit depth first to accommodate the pixel format
                    var adcSet = SetAdcBitDepthForPixelFormat(openScope, _desiredPixelFormat.Value);

                    // PixelFormat is written only when a suitable ADC was set, as in the property
                    // setter.
                    if (adcSet)
                    {
                        var mvGvspPixelType = NativeImageMVS.ToMvGvspPixelType(_desiredPixelFormat.Value);
                        var ret = _camera.MV_CC_SetEnumValue_NET("PixelFormat", (uint)mvGvspPixelType);

                        if (ret == MyCamera.MV_OK)
                        {
                            Log.Video.Debug($"Re-applied stored pixel format {_desiredPixelFormat.Value} after open");
                        }
                        else
                        {
                            Log.Video.Warn($"Failed to re-apply stored pixel format {_desiredPixelFormat.Value}: MVS error code {ret}");
                        }
                    }
                    else
                    {
                        Log.Video.Warn($"Failed to set ADC bit depth for stored pixel format {_desiredPixelFormat.Value}");
                    }
                }
                catch (Exception ex)
                {
                    // This also catches ArgumentOutOfRangeException from ToMvGvspPixelType.
                    Log.Video.Warn(ex, $"Failed to re-apply stored pixel format {_desiredPixelFormat.Value}");
                    // Even if this fails, we continue - the camera will use the current format
                }
            }
            else
            {
                // No explicit pixel format set - set ADC bit depth to support the camera's current pixel format
                MatchAdcBitDepthToCurrentPixelFormat(openScope);
            }

            return openScope;
        }

        /// <summary>
        /// Adjusts the ADC only when the camera's current format counts as 8-bit by
        /// AdcBitDepthSelection.IsEightBitFormat; every failure is logged and swallowed so that
        /// open and start go on.
        /// </summary>
        private void MatchAdcBitDepthToCurrentPixelFormat(OpenScope openScope)
        {
            try
            {
                // Null when the scope cannot determine the current format, in which case nothing
                // is changed.
                var currentPixelFormat = openScope.GetCurrentPixelFormat();
                if (!currentPixelFormat.HasValue || !AdcBitDepthSelection.IsEightBitFormat(currentPixelFormat.Value))
                {
                    // Not an 8-bit format, no ADC adjustment needed
                    return;
                }

                // Uses the same candidate search as the setter; a false result is only logged.
                if (!SetAdcBitDepthForPixelFormat(openScope, currentPixelFormat.Value))
                {
                    Log.Video.Warn($"Failed to set ADC bit depth for current pixel format {currentPixelFormat.Value}; frame rate may be limited");
                }
            }
            catch (Exception ex)
            {
                // Catches everything, including errors from GetCurrentPixelFormat.
                Log.Video.Warn(ex, "Failed to match ADC bit depth to current pixel format; frame rate may be limited");
            }
        }
    }
}
