/*
 * Backs the settings dialog for one video source. The constructor wraps the source in a fixed set
 * of filter entry view models. It then builds at most one camera-specific settings view model,
 * chosen by the source type, which CameraSettingsVM and the Is...Type flags expose. Camera angle
 * and two warning flags are reactive properties derived from observables on the source and the
 * camera view models; each logs errors and ends its stream instead of throwing. Save forwards to
 * the Halcon and GenICam view models, and Dispose tears down children and subscriptions once.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.GenICam.SFNC;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Video;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MotionCatalyst.ViewModel.Extensions;
using TelnoRen.Model.Calibration;
using UnitsNet.NumberExtensions.NumberToBitRate;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class VideoDeviceConfigVM : ViewModelDialogReactiveBase, IVideoDeviceConfigVM
{
    /// <summary>
    /// Reactive mirror of VideoSource.CameraAngle; set to null on Dispose, so the CameraAngle
    /// getter then falls back to the default enum value.
    /// </summary>
    private ObservableAsPropertyHelper<CameraAngleEnum>? _cameraAngleProp;
    private ICameraSettingsEntryHalconConfigVM? _halconVM;
    /// <summary>
    /// Reactive flag that is true when the raw camera angle value is non-zero; nulled on Dispose so
    /// IsCameraAngleSet reads false afterwards.
    /// </summary>
    private ObservableAsPropertyHelper<bool>? _isCameraAngleSetProp;
    /// <summary>
    /// Guards Dispose so repeated calls do nothing.
    /// </summary>
    private bool _isDisposed;
    private readonly ObservableAsPropertyHelper<bool> _showFpsLimitedByExposureWarning;
    private readonly ObservableAsPropertyHelper<bool> _showLimitedByHostSpeedWarning;

    /// <summary>
    /// videoDevice and videoSource must be non-null. videoFilterProcessingStateModel is
    /// dereferenced for its calibration model, so a null value there also fails before any camera
    /// view model is built.
    /// </summary>
    public VideoDeviceConfigVM(IVideoDevice videoDevice, VideoSource videoSource,
        VideoCaptureSettings captureSettings, VideoFilterProcessingStateModel videoFilterProcessingStateModel)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        VideoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));

        VideoSource = videoSource;
        MirrorRotateVM = new CameraSettingsEntryMirrorRotateVM(videoSource);
        CropVM = new CameraSettingsEntryCropVM(videoSource);
        SharpeningVM = new CameraSettingsEntrySharpeningVM(videoSource);
        GammaVM = new CameraSettingsEntryGammaVM(videoSource);
        IntrinsicsCorrectVM = new CameraSettingsEntryIntrinsicsCorrectVM(videoSource,
            captureSettings, videoFilterProcessingStateModel.CameraCalibrationModel);
        DenoiseVM = new CameraSettingsEntryDenoiseVM(videoSource);
        DetectArucoVM = new CameraSettingsEntryDetectArucoVM(videoSource,
            captureSettings, videoFilterProcessingStateModel.CameraCalibrationModel);

        // Picks the camera-specific view model. Prosilica and UEye also become
        // CameraRoiSettingsVM, matching RegionOfInterestImplemented. Blank and VideoFile build no
        // camera view model, and any unlisted type throws.
        switch (VideoSource.Type)
        {
            case VideoSourceTypeEnum.DirectShow:
            case VideoSourceTypeEnum.WebCam:
                // The cast assumes DirectShow and WebCam sources are VideoSourceDirectShow
                // instances; a different runtime type throws InvalidCastException here.
                DirectShowVM = new CameraConfigSettingsDirectshowVM(VideoDevice,
                    (VideoSourceDirectShow)VideoSource);
                break;
            case VideoSourceTypeEnum.ProsilicaGigE:
                ProsilicaVM = new CameraConfigSettingsProsilicaVM(VideoDevice, VideoSource);
                CameraRoiSettingsVM = ProsilicaVM;
                break;
            case VideoSourceTypeEnum.PointGrey:
                PointGreyVM = new CameraConfigSettingsPointgreyVM(VideoDevice, VideoSource);
                break;
            case VideoSourceTypeEnum.UEye:
                UEyeVM = new CameraConfigSettingsUEyeVM(VideoDevice, VideoSource);
                CameraRoiSettingsVM = UEyeVM;
                break;
            case VideoSourceTypeEnum.Ximea:
                XimeaVM = new CameraConfigSettingsXimeaVM(VideoDevice, VideoSource);
                break;
            case VideoSourceTypeEnum.Halcon:
                HalconVM = new CameraConfigSettingsHalconVM(VideoDevice, (VideoSourceHalcon)VideoSource);
                break;
            case VideoSourceTypeEnum.Debug:
                DebugCamVM = new CameraConfigSettingsDebugCamVM();
                break;
            case VideoSourceTypeEnum.GenICam:
            case VideoSourceTypeEnum.Spinnaker:
                // GenICam and Spinnaker share one view model, so IsGenICamType is true for both.
                GenICamVM = new CameraConfigSettingsGenICamVM(VideoDevice);
                break;
            default: throw new ArgumentOutOfRangeException(nameof(videoSource.Type));
            case VideoSourceTypeEnum.Blank:
            case VideoSourceTypeEnum.VideoFile:
                break;
        }

        // Must run after the switch, because both builders read ProsilicaVM, UEyeVM or GenICamVM,
        // which are only assigned above.
        _showFpsLimitedByExposureWarning = CreateFpsLimitedByExposureWarningProperty();
        _showLimitedByHostSpeedWarning = CreateLimitedByHostSpeedWarningProperty();

        // On an error the stream is logged and completed empty, so the property keeps its last
        // value rather than faulting the view.
        _cameraAngleProp =
            VideoSource.WhenAnyValue(v => v.CameraAngle)
            .Catch<CameraAngleEnum, Exception>(
                e =>
                {
                    Log.VM.Error(e, "Error when determining the camera angle");
                    return Observable.Empty<CameraAngleEnum>();
                })
            .ToProperty(this, v => v.CameraAngle);

        _isCameraAngleSetProp =
            VideoSource.WhenAnyValue(v => v.CameraAngle)
            .Select(v => (uint)v != 0)
            .Catch<bool, Exception>(
                e =>
                {
                    Log.VM.Error(e, "Error when determining whether the camera angle is set");
                    return Observable.Empty<bool>();
                })
            .ToProperty(this, v => v.IsCameraAngleSet);

        // Offers every CameraAngleEnum value except Blank for selection.
        AvailableCameraAngles =
            EnumExtensions.GetValues<CameraAngleEnum>()
                .ExceptOne(CameraAngleEnum.Blank)
                .ToList();
    }

    /// <summary>
    /// Returns the camera view model matching the source type for the view to template. VideoFile
    /// maps to DirectShowVM, which the constructor leaves null for that type, so the result is null
    /// as it is for Blank. Unlisted types throw.
    /// </summary>
    public object? CameraSettingsVM
    {
        get
        {
            switch (VideoSource.Type)
            {
                case VideoSourceTypeEnum.DirectShow:
                case VideoSourceTypeEnum.WebCam:
                case VideoSourceTypeEnum.VideoFile:
                    return DirectShowVM;
                case VideoSourceTypeEnum.ProsilicaGigE:
                    return ProsilicaVM;
                case VideoSourceTypeEnum.PointGrey:
                    return PointGreyVM;
                case VideoSourceTypeEnum.UEye:
                    return UEyeVM;
                case VideoSourceTypeEnum.Ximea:
                    return XimeaVM;
                case VideoSourceTypeEnum.Halcon:
                    return HalconVM;
                case VideoSourceTypeEnum.Debug:
                    return DebugCamVM;
                case VideoSourceTypeEnum.GenICam:
                case VideoSourceTypeEnum.Spinnaker:
                    return GenICamVM;
                default: throw new ArgumentOutOfRangeException();
                case VideoSourceTypeEnum.Blank:
                    return null;
            }
        }
    }

    public ICameraSettingsEntryXimeaConfigVM? XimeaVM { get; }

    public bool IsXimeaType => VideoSource.Type == VideoSourceTypeEnum.Ximea;

    public string TypeName => VideoSource.Type.ToFriendlyName();

    /// <summary>
    /// The getter truncates the stored delay to whole milliseconds. The setter turns null into 0
    /// and clamps to the range -400 ms to 400 ms, so 900 is stored as 400 and -1000 as -400.
    /// </summary>
    public int? VideoDelayMilliSeconds
    {
        get => (int)VideoSource.SettingsCommon.VideoDelay.TotalMilliseconds;
        set
        {
            const int maxSupportedNegativeSkipDelayMs = 400;
            var delay = TimeSpan.FromMilliseconds(value ?? 0);
            // Do not allow delays > 400 ms or < -400 ms as these can cause excessive memory usage
            VideoSource.SettingsCommon.VideoDelay = delay.Clamp(-maxSupportedNegativeSkipDelayMs.ms(),
                maxSupportedNegativeSkipDelayMs.ms());
            // Raised by hand because the value lives on VideoSource.SettingsCommon, not in a
            // backing field of this class.
            this.RaisePropertyChanged();
        }
    }

    public List<CameraAngleEnum> AvailableCameraAngles { get; }

    public bool IsCameraAngleSet => _isCameraAngleSetProp?.Value ?? false;

    /// <summary>
    /// The getter reads the reactive mirror, so a new value shows once WhenAnyValue on VideoSource
    /// emits it.
    /// </summary>
    public CameraAngleEnum CameraAngle
    {
        get => _cameraAngleProp?.Value ?? default;
        set
        {
            VideoSource.CameraAngle = value;
            // Any value whose unsigned raw value is at or below Blank also disables the source.
            if ((uint)value <= (uint)CameraAngleEnum.Blank) VideoSource.IsEnabled = false;
        }
    }

    public ICameraSettingsEntryCropVM CropVM { get; }
    public ICameraSettingsEntrySharpeningVM SharpeningVM { get; }
    public ICameraSettingsEntryGammaVM GammaVM { get; }
    public ICameraSettingsEntryIntrinsicsCorrectVM IntrinsicsCorrectVM { get; }
    public ICameraSettingsEntryDenoiseVM DenoiseVM { get; }
    public ICameraSettingsEntryDetectArucoVM DetectArucoVM { get; }
    public ICameraSettingsEntryMirrorRotateVM MirrorRotateVM { get; }

    public bool IsDirectShowType =>
        VideoSource.Type is VideoSourceTypeEnum.DirectShow or VideoSourceTypeEnum.WebCam;

    public ICameraSettingsEntryDirectShowConfigVM? DirectShowVM { get; }
    public bool IsProsilicaGigEType => VideoSource.Type == VideoSourceTypeEnum.ProsilicaGigE;

    /// <summary>
    /// True for exactly the two types whose view models are also assigned to CameraRoiSettingsVM.
    /// </summary>
    public bool RegionOfInterestImplemented =>
        VideoSource.Type
            is VideoSourceTypeEnum.ProsilicaGigE
            or VideoSourceTypeEnum.UEye;

    public ICameraSettingsEntryProsilicaConfigVM? ProsilicaVM { get; }
    public ICameraRoiSettingsVM? CameraRoiSettingsVM { get; }

    public bool IsUEyeType => VideoSource.Type == VideoSourceTypeEnum.UEye;
    /// <summary>
    /// Written by the host-speed warning stream each time it emits, holding the USB speed text or
    /// the floored bit rate that triggered the warning, or an empty string.
    /// </summary>
    public string? ShowLimitedHostSpeedWarningText { get; set; }

    public ICameraSettingsEntryUEyeConfigVM? UEyeVM { get; }

    public bool IsPointGreyType => VideoSource.Type == VideoSourceTypeEnum.PointGrey;

    public ICameraSettingsEntryPointGreyConfigVM? PointGreyVM { get; }
    public bool IsHalconType => VideoSource.Type == VideoSourceTypeEnum.Halcon;
    public ICameraSettingsEntryGenICamVM? GenICamVM { get; }

    /// <summary>
    /// Based on whether the GenICam view model was built rather than on the type, so it covers both
    /// GenICam and Spinnaker sources.
    /// </summary>
    public bool IsGenICamType => GenICamVM is not null;

    public ICameraSettingsEntryDebugCamConfigVM? DebugCamVM { get; }
    public ICameraSettingsEntryHalconConfigVM? HalconVM { get; }

    public bool ShowFpsLimitedByExposureWarning => _showFpsLimitedByExposureWarning.Value;

    public bool ShowLimitedByHostSpeedWarning => _showLimitedByHostSpeedWarning.Value;

    public VideoSource VideoSource { get; }
    public IVideoDevice VideoDevice { get; }

    /// <summary>
    /// HalconVM.Save is called without awaiting, and only the GenICam save is awaited. Types
    /// without either view model complete at once.
    /// </summary>
    public async Task Save()
    {
        HalconVM?.Save();
        if (GenICamVM != null)
            await GenICamVM.Save();
    }

    /// <summary>
    /// Builds a flag that is true when the exposure time exceeds one frame period at the maximum
    /// frame rate. Only ProsilicaGigE, UEye and Spinnaker (with both values present) get a live
    /// stream; every other type gets a default helper.
    /// </summary>
    private ObservableAsPropertyHelper<bool> CreateFpsLimitedByExposureWarningProperty()
    {
        switch (VideoSource.Type)
        {
            case VideoSourceTypeEnum.ProsilicaGigE:
                // Turns the maximum frame rate into the shortest frame period, 1 / max. For
                // example, a max of 100 gives 0.01, and a null max gives null, which keeps the
                // warning off.
                var maxTps = ProsilicaVM.FrameRate.WhenAnyValue(v => v.Max)
                         .Select(v =>
                         {
                             const double ticksPerSecond = 1.0;
                             return v is { } val ? (double?)(ticksPerSecond / val) : null;
                         })
                         .DistinctUntilChanged();
                // The Prosilica exposure value is divided by 1,000,000 to compare against the
                // period. An exposure of 20000 becomes 0.02, which exceeds 0.01 and shows the
                // warning.
                var exposureSeconds = ProsilicaVM.ExposureValue
                          .WhenAnyValue(v => v.Value)
                          .Select(v => v / 1000000.0)
                          .DistinctUntilChanged();
                // CombineLatest emits only after both streams have produced a value.
                // DistinctUntilChanged upstream drops repeats of the same period or exposure.
                return maxTps.CombineLatest(exposureSeconds,
                          (maxTps, exposure) => maxTps.HasValue && exposure > maxTps)
                     .Catch<bool, Exception>(e =>
                     {
                         Log.VM.Error(e,
                             "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a ProsilicaGigE camera");
                         return Observable.Empty<bool>();
                     })
                     .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning);
            case VideoSourceTypeEnum.UEye:
                var tpsUEyeCam = UEyeVM.FrameRateValue.WhenAnyValue(v => v.Max)
                         .Select(v =>
                         {
                             const double ticksPerSecond = 1.0;
                             return v is { } val ? (double?)(ticksPerSecond / val) : null;
                         })
                         .DistinctUntilChanged();
                // For UEye the exposure value is divided by 1000 instead, before the same
                // comparison against 1 / max frame rate.
                var exposureMsUEyeCam = UEyeVM.ExposureValue
                          .WhenAnyValue(v => v.Value)
                          .Select(v => v / 1000.0)
                          .DistinctUntilChanged();
                return tpsUEyeCam.CombineLatest(exposureMsUEyeCam,
                          (maxTps, exposure) => maxTps.HasValue && exposure > maxTps)
                     .Catch<bool, Exception>(e =>
                     {
                         Log.VM.Error(e,
                             "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a IDS camera");
                         return Observable.Empty<bool>();
                     })
                     .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning);
            case VideoSourceTypeEnum.Spinnaker:
                // The Spinnaker branch needs both GenICam nodes. If either is null, execution
                // breaks out of the switch and falls through to the default helper.
                if (GenICamVM.FrameRateValue != null && GenICamVM.ExposureValue != null)
                {
                    var maxTpsSpinnaker = GenICamVM.FrameRateValue.WhenAnyValue(v => v.Max)
                                          .Select(v =>
                                          {
                                              const double ticksPerSecond = 1.0;
                                              return v is { } val ? (double?)(ticksPerSecond / val) : null;
                                          })
                                          .DistinctUntilChanged();
                    var exposureSecondsSpinnaker = GenICamVM.ExposureValue
                                                   .WhenAnyValue(v => v.Value)
                                                   .Select(v => v / 1000000.0)
                                                   .DistinctUntilChanged();
                    return maxTpsSpinnaker.CombineLatest(exposureSecondsSpinnaker, (maxTps, exposure) => maxTps.HasValue && exposure > maxTps)
                                          .Catch<bool, Exception>(e =>
                                          {
                                              Log.VM.Error(e,
                                                  "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a Spinnaker camera");
                                              return Observable.Empty<bool>();
                                          })
                                          .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning);
                }

                break;
        }

        return ObservableAsPropertyHelper<bool>.Default();
    }

    /// <summary>
    /// Builds the host-speed warning only for GenICam-based sources exposing a USB speed, a link
    /// speed and a device type. When any of these is missing, the flag stays at its default.
    /// </summary>
    private ObservableAsPropertyHelper<bool> CreateLimitedByHostSpeedWarningProperty()
    {
        if (GenICamVM is null)
        {
            return ObservableAsPropertyHelper<bool>.Default();
        }

        switch (GenICamVM.DeviceCurrentSpeedUSB)
        {
            case { } usbSpeed:
                if (GenICamVM.DeviceLinkSpeed is not { } gigESpeed)
                {
                    return ObservableAsPropertyHelper<bool>.Default();
                }

                if (GenICamVM.DeviceType is not { } cType)
                {
                    return ObservableAsPropertyHelper<bool>.Default();
                }

                // StartWith(0) lets CombineLatest emit before the device reports a link speed; 0
                // makes the selector skip the bit-rate check.
                IObservable<long> gigESpeedObservable = gigESpeed.WhenAnyValue(v => v.Value)
                                               .StartWith(0)
                                               .DistinctUntilChanged();

                // Sets the warning text as a side effect before returning the flag, so the text
                // matches the flag value being emitted.
                bool UpdateHostSpeedWarning(string s, long l)
                {
                    var (needsWarning, speedValue) = ShowWarningForDeviceSpeedSelector(s, l);
                    ShowLimitedHostSpeedWarningText = speedValue;
                    return needsWarning;
                }

                // StartWith(string.Empty) plays the same role for the USB speed. An empty string
                // skips the USB check in the selector.
                return
                    usbSpeed.WhenAnyValue(v => v.Value)
                    .StartWith(string.Empty)
                    .DistinctUntilChanged()
                    .CombineLatest(gigESpeedObservable, (s , l) => UpdateHostSpeedWarning(s, l)
                    )
                    .Catch<bool, Exception>(e =>
                    {
                        Log.VM.Error(e,
                            "Error when retrieving the value of the ShowLimitedByHostSpeedWarning property for a Spinnaker camera");
                        return Observable.Empty<bool>(false);
                    }).ToProperty(this, vm => vm.ShowLimitedByHostSpeedWarning);
            default:
                return ObservableAsPropertyHelper<bool>.Default();
        }
    }

    /// <summary>
    /// USB is checked first. Any non-empty speed text that does not match SuperSpeed warns with
    /// that text. Otherwise a non-zero link speed at or below 100 Mbit/s warns with that rate, and
    /// everything else returns no warning with an empty text.
    /// </summary>
    private static (bool NeedsWarning, string SpeedValue) ShowWarningForDeviceSpeedSelector(string usbSpeed, long gigESpeed)
    {
        string superSpeed = DeviceCurrentSpeedEnum.SuperSpeed.ToString();
        // Comparison ignores case and symbols, so text such as "super speed" or "SUPERSPEED"
        // counts as SuperSpeed.
        bool isSuperSpeed = usbSpeed != null && string.Compare(usbSpeed, superSpeed, CultureInfo.CurrentCulture,
            CompareOptions.IgnoreCase | CompareOptions.IgnoreSymbols) == 0;

        if (!string.IsNullOrEmpty(usbSpeed) && !isSuperSpeed)
        {
            return (true, usbSpeed);
        }
        else if (gigESpeed != 0)
        {
            // Values above 10000 are read as bits per second, others as megabits per second.
            // 100000000 becomes 100 Mbit/s and warns, while 1000 becomes 1000 Mbit/s and does not.
            UnitsNet.BitRate gigESpeedValue = gigESpeed > 10000 ? gigESpeed.BitsPerSecond() : gigESpeed.MegabitsPerSecond();
            if (gigESpeedValue.ToUnit(UnitsNet.Units.BitRateUnit.MegabitPerSecond) <= UnitsNet.BitRate.FromMegabitsPerSecond(100))
            {
                // The reported rate is floored to whole megabits, so 99.6 Mbit/s is shown as 99
                // Mbit/s.
                return (true, UnitsNet.BitRate.FromMegabitsPerSecond(Math.Floor(gigESpeedValue.MegabitsPerSecond)).ToString());
            }
        }

        return (false, string.Empty);
    }

    /// <summary>
    /// The finally block marks the instance disposed even if a child Dispose throws, so a second
    /// call never retries the teardown.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            DirectShowVM?.Dispose();
            ProsilicaVM?.Dispose();
            UEyeVM?.Dispose();
            GenICamVM?.Dispose();

            // Disposing the helpers ends their subscriptions to the source and child view models.
            _showFpsLimitedByExposureWarning.Dispose();
            _showLimitedByHostSpeedWarning.Dispose();
            _isCameraAngleSetProp?.Dispose();
            _isCameraAngleSetProp = null;
            _cameraAngleProp?.Dispose();
            _cameraAngleProp = null;
            HalconVM?.Dispose();
            _halconVM = null;
            DetectArucoVM.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
