/*
 * Shows one video source's camera settings in the settings dialog. The constructor builds a child
 * view model for each image filter over the shared VideoSource, plus at most one device-specific
 * view model chosen by the source type. It then wires reactive pipelines for derived flags and
 * warnings, which are delivered as ObservableAsPropertyHelpers on the main thread scheduler. The
 * device view models must exist before the warning helpers are built, because those helpers read
 * them. Save persists only the Halcon and GenICam view models, and Dispose tears down children and
 * subscriptions once.
 */
namespace TelnoRen.ViewModel.Settings.Camera;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;

using Splat;

using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.GenICam.SFNC;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.VM;


using ReactiveUI;

using TelnoRen.Model.Calibration;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

using UnitsNet;
using UnitsNet.NumberExtensions.NumberToBitRate;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;
using ICameraSettingsEntryPointGreyConfigVM = TelnoRen.ViewModel.Interfaces.ICameraSettingsEntryPointGreyConfigVM;


/// <summary>
/// Holds one VideoSource and its IVideoDevice for its whole lifetime. Every child view model is
/// built once in the constructor, and the nullable device-specific ones stay null for source types
/// that do not use them.
/// </summary>
public sealed class VideoDeviceConfigVM : ViewModelDialogReactiveBase, IVideoDeviceConfigVM
{
  /// <summary>
  /// Nullable because Dispose sets it back to null; the CameraAngle getter falls back when it is
  /// null.
  /// </summary>
  private ObservableAsPropertyHelper<CameraAngleEnum>? _cameraAngleProp;
  private ICameraSettingsEntryHalconConfigVM? _halconVM;
  private ObservableAsPropertyHelper<bool>? _isCameraAngleSetProp;
  /// <summary>
  /// Makes Dispose run its body at most once.
  /// </summary>
  private bool _isDisposed;
  /// <summary>
  /// Created on the first read of ResetAllFiltersToDefaultsCommand and reused after that.
  /// </summary>
  private ICommand? _resetAllFiltersToDefaultsCommand;

  private readonly ObservableAsPropertyHelper<bool> _showFpsLimitedByExposureWarning;
  /// <summary>
  /// Kept so that Dispose can end the subscription that re-raises ShowCropWithRoiAvailableWarning
  /// whenever cropping is switched on or off.
  /// </summary>
  private readonly IDisposable _cropWarningSubscription;
  /// <summary>
  /// Kept so that Dispose can end the two-way link between the simple and local tone map Enable
  /// flags.
  /// </summary>
  private readonly IDisposable _toneMapEnableSyncSubscription;
  private readonly ObservableAsPropertyHelper<bool> _showLimitedByHostSpeedWarning;
  private readonly GuiSettings _guiSettings;
  private readonly IMessageDialogService? _messageDialogService;
  private readonly ObservableAsPropertyHelper<bool> _isRawModeProp;
  /// <summary>
  /// Optional. It is stored only so that the VideoFrameDistributor property can expose it.
  /// </summary>
  private readonly IVideoFrameDistributor? _videoFrameDistributor;

  public VideoDeviceConfigVM(IVideoDevice videoDevice,
                             VideoSource videoSource,
                             VideoCaptureSettings captureSettings,
                             VideoFilterProcessingStateModel videoFilterProcessingStateModel,
                             DebugSettings debugSettings,
                             GuiSettings guiSettings,
                             IMessageDialogService? messageDialogService,
                             IVideoFrameDistributor? videoFrameDistributor = null)
  {
    // Stored before the argument checks because it may legitimately be null. It is passed on to
    // the device view models that take it.
    this._messageDialogService = messageDialogService;
    ArgumentNullException.ThrowIfNull(videoSource);
    ArgumentNullException.ThrowIfNull(debugSettings);
    ArgumentNullException.ThrowIfNull(guiSettings);

    this.VideoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
    this.VideoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));
    this._guiSettings = guiSettings;
    this._videoFrameDistributor = videoFrameDistributor;

    // Each filter entry created from here on receives the same VideoSource instance, so they all
    // work against one settings object.
    this.MirrorRotateVM = new CameraSettingsEntryMirrorRotateVM(videoSource);
    this.CropVM = new CameraSettingsEntryCropVM(videoSource);
    // WhenAnyValue emits the current value when subscribed, so the crop warning is also evaluated
    // once during construction, not only on later toggles.
    this._cropWarningSubscription = this.CropVM.WhenAnyValue(x => x.IsCroppingActive)
                                               .Subscribe(_ => this.RaisePropertyChanged(nameof(this.ShowCropWithRoiAvailableWarning)));
    this.SharpeningVM = new CameraSettingsEntrySharpeningVM(videoSource);
    this.GammaVM = new CameraSettingsEntryGammaVM(videoSource);
    this.ColorSaturationVM = new CameraSettingsEntryColorSaturationVM(videoSource);
    this.ToneMapVM = new CameraSettingsEntryToneMapVM(videoSource);
    this.LocalToneMapVM = new CameraSettingsEntryLocalToneMapVM(videoSource);
    // Worked cases for the starting strength: a GenICam or FlyCapture2 source in the Guru filter
    // view starts at 5.0. Any other combination, such as a DirectShow source in Guru mode or a
    // GenICam source in Advanced mode, starts at 2.0. The choice is made once here; later
    // FilterMode changes do not revisit it.
    const float defaultToneMapStrength = 2.0f;
    const float tunnelTunedToneMapStrength = 5.0f;
    bool isTunnel = videoSource.Type is VideoSourceTypeEnum.GenICam or VideoSourceTypeEnum.FlyCapture2;
    float initialToneMapStrength = isTunnel && guiSettings.CameraFiltersViewMode == FilterModeLevel.Guru
      ? tunnelTunedToneMapStrength
      : defaultToneMapStrength;
    this.ToneMapSimpleVM = new CameraSettingsEntryToneMapSimpleVM(videoSource, initialToneMapStrength);
    // Tags each Enable stream with its origin so that one handler can mirror either flag onto the
    // other. On subscription, the simple entry's current value arrives first. If the two flags
    // differ at that point, the local flag is overwritten to match the simple one.
    this._toneMapEnableSyncSubscription = Observable
      .Merge(
        this.ToneMapSimpleVM.WhenAnyValue(x => x.Enable).Select(enable => ("Simple", enable)),
        this.LocalToneMapVM.WhenAnyValue(x => x.Enable).Select(enable => ("Local", enable)))
      .Subscribe(change =>
        {
          // The inequality checks stop the echo. Setting Local to v makes Local emit ("Local", v),
          // but Simple already holds v, so nothing more is written and the loop ends after one
          // step.
          if (change.Item1 == "Simple" && this.LocalToneMapVM.Enable != change.Item2)
          {
            this.LocalToneMapVM.Enable = change.Item2;
          }
          else if (change.Item1 == "Local" && this.ToneMapSimpleVM.Enable != change.Item2)
          {
            this.ToneMapSimpleVM.Enable = change.Item2;
          }
        });
    this.IntrinsicsCorrectVM = new CameraSettingsEntryIntrinsicsCorrectVM(videoSource, captureSettings, videoFilterProcessingStateModel.CameraCalibrationModel);
    this.DenoiseVM = new CameraSettingsEntryDenoiseVM(videoSource);
    this.TemporalDenoiseVM = new CameraSettingsEntryTemporalDenoiseVM(videoSource);
    this.RawDenoiseVM = new CameraSettingsEntryRawDenoiseVM(videoSource);
    this.DenoiseChromaGuidedVM = new CameraSettingsEntryDenoiseChromaGuidedVM(videoSource);
    this.ColorCorrectionMatrixVM = new CameraSettingsEntryColorCorrectionMatrixVM(videoSource);
    this.DemosaicVM = new CameraSettingsEntryDemosaicVM(videoSource);
    this.WhiteBalanceVM = new CameraSettingsEntryWhiteBalanceVM(videoSource, videoDevice);
    // Lets the processing state model push automatic white balance results into the UI entry. The
    // cast holds because WhiteBalanceVM was assigned the concrete
    // CameraSettingsEntryWhiteBalanceVM just above.
    videoFilterProcessingStateModel.SetRawWhiteBalanceGainsUpdatedUiCallback(
      (errorMagnitude, intervalMs, rateHz, speed) => ((CameraSettingsEntryWhiteBalanceVM)this.WhiteBalanceVM).OnAutomaticGainsUpdated(errorMagnitude, intervalMs, rateHz, speed));
    this.SharpenUnsharpV2VM = new CameraSettingsEntryUnsharpV2VM(videoSource);
    this.SharpenGuidedDetailEnhanceVM = new CameraSettingsEntrySharpenGuidedDetailEnhanceVM(videoSource);
    this.SharpenAdaptiveEdgeAwareVM = new CameraSettingsEntrySharpenAdaptiveEdgeAwareVM(videoSource);
    this.PixelFormatVM = new CameraSettingsEntryPixelFormatVM(videoDevice);
    this.DetectArucoVM = new CameraSettingsEntryDetectArucoVM(
        videoSource,
        captureSettings,
        videoFilterProcessingStateModel.CameraCalibrationModel);
    // Picks the device-specific view model. At most one of the nullable device properties is
    // assigned, and CameraSettingsVM below maps the same types back to them.
    switch (this.VideoSource.Type)
    {
      case VideoSourceTypeEnum.DirectShow:
      case VideoSourceTypeEnum.VideoAndAudio:
        // The cast requires that DirectShow and VideoAndAudio sources are VideoSourceDirectShow
        // instances; any other subclass would throw here.
        this.DirectShowVM = new CameraConfigSettingsDirectshowVM(this.VideoDevice, (VideoSourceDirectShow)this.VideoSource, this._messageDialogService);
        break;
      case VideoSourceTypeEnum.ProsilicaGigE:
        // The chained assignment makes the same instance serve as both the ROI settings and the
        // Prosilica view model. Only this case and IDuEye set CameraRoiSettingsVM.
        this.CameraRoiSettingsVM = this.ProsilicaVM = new CameraConfigSettingsProsilicaVM(this.VideoDevice, this.VideoSource);
        break;
      case VideoSourceTypeEnum.PointGrey:
        this.PointGreyVM = new CameraConfigSettingsPointgreyVM(this.VideoDevice, this.VideoSource);
        break;
      case VideoSourceTypeEnum.IDuEye:
        this.CameraRoiSettingsVM = this.UEyeVM = new CameraConfigSettingsUEyeVM(this.VideoDevice, this.VideoSource, this._messageDialogService);
        break;
      case VideoSourceTypeEnum.Ximea:
        this.XimeaVM = new CameraConfigSettingsXimeaVM(this.VideoDevice, this.VideoSource);
        break;
      case VideoSourceTypeEnum.Halcon:
        this.HalconVM = new CameraConfigSettingsHalconVM(videoDevice, (VideoSourceHalcon)this.VideoSource);
        break;
      case VideoSourceTypeEnum.DebugCam:
        this.DebugCamVM = new CameraConfigSettingsDebugCamVM();
        break;
      case VideoSourceTypeEnum.GenICam:
      case VideoSourceTypeEnum.FlyCapture2:
        // Spinnaker cameras (formerly FlyCapture2) use the same GenICamVM
        this.GenICamVM = new CameraConfigSettingsGenICamVM(this.VideoDevice, guiSettings, this._messageDialogService);
        break;
      // These types get no device view model. Every device property stays null, and the
      // default-false warning helpers are used for them.
      case VideoSourceTypeEnum.None:
      case VideoSourceTypeEnum.GeniCamLegacy:
      case VideoSourceTypeEnum.MobileCamera:
        break;
      // Any enum value not listed above makes construction fail.
      default: throw new ArgumentOutOfRangeException(nameof(videoSource.Type));
    }

    // These must follow the switch, because both builders read ProsilicaVM, UEyeVM or GenICamVM,
    // which are only set there.
    this._showFpsLimitedByExposureWarning = this.CreateFpsLimitedByExposureWarningProperty();
    this._showLimitedByHostSpeedWarning = this.CreateLimitedByHostSpeedWarningProperty();

    // Tracks VideoSource.CameraAngle. On an error the pipeline logs the error and completes empty,
    // so the property keeps its last value and stops following the source.
    this._cameraAngleProp = this
      .WhenAnyValue(v => v.VideoSource.CameraAngle)
      .Catch<CameraAngleEnum, Exception>(
        e =>
        {
          Log.VM.Error(e, "Error when determining the camera angle");
          return Observable.Empty<CameraAngleEnum>();
        })
      .ToProperty(this, vM => vM.CameraAngle, scheduler: RxSchedulers.MainThreadScheduler);

    // Uses the same source property. Any angle other than NotSet counts as set, including Unknown.
    this._isCameraAngleSetProp = this
      .WhenAnyValue(v => v.VideoSource.CameraAngle)
      .Select(v => v != CameraAngleEnum.NotSet)
      .Catch<bool, Exception>(
        e =>
        {
          Log.VM.Error(e, "Error when determining whether the camera angle is set");
          return Observable.Empty<bool>();
        })
      .ToProperty(this, vM => vM.IsCameraAngleSet, scheduler: RxSchedulers.MainThreadScheduler);

    // Raw mode: the device is producing Bayer pixel data.
    this._isRawModeProp = this
      .WhenAnyValue(vm => vm.VideoDevice.ActivePixelFormat)
      .Select(v => v.HasValue && v.Value.IsBayerFormat())
      .ToProperty(this, vm => vm.IsRawMode, scheduler: RxSchedulers.MainThreadScheduler);

    Log.VM.Debug(@$"EnableSaveRawFrame = {debugSettings.EnableSaveRawFrame}");
    // DebugVM exists only when raw frame saving is on in the debug settings. It receives this view
    // model itself, so it can reach the device and the source.
    if (debugSettings.EnableSaveRawFrame)
    {
      Log.VM.Debug("Creating CameraSettingsEntryDebugVM");
      DebugVM = new CameraSettingsEntryDebugVM(this);
      Log.VM.Debug(@$"DebugVM created: {this.DebugVM != null}");
    }
    else
    {
      Log.VM.Debug("Not creating DebugVM - EnableSaveRawFrame is false");
      DebugVM = null;
    }

    // Unknown is left out of the picker list. A source can still end up Unknown through the
    // setter, which then also turns it off.
    this.AvailableCameraAngles = Enum
                                 .GetValues<CameraAngleEnum>().ExceptOne(CameraAngleEnum.Unknown)
                                 .ToList();
  }

  /// <summary>
  /// Mirrors the constructor's switch so the view can bind to one property whatever the device
  /// type. Types without a device view model yield null.
  /// </summary>
  public object? CameraSettingsVM
  {
    get
    {
      switch (this.VideoSource.Type)
      {
        case VideoSourceTypeEnum.DirectShow:
        case VideoSourceTypeEnum.VideoAndAudio:
        // The constructor builds no DirectShowVM for GeniCamLegacy, so this case yields null as
        // well.
        case VideoSourceTypeEnum.GeniCamLegacy:
          return this.DirectShowVM;
        case VideoSourceTypeEnum.ProsilicaGigE:
          return this.ProsilicaVM;
        case VideoSourceTypeEnum.PointGrey:
          return this.PointGreyVM;
        case VideoSourceTypeEnum.IDuEye:
          return this.UEyeVM;
        case VideoSourceTypeEnum.Ximea:
          return this.XimeaVM;
        case VideoSourceTypeEnum.Halcon:
          return this.HalconVM;
        case VideoSourceTypeEnum.DebugCam:
          return this.DebugCamVM;
        case VideoSourceTypeEnum.GenICam:
        case VideoSourceTypeEnum.FlyCapture2:
          return this.GenICamVM;
        case VideoSourceTypeEnum.None:
        case VideoSourceTypeEnum.MobileCamera:
          return null;
        // MobileCamera and None are handled above; an unlisted enum value throws on read.
        default: throw new ArgumentOutOfRangeException();
      }
    }
  }

  public ICameraSettingsEntryXimeaConfigVM? XimeaVM { get; }

  public bool IsXimeaType => this.VideoSource.Type == VideoSourceTypeEnum.Ximea;

  public string TypeName => this.VideoSource.Type.ToFriendlyName();

  /// <summary>
  /// Reads and writes the common delay setting in whole milliseconds; the getter truncates any
  /// fractional part.
  /// </summary>
  public int? VideoDelayMilliSeconds
  {
    get => (int)this.VideoSource.SettingsCommon.VideoDelay.TotalMilliseconds;
    set
    {
      var maxDelay = 400.ms();
      var minDelay = -maxDelay;
      // A null input counts as 0, and the result is clamped to ±400 ms. For example, 750 becomes
      // 400 and -1000 becomes -400.
      var delay = TimeSpan.FromMilliseconds(value ?? 0).Clamp(minDelay, maxDelay);
      this.VideoSource.SettingsCommon.VideoDelay = delay;
      // Raised even when clamping changed the value, so the bound field re-reads and shows the
      // clamped number.
      this.RaisePropertyChanged();
    }
  }

  /// <summary>
  /// Each set rebuilds the processing transforms, even when the value is unchanged, because this
  /// setter has no equality check.
  /// </summary>
  public bool UseF16Processing
  {
    get => this.VideoSource.SettingsCommon.UseF16Processing;
    set
    {
      this.VideoSource.SettingsCommon.UseF16Processing = value;
      this.VideoSource.UpdateProcessingTransforms();
      this.RaisePropertyChanged();
    }
  }

  /// <summary>
  /// Backed by the shared GUI settings rather than the video source, so the chosen filter view
  /// level applies across sources.
  /// </summary>
  public FilterModeLevel FilterMode
  {
    get => this._guiSettings.CameraFiltersViewMode;
    set
    {
      // The equality check avoids writing the settings file and raising notifications when the
      // same level is chosen again.
      if (this._guiSettings.CameraFiltersViewMode != value)
      {
        this._guiSettings.CameraFiltersViewMode = value;
        // Persisted immediately on change, not through Save.
        this._guiSettings.Save();
        this.RaisePropertyChanged();
        // Both derived flags are computed from FilterMode, so they must be re-raised by hand here.
        this.RaisePropertyChanged(nameof(this.IsAdvancedOrHigher));
        this.RaisePropertyChanged(nameof(this.IsGuruMode));
      }
    }
  }

  /// <summary>
  /// Relies on the numeric order of FilterModeLevel: any level at or above Advanced qualifies.
  /// </summary>
  public bool IsAdvancedOrHigher => this.FilterMode >= FilterModeLevel.Advanced;

  public bool IsGuruMode => this.FilterMode == FilterModeLevel.Guru;
  
  public List<CameraAngleEnum> AvailableCameraAngles { get; }
  /// <summary>
  /// Reads false until the helper emits a value, and again after Dispose has nulled the helper.
  /// </summary>
  public bool IsCameraAngleSet => this._isCameraAngleSetProp?.Value ?? false;
  public CameraAngleEnum CameraAngle
  {
    // Before the helper exists or has emitted a value, the angle reads as NotSet.
    get => this._cameraAngleProp?.Value ?? CameraAngleEnum.NotSet;

    // Choosing NotSet or Unknown also switches the source off. Choosing a real angle afterwards
    // does not switch it back on.
    set
    {
      // There is no direct change notification here; the displayed angle follows through the
      // pipelines built in the constructor, which watch VideoSource.CameraAngle.
      this.VideoSource.CameraAngle = value;
      if (value is CameraAngleEnum.NotSet or CameraAngleEnum.Unknown)
      {
        this.VideoSource.IsEnabled = false;
      }
    }
  }

  public ICameraSettingsEntryCropVM CropVM { get; }

  public ICameraSettingsEntrySharpeningVM SharpeningVM { get; }

  public ICameraSettingsEntryGammaVM GammaVM { get; }

  public ICameraSettingsEntryColorSaturationVM ColorSaturationVM { get; }

  public ICameraSettingsEntryToneMapVM ToneMapVM { get; }

  public ICameraSettingsEntryLocalToneMapVM LocalToneMapVM { get; }
  
  public ICameraSettingsEntryToneMapSimpleVM ToneMapSimpleVM { get; }

  public ICameraSettingsEntryIntrinsicsCorrectVM IntrinsicsCorrectVM { get; }

  public ICameraSettingsEntryDenoiseVM DenoiseVM { get; }

  public ICameraSettingsEntryTemporalDenoiseVM TemporalDenoiseVM { get; }

  public ICameraSettingsEntryRawDenoiseVM RawDenoiseVM { get; }

  public ICameraSettingsEntryDenoiseChromaGuidedVM DenoiseChromaGuidedVM { get; }

  public ICameraSettingsEntryColorCorrectionMatrixVM ColorCorrectionMatrixVM { get; }

  public ICameraSettingsEntryDemosaicVM DemosaicVM { get; }

  public ICameraSettingsEntryWhiteBalanceVM WhiteBalanceVM { get; }

  public ICameraSettingsEntryUnsharpV2VM SharpenUnsharpV2VM { get; }

  public ICameraSettingsEntrySharpenGuidedDetailEnhanceVM SharpenGuidedDetailEnhanceVM { get; }

  public ICameraSettingsEntrySharpenAdaptiveEdgeAwareVM SharpenAdaptiveEdgeAwareVM { get; }

  public ICameraSettingsEntryDetectArucoVM DetectArucoVM { get; }

  public ICameraSettingsEntryMirrorRotateVM MirrorRotateVM { get; }

  public ICameraSettingsEntryPixelFormatVM PixelFormatVM { get; }

  /// <summary>
  /// Toggles the edge overlay filter in the common settings.
  /// </summary>
  public bool ShowEdgesEnabled
  {
    get => this.VideoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled;
    set
    {
      // Only a real change rebuilds the processing transforms and raises a notification.
      if (this.VideoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled != value)
      {
        this.VideoSource.SettingsCommon.ShowEdgesFilterSettings.Enabled = value;
        this.VideoSource.UpdateProcessingTransforms();
        this.RaisePropertyChanged();
      }
    }
  }

  public bool IsDirectShowType
  {
    get
    {
      return this.VideoSource.Type is VideoSourceTypeEnum.DirectShow or VideoSourceTypeEnum.VideoAndAudio;
    }
  }

  public ICameraSettingsEntryDirectShowConfigVM? DirectShowVM { get; }

  public bool IsProsilicaGigEType => this.VideoSource.Type is VideoSourceTypeEnum.ProsilicaGigE;

  /// <summary>
  /// True only for source types whose device view model is also assigned as CameraRoiSettingsVM.
  /// </summary>
  public bool RegionOfInterestImplemented => this.VideoSource.Type is VideoSourceTypeEnum.ProsilicaGigE or VideoSourceTypeEnum.IDuEye;

  /// <summary>
  /// Also true for FlyCapture2 sources, because they share GenICamVM with GenICam sources.
  /// </summary>
  public bool HardwareRoiAvailable => this.RegionOfInterestImplemented || this.IsGenICamType;

  public bool ShowCropWithRoiAvailableWarning
  {
    get
    {
      // HardwareRoiAvailable is fixed after construction, so only IsCroppingActive needs watching;
      // the crop subscription in the constructor re-raises this property.
      return this.HardwareRoiAvailable && this.CropVM.IsCroppingActive;
    }
  }

  public ICameraSettingsEntryProsilicaConfigVM? ProsilicaVM { get; }

  /// <summary>
  /// Non-null only for ProsilicaGigE and IDuEye sources, where it is the same object as ProsilicaVM
  /// or UEyeVM.
  /// </summary>
  public ICameraRoiSettingsVM? CameraRoiSettingsVM { get; }

  public bool IsUEyeType => this.VideoSource.Type == VideoSourceTypeEnum.IDuEye;

  /// <summary>
  /// Written as a side effect of the host speed warning pipeline through ShowWarningForDeviceSpeed.
  /// The setter raises no change notification of its own.
  /// </summary>
  public string? ShowLimitedHostSpeedWarningText { get; set; }

  public ICameraSettingsEntryUEyeConfigVM? UEyeVM { get; }

  public bool IsPointGreyType => this.VideoSource.Type == VideoSourceTypeEnum.PointGrey;

  public ICameraSettingsEntryPointGreyConfigVM? PointGreyVM { get; }

  public bool IsHalconType => this.VideoSource.Type == VideoSourceTypeEnum.Halcon;

  public ICameraSettingsEntryGenICamVM? GenICamVM { get; }

  /// <summary>
  /// Decided by whether the device view model exists, so FlyCapture2 sources also report true.
  /// </summary>
  public bool IsGenICamType => this.GenICamVM is not null;

  public ICameraSettingsEntryDebugCamConfigVM? DebugCamVM { get; }

  public ICameraSettingsEntryHalconConfigVM? HalconVM { get; }

  public bool IsMobileCameraType => this.VideoSource.Type == VideoSourceTypeEnum.MobileCamera;

  /// <summary>
  /// Both warnings read the helpers' current values; the default helpers keep them at false for
  /// types without a pipeline.
  /// </summary>
  public bool ShowFpsLimitedByExposureWarning => this._showFpsLimitedByExposureWarning.Value;

  public bool ShowLimitedByHostSpeedWarning => this._showLimitedByHostSpeedWarning.Value;

  public VideoSource VideoSource { get; }

  public IVideoDevice VideoDevice { get; }

  public bool IsRawMode => this._isRawModeProp.Value;

  public IVideoFrameDistributor? VideoFrameDistributor => this._videoFrameDistributor;

  public ICameraSettingsEntryDebugVM? DebugVM { get; }

  /// <summary>
  /// Only the Halcon and GenICam device view models are saved here. The Halcon save is synchronous
  /// and the GenICam save is awaited, so callers finish only after the device configuration has
  /// been written.
  /// </summary>
  public async Task Save()
  {
    // Save any device-specific configuration
    if (this.HalconVM is not null)
    {
      this.HalconVM.Save();
    }

    if (this.GenICamVM is not null)
    {
      await this.GenICamVM.Save();
    }
  }

  /// <summary>
  /// ReactiveCommand.Create wraps the synchronous reset.
  /// </summary>
  public ICommand ResetAllFiltersToDefaultsCommand =>
    this._resetAllFiltersToDefaultsCommand ??= ReactiveCommand.Create(this.ResetAllFiltersToDefaults);

  private void ResetAllFiltersToDefaults()
  {
    // Writes the defaults into the model, keyed by the source name, and then rebuilds the
    // transforms so processing uses them before the entries are refreshed.
    VideoSourceDefaults.ApplyDefaultFilters(this.VideoSource, this.VideoSource.Name);
    this.VideoSource.UpdateProcessingTransforms();
    // Keep view models in sync with the reapplied defaults.
    this.WhiteBalanceVM.Enable = this.VideoSource.SettingsCommon.WhiteBalanceFilterSettings.Enabled;
    this.WhiteBalanceVM.ResetToDefaultsCommand.Execute(null);
    this.GammaVM.Enable = this.VideoSource.SettingsCommon.GammaFilterSettings.Enabled;
    this.GammaVM.ResetToDefaultsCommand.Execute(null);
    this.ColorSaturationVM.Enable = this.VideoSource.SettingsCommon.ColorSaturationFilterSettings.Enabled;
    this.ColorSaturationVM.ResetToDefaultsCommand.Execute(null);
    this.DenoiseVM.Enable = this.VideoSource.SettingsCommon.DenoiseFilterSettings.Enabled;
    this.DenoiseVM.ResetToDefaultsCommand.Execute(null);
    this.DenoiseChromaGuidedVM.Enable = this.VideoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.Enabled;
    this.DenoiseChromaGuidedVM.ResetToDefaultsCommand.Execute(null);
    this.TemporalDenoiseVM.Enable = this.VideoSource.SettingsCommon.TemporalDenoiseFilterSettings.Enabled;
    this.TemporalDenoiseVM.ResetToDefaultsCommand.Execute(null);
    this.SharpeningVM.Enable = this.VideoSource.SettingsCommon.UnsharpFilterSettings.Enabled;
    this.SharpeningVM.ResetToDefaultsCommand.Execute(null);
    this.SharpenUnsharpV2VM.Enable = this.VideoSource.SettingsCommon.UnsharpV2FilterSettings.Enabled;
    this.SharpenUnsharpV2VM.ResetToDefaultsCommand.Execute(null);
    this.SharpenGuidedDetailEnhanceVM.Enable = this.VideoSource.SettingsCommon.GuidedDetailEnhanceFilterSettings.Enabled;
    this.SharpenGuidedDetailEnhanceVM.ResetToDefaultsCommand.Execute(null);
    this.SharpenAdaptiveEdgeAwareVM.Enable = this.VideoSource.SettingsCommon.AdaptiveEdgeAwareSharpenFilterSettings.Enabled;
    this.SharpenAdaptiveEdgeAwareVM.ResetToDefaultsCommand.Execute(null);
    this.RawDenoiseVM.Enable = this.VideoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Enabled;
    this.RawDenoiseVM.ResetToDefaultsCommand.Execute(null);
    // The demosaic entry is only reset; its enabled flag is not set from the model.
    this.DemosaicVM.ResetToDefaultsCommand.Execute(null);
    this.ColorCorrectionMatrixVM.Enable = this.VideoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled;
    this.ColorCorrectionMatrixVM.ResetToDefaultsCommand.Execute(null);
    this.LocalToneMapVM.Enable = this.VideoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled;
    this.LocalToneMapVM.ResetToDefaultsCommand.Execute(null);
    // Takes the local tone map's flag, matching the sync subscription that already mirrored the
    // line above onto this entry.
    this.ToneMapSimpleVM.Enable = this.VideoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled;
    this.ToneMapSimpleVM.ResetToDefaultsCommand.Execute(null);
  }

  /// <summary>
  /// Builds the exposure warning for Prosilica, IDuEye and GenICam sources only. In each case the
  /// threshold is 1 / frame-rate Max, and the warning is on while the scaled exposure exceeds it.
  /// </summary>
  private ObservableAsPropertyHelper<bool> CreateFpsLimitedByExposureWarningProperty()
  {
    switch (this.VideoSource.Type)
    {
      case VideoSourceTypeEnum.ProsilicaGigE:
        // Example: a Max of 100 gives a threshold of 0.01. An exposure of 20000 scales to 0.02,
        // which exceeds 0.01, so the warning shows.
        IObservable<double?> thresholdTps = this.ProsilicaVM.FrameRate.WhenAnyValue(v => v.Max)
                                                .Select(v =>
                                                        {
                                                          const double one = 1.0;
                                                          double? maxTps = v;
                                                          // A null Max gives a null threshold. A lifted
                                                          // comparison with null is false, so the warning
                                                          // stays off.
                                                          return maxTps is null ? null : one / maxTps;
                                                        })
                                                .DistinctUntilChanged();
        // This path divides the exposure by 1,000,000, while the IDuEye path divides by 1,000. An
        // IDuEye exposure of 20 therefore also scales to 0.02.
        IObservable<double> exposureTime = this.ProsilicaVM.ExposureValue.WhenAnyValue(v => v.Value)
                                               .Select(v => (double)v / 1000.0 / 1000.0)
                                               .DistinctUntilChanged();
        // CombineLatest waits until both streams have produced a value, so the warning updates
        // whenever either the frame-rate Max or the exposure changes.
        return thresholdTps.CombineLatest(exposureTime, (maxTps, exposure) => exposure > maxTps)
                           .Catch<bool, Exception>(
                             e =>
                             {
                               Log.VM.Error(e, "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a ProsilicaGigE camera");
                               return Observable.Empty<bool>();
                             })
                           .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning, scheduler: RxSchedulers.MainThreadScheduler);
      case VideoSourceTypeEnum.IDuEye:
        var thresholdTps2 = this.UEyeVM.FrameRateValue.WhenAnyValue(v => v.Max)
                              .Select(v =>
                                {
                                  const double one = 1.0;
                                  double? maxTps = v;
                                  return maxTps is null ? null : one / maxTps;
                                })
                              .DistinctUntilChanged();
        var exposureTime2 = this.UEyeVM.ExposureValue.WhenAnyValue(v => v.Value)
                             .Select(v => (double)v / 1000.0)
                             .DistinctUntilChanged();
        return thresholdTps2.CombineLatest(exposureTime2, (maxTps, exposure) => exposure > maxTps)
                          .Catch<bool, Exception>(
                            e =>
                            {
                              Log.VM.Error(e, "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a IDS camera");
                              return Observable.Empty<bool>();
                            })
                          .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning, scheduler: RxSchedulers.MainThreadScheduler);
      case VideoSourceTypeEnum.GenICam:
        // Either node may be absent. In that case no pipeline is built and the warning stays
        // false.
        if (this.GenICamVM.FrameRateValue != null && this.GenICamVM.ExposureValue != null)
        {
          var thresholdTps3 = this.GenICamVM.FrameRateValue.WhenAnyValue(v => v.Max)
                                .Select(v =>
                                  {
                                    const double one = 1.0;
                                    double? maxTps = v;
                                    return maxTps is null ? null : one / maxTps;
                                  })
                                .DistinctUntilChanged();
          var exposureTime3 = this.GenICamVM.ExposureValue.WhenAnyValue(v => v.Value)
                               .Select(v => v / 1000.0 / 1000.0)
                               .DistinctUntilChanged();
          return thresholdTps3.CombineLatest(exposureTime3, (maxTps, exposure) => exposure > maxTps)
                            .Catch<bool, Exception>(
                              e =>
                              {
                                Log.VM.Error(e, "Error when retrieving the value of the ShowFpsLimitedByExposureWarning property for a Spinnaker camera");
                                return Observable.Empty<bool>();
                              })
                            .ToProperty(this, vm => vm.ShowFpsLimitedByExposureWarning, scheduler: RxSchedulers.MainThreadScheduler);
        }
        
        // FlyCapture2 sources share GenICamVM but fall through to the default branch below, so
        // their warning is fixed at false.
        return ObservableAsPropertyHelper<bool>.Default(false);

      default:
        return ObservableAsPropertyHelper<bool>.Default(false);
    }
  }

  /// <summary>
  /// Pairs the decision with its text and stores the text for the view before returning the flag to
  /// the pipeline.
  /// </summary>
  private bool ShowWarningForDeviceSpeed(string? usbSpeed, long gigESpeed)
  {
    var (show, text) = ShowWarningForDeviceSpeedSelector(usbSpeed, gigESpeed);
    this.ShowLimitedHostSpeedWarningText = text;
    return show;
  }

  /// <summary>
  /// Extracts whether to show the limited by host speed warning
  /// </summary>
  private static (bool, string?) ShowWarningForDeviceSpeedSelector(string? usbSpeed, long gigESpeed)
  {
    // nameof yields the enum member name, "SuperSpeed", as the reference USB speed string.
    const string standardSpeed = nameof(DeviceCurrentSpeedEnum.SuperSpeed);
    // The comparison ignores case and symbols, so "superspeed" and "Super-Speed" both count as
    // normal.
    var usbSpeedNormal = usbSpeed is not null && string.Compare(usbSpeed, standardSpeed, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreSymbols) == 0;
    // Any other non-empty USB speed, for example "HighSpeed", triggers the warning and becomes the
    // warning text unchanged.
    if (!string.IsNullOrEmpty(usbSpeed) && !usbSpeedNormal)
    {
      return (true, usbSpeed);
    }

    // Zero is what the pipeline emits before a real link speed arrives, so it is treated as "no
    // GigE data".
    if (gigESpeed != 0)
    {
      // Values up to 10000 are read as megabits per second and larger values as bits per second.
      // So 100 means 100 Mbit/s, and 1,000,000,000 means 1000 Mbit/s.
      var linkSpeed = gigESpeed <= 10000 ? gigESpeed.MegabitsPerSecond() : gigESpeed.BitsPerSecond();

      var speedInMegaBitsPerSecond = linkSpeed.ToUnit(UnitsNet.Units.BitRateUnit.MegabitPerSecond);
      // Links at or below 100 Mbit/s warn. For example, 100 or 100,000,000 warns, while 1000 does
      // not.
      if (speedInMegaBitsPerSecond <= 100.MegabitsPerSecond())
      {
        // The text is the rounded-down megabit value, formatted by UnitsNet's bit rate type.
        var text = Math.Floor(speedInMegaBitsPerSecond.MegabitsPerSecond).MegabitsPerSecond().ToString();
        return (true, text);
      }
    }

    // This also covers the pipeline's initial ("", 0) pair, so the property starts at false.
    return (false, string.Empty);
  }

  /// <summary>
  /// Builds the warning only when a GenICam view model exposes all three nodes it checks. Otherwise
  /// the warning stays false.
  /// </summary>
  private ObservableAsPropertyHelper<bool> CreateLimitedByHostSpeedWarningProperty()
  {
    if (this.GenICamVM == null)
    {
      return ObservableAsPropertyHelper<bool>.Default(false);
    }

    if (this.GenICamVM.DeviceCurrentSpeedUSB == null)
    {
      return ObservableAsPropertyHelper<bool>.Default(false);
    }

    if (this.GenICamVM.DeviceLinkSpeed == null)
    {
      return ObservableAsPropertyHelper<bool>.Default(false);
    }

    if (this.GenICamVM.DeviceType == null)
    {
      return ObservableAsPropertyHelper<bool>.Default(false);
    }

    // Both StartWith seeds let CombineLatest emit at once with ("", 0), instead of waiting for
    // both device nodes to report.
    return this.GenICamVM.DeviceCurrentSpeedUSB
               .WhenAnyValue(v => v.Value)
               .StartWith(string.Empty)
               .DistinctUntilChanged()
               .CombineLatest(this.GenICamVM.DeviceLinkSpeed.WhenAnyValue(v => v.Value)
                                 .StartWith(0)
                                 .DistinctUntilChanged(),
                              (s, l) => this.ShowWarningForDeviceSpeed(s, l))
               .Catch<bool, Exception>(
                 e =>
                 {
                   Log.VM.Error(e, "Error when retrieving the value of the ShowLimitedByHostSpeedWarning property for a Spinnaker camera");
                   // The argument only fixes the element type. No value is emitted, so after an
                   // error the property keeps what it last showed.
                   return Observable.Empty(false);
                 })
               .ToProperty(this, vm => vm.ShowLimitedByHostSpeedWarning, scheduler: RxSchedulers.MainThreadScheduler);
  }

  /// <summary>
  /// Device view models are disposed first, then the helpers and subscriptions. Fields that are
  /// nulled keep later getters on their fallback values.
  /// </summary>
  public void Dispose()
  {
    if (this._isDisposed)
    {
      return;
    }

    // The finally block marks the object disposed even if a child throws, so a second call does
    // not retry the remaining steps.
    try
    {
      this.DirectShowVM?.Dispose();
      this.ProsilicaVM?.Dispose();
      this.UEyeVM?.Dispose();
      this.GenICamVM?.Dispose();
      this.WhiteBalanceVM.Dispose();

      this._showFpsLimitedByExposureWarning.Dispose();
      this._showLimitedByHostSpeedWarning.Dispose();
      this._cropWarningSubscription?.Dispose();
      this._toneMapEnableSyncSubscription?.Dispose();

      this._isCameraAngleSetProp?.Dispose();
      this._isCameraAngleSetProp = null;
      this._cameraAngleProp?.Dispose();
      this._cameraAngleProp = null;

      this._halconVM?.Dispose();
      this._halconVM = null;

      this._isRawModeProp.Dispose();

      this.DebugVM?.Dispose();
      this.DetectArucoVM?.Dispose();
    }
    finally
    {
      this._isDisposed = true;
    }
  }
}
