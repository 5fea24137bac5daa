/*
 * A view model for the DirectShow settings of one video source. It reads and writes the source's
 * SettingsDirectShow and SettingsCommon values, and builds optional child view models for proc
 * amp, analog video decoder and camera control when the device reports support for them. Each
 * setting change raises PropertyChanged and then starts HandleVideoOptionsChanged without waiting
 * for it. That method asks the device's DirectShow configurator to apply the new options and shows
 * an error dialog if this fails. While the device is open, a timer refreshes the child view models
 * once a second. Dispose tears down the commands and subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelraLin.Collect.Core.Video;
using VideoSourceDirectShow = MelraLin.Collect.Core.Video.VideoSourceDirectShow;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using Vanara.PInvoke;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;
using CrossbarRouting = MelraLin.MotionCatalyst.DomainModel.Video.CrossbarRouting;
using DirectShowMediaTypeConnectionEum = MelraLin.MotionCatalyst.DomainModel.Video.DirectShowMediaTypeConnectionEum;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <see cref="CameraConfigSettingsDirectshowProcAmpVM"/>
public sealed class CameraConfigSettingsDirectshowVM :
    ReactiveObject,
    ICameraSettingsEntryDirectShowConfigVM,
    IDisposable
{
    #region Construction

    public CameraConfigSettingsDirectshowVM(
        IVideoDevice videoDevice,
        VideoSourceDirectShow videoSource,
        IMessageDialogService messageDialogService)
    {
        // The dialog service is shared with the camera-control child view model, and the error
        // paths below use it.
        _messageDialogService = messageDialogService;

        // Video source.       
        _videoDevice = videoDevice;
        // VideoSource must be assigned before the crossbar lists and capability checks below,
        // because they all read VideoSource.SettingsDirectShow.
        VideoSource = videoSource;

        // Commands.
        _configureVideoSourceCommand = ReactiveCommand.CreateFromTask(ConfigureVideoSourceAsync);
        // Exceptions that the command bodies rethrow after showing their dialog end up here and
        // are logged, so the command keeps working.
        _sub.Add(_configureVideoSourceCommand.ThrownExceptions.Subscribe(e =>
        {
            Log.Video.Error(e, "Unhandled error configuring video source");
        }));

        _configureVideoSourcePinCommand = ReactiveCommand.CreateFromTask(ConfigureVideoSourcePinAsync);
        _sub.Add(_configureVideoSourcePinCommand.ThrownExceptions.Subscribe(e =>
        {
            Log.Video.Error(e, "Unhandled error configuring video source pin");
        }));

        // Each crossbar port becomes a CrossbarPortVM holding its index and connector label.
        // CrossbarInput and CrossbarOutput later match these entries against the saved routing by
        // PinIndex.
        CrossbarInputsList = new List<ICrossbarPortVM>();
        CrossbarInputsList.AddAll(VideoSource.SettingsDirectShow.CrossbarInputs.Select((a) => new CrossbarPortVM()
        {
            PinIndex = a.Index,
            PhysicalConnector = a.PhysicalConnector
        }));

        CrossbarOutputsList = new List<ICrossbarPortVM>();
        CrossbarOutputsList.AddAll(VideoSource.SettingsDirectShow.CrossbarOutputs.Select((a) => new CrossbarPortVM()
        {
            PinIndex = a.Index,
            PhysicalConnector = a.PhysicalConnector
        }));

        // Proc amp.
        if (VideoSource.SettingsDirectShow.HasProcAmpSupport)
        {
            // Child view models exist only when the matching capability flag is set. Otherwise
            // they stay null, and the IsXxxAvailable properties and UpdateAsync check for that
            // null.
            ProcAmpVM = new CameraConfigSettingsDirectshowProcAmpVM(_videoDevice, VideoSource);
        }

        // Analog video decoder.
        if (VideoSource.SettingsDirectShow.HasAnalogVideoDecoderSupport)
        {
            VideoDecoderVM = new CameraConfigSettingsDirectshowVideoDecoderVM(_videoDevice, VideoSource);
        }

        // Camera control.
        if (VideoSource.SettingsDirectShow.HasCameraControlSupport)
        {
            CameraControlVM = new CameraConfigSettingsDirectshowCameraControlVM(_videoDevice, VideoSource, _messageDialogService);
        }

        // Localized strings.
        UpdateLocalizedStrings();
        // Re-reads the two cached error strings whenever the UI culture changes, so dialogs shown
        // later use the current language.
        Loc.Service.CultureChanged += (sender, args) => UpdateLocalizedStrings();

        // Update at set interval.
        TimeSpan delayTime = 0.s();
        // With a zero delay and a one-second interval, the first refresh fires immediately and
        // later ones follow every second.
        TimeSpan intervalTime = 1.s();

        // The device's IsOpen value drives the refresh timer through SwitchIf. Each tick calls
        // UpdateAsync, and Concat emits the resulting tasks' completions in tick order. The
        // subscription is stored in _sub so Dispose stops the refreshing.
        _sub.Add(
            videoDevice.WhenAnyValue(v => v.IsOpen)
            .SwitchIf(() => Observable.Timer(delayTime, intervalTime))
           .Select(_ => UpdateAsync().ToObservable())
           .Concat()
           .Subscribe());
    }



    #endregion

    #region Methods

    public void Dispose()
    {
        // A repeated Dispose call returns here without touching the already disposed commands.
        if (_isDisposed) { return; }
        try
        {
            _configureVideoSourceCommand.Dispose();
            _configureVideoSourcePinCommand.Dispose();
            _sub.Dispose();
        }
        finally
        {
            // Set in finally, so the object counts as disposed even if one of the Dispose calls
            // above throws.
            _isDisposed = true;
        }
    }



    private void UpdateLocalizedStrings()
    {
        // These strings are cached in fields so the error paths can show them without a lookup.
        _cameraNotAvailableHeading = Loc.Service.GetString("Error.Camera.NotAvailable");
        _couldNotChangeCameraSettingsErrorMessage = Loc.Service.GetString("Error.Camera.CouldNotChangeSettings");
    }



    #region Properties

    /// <inheritdoc />    
    public ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }


    /// <inheritdoc />
    public ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }

    /// <inheritdoc />
    public bool UseTimeStampManually
    {
        // The setting is stored on the source itself. The setter applies it to the running device
        // through HandleVideoOptionsChanged.
        get => VideoSource.SettingsDirectShow.TimeStampManually;
        set
        {
            VideoSource.SettingsDirectShow.TimeStampManually = value;
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    /// <inheritdoc />
    public ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; }

    /// <inheritdoc />
    public VideoSourceDirectShow VideoSource { get; }

    /// <inheritdoc />
    public bool IsProcAmpAvailable => ProcAmpVM != null;

    /// <inheritdoc />
    public bool IsCameraControlAvailable => CameraControlVM != null;

    /// <inheritdoc />
    public bool IsVideoDecoderAvailable => VideoDecoderVM != null;

    /// <inheritdoc />
    public bool CanSetMediaType => VideoSource.Type == VideoSourceTypeEnum.Camera;

    /// <inheritdoc />
    public bool CanConfigureVideoSource => VideoSource.Type == VideoSourceTypeEnum.Camera;

    /// <inheritdoc />
    public bool CanConfigureVideoCrossbar => VideoSource.Type == VideoSourceTypeEnum.Camera && VideoSource.SettingsDirectShow.HasCrossbar;

    /// <inheritdoc />
    public bool CanConfigureVideoSourcePin => VideoSource.Type == VideoSourceTypeEnum.Camera;

    /// <inheritdoc />
    public ICommand ConfigureVideoSourceCommand => _configureVideoSourceCommand;

    /// <inheritdoc />
    public ICommand ConfigureVideoCrossbarCommand => _configureVideoSourceCrossbarCommand ??= ReactiveCommand.Create(ConfigureVideoSourceCrossbar);

    /// <inheritdoc />
    public ICommand ConfigureVideoSourcePinCommand => _configureVideoSourcePinCommand;

    /// <inheritdoc />
    public bool CanOverrideInterlacedMode => VideoSource.Type switch
    {
        VideoSourceTypeEnum.File => false,
        VideoSourceTypeEnum.Image => false,
        VideoSourceTypeEnum.Camera => true,
        _ => false,
    };

    /// <inheritdoc />
    public bool SetMediaType
    {
        // True only for Default. Setting false stores Automatic, so any other stored value also
        // reads back as false.
        get => VideoSource.SettingsDirectShow.MediaTypeConnection == DirectShowMediaTypeConnectionEum.Default;
        set
        {
            if (value)
            {
                VideoSource.SettingsDirectShow.MediaTypeConnection = DirectShowMediaTypeConnectionEum.Default;
            }
            else
            {
                VideoSource.SettingsDirectShow.MediaTypeConnection = DirectShowMediaTypeConnectionEum.Automatic;
            }

            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    /// <inheritdoc />
    public IDictionary<int, MediaTypeDS> MediaTypes
    {
        // Returns null when the device cache has no entry for this source. Otherwise it returns
        // the filtered list, which keeps the original indices as keys.
        get
        {
            if (!DirectShowDeviceCache.TryGet(VideoSource, out var mediaTypes, out _))
            {
                return null;
            }

            return FilterMediaTypes(mediaTypes);
        }
    }

    // Filter the media type dictionary down to only contain the unique media types. There may be identical media types with indices e.g. 2 and 5.
    // It not meaningful to the user to display duplicates with different indices.
    // The number of frame rates with 320x240 in SUNY-P30475A was 30, with this code the 30 frame rates can be reduced to 1 unique frame rate.
    private IDictionary<int, MediaTypeDS> FilterMediaTypes(IDictionary<int, MediaTypeDS> mediaTypes)
    {
        // Splits entries into those with only a VideoInfoHeader and those with only a
        // VideoInfoHeader2. Entries that have both headers or neither are in neither group.
        IEnumerable<KeyValuePair<int, MediaTypeDS>> kvDecoded = mediaTypes.Where(v => v.Value.VideoInfoHeader != null && v.Value.VideoInfoHeader2 == null);
        IEnumerable<KeyValuePair<int, MediaTypeDS>> kv2Decoded = mediaTypes.Where(v => v.Value.VideoInfoHeader == null && v.Value.VideoInfoHeader2 != null);
        // Example: six entries, three with only VideoInfoHeader and three with only
        // VideoInfoHeader2. The counts match, so only the three VideoInfoHeader2 entries are
        // returned, under their original keys. With counts of three and two, all six entries are
        // returned unchanged.
        if (kvDecoded.Count() == kv2Decoded.Count())
        {
            return kv2Decoded.ToDictionary(kv => kv.Key, kv => kv.Value);
        }
        return mediaTypes;
    }

    /// <inheritdoc />
    public KeyValuePair<int, MediaTypeDS> SelectedMediaType
    {
        get
        {
            // Reads the unfiltered cache, so the stored index is looked up among all media types
            // and not only those shown by MediaTypes.
            if (!DirectShowDeviceCache.TryGet(VideoSource, out var mediaTypes, out _))
            {
                return default;
            }

            // Find the selected media type.
            var customMediaTypeIndex = VideoSource.SettingsDirectShow.CustomMediaTypeIndex;
            // Indices are treated as one-based. With five media types, index 0 or 6 yields the
            // sentinel (-1, null), and index 5 looks up key 5.
            if (customMediaTypeIndex <= 0 || customMediaTypeIndex > mediaTypes.Count)
            {
                return new KeyValuePair<int, MediaTypeDS>(-1, null);
            }
            var value = mediaTypes[customMediaTypeIndex];
            return new KeyValuePair<int, MediaTypeDS>(customMediaTypeIndex, value);
        }
        set
        {
            // Only the key is stored. The setter does not check that the index lies within the
            // range accepted by the getter.
            VideoSource.SettingsDirectShow.CustomMediaTypeIndex = value.Key;
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    /// <inheritdoc />
    public VideoInterlacedMode VideoInterlacedMode
    {
        get => VideoSource.SettingsCommon.InterlacedInputMode;
        set
        {
            // Skipping an unchanged value avoids rebuilding the processing transforms and
            // restarting the device for nothing.
            if (VideoSource.SettingsCommon.InterlacedInputMode == value)
            {
                return;
            }
            VideoSource.SettingsCommon.InterlacedInputMode = value;
            // Rebuilds the source's processing transforms from the new interlaced mode before the
            // device options are re-applied.
            VideoSource.UpdateProcessingTransforms();
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    #endregion

    #endregion

    #region Protected methods

    private async Task UpdateAsync()
    {
        try
        {
            // Timer ticks can still arrive around open or close changes, so the device is checked
            // again before any child reads its values.
            if (!_videoDevice.IsOpen)
            {
                return;
            }

            ProcAmpVM?.Update(false);
            if (CameraControlVM != null)
            {
                // Camera control updates asynchronously. Proc amp and decoder update synchronously
                // and run before and after it.
                await CameraControlVM.UpdateAsync(false);
            }
            VideoDecoderVM?.Update();
        }
        catch (VideoException e)
        {
            // A VideoException is only logged as a warning. The task then completes normally and
            // the refresh sequence goes on with the next tick.
            Log.VM.Warn(e);
        }
    }

    /// <summary>
    /// Whether the half-resolution mode can be used.
    /// </summary>
    public bool CanUseHalfResolution => VideoSource.Type == VideoSourceTypeEnum.Camera;

    /// <summary>
    /// Sets whether to use a half-resolution mode of the camera for better speed and offset the performance hit of adding processing.     
    /// </summary>
    public bool UseHalfResolution
    {
        // Like the other setting properties, a change is applied by re-running the device option
        // update.
        get => VideoSource.SettingsDirectShow.ResizeHalf;
        set
        {
            VideoSource.SettingsDirectShow.ResizeHalf = value;
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    #endregion

    #region Private fields and properties

    /// <summary>
    /// Only the constructor assigns this, but the methods below still check it for null before use.
    /// </summary>
    private readonly IVideoDevice _videoDevice;
    /// <summary>
    /// Holds the refresh pipeline and both ThrownExceptions subscriptions, all released together in
    /// Dispose.
    /// </summary>
    private readonly DisposableGroup _sub = new();

    // Commands
    private readonly ReactiveCommand<Unit, Unit> _configureVideoSourceCommand;
    /// <summary>
    /// Created on first access of ConfigureVideoCrossbarCommand and not disposed in Dispose.
    /// </summary>
    private ICommand _configureVideoSourceCrossbarCommand;
    private readonly ReactiveCommand<Unit, Unit> _configureVideoSourcePinCommand;

    private bool _isDisposed;
    /// <summary>
    /// Start empty and are filled by UpdateLocalizedStrings during construction.
    /// </summary>
    private string _cameraNotAvailableHeading = string.Empty;
    private string _couldNotChangeCameraSettingsErrorMessage = string.Empty;
    private readonly IMessageDialogService _messageDialogService;

    #endregion

    #region Video source methods

    private async Task ConfigureVideoSourceAsync()
    {
        Window activeWindow = null;
        try
        {
            // Runs only when the device exposes a DirectShow configurator. Otherwise the command
            // completes without doing anything.
            if (_videoDevice?.GetConfig() is IDirectshowConfigurator directshowConfiguration)
            {
                // Attempt to get the window, if the window is active, use it, otherwise use the main window
                activeWindow = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
                if (activeWindow == null)
                {
                    activeWindow = Application.Current.MainWindow;
                }

                // EnsureHandle creates the Win32 handle if the window does not have one yet, so a
                // valid HWND can be passed to the configurator.
                var hwndSource = new WindowInteropHelper(activeWindow ?? throw new InvalidOperationException()).EnsureHandle();
                await directshowConfiguration.ConfigureVideoSourceAsync(new HWND(hwndSource));
            }
        }
        catch (CameraIsUnavailableException e)
        {
            Log.Video.Error(e, "Unable to configure the video source");
            _messageDialogService.ShowErrorDialog(_cameraNotAvailableHeading,
                "Could not configure the video source, check that the camera is connected and try again");
            // Closes the same window that was chosen above, not the main window found by
            // CloseCurrentWindow.
            activeWindow?.Close();
        }
        catch (Exception)
        {
            _messageDialogService.ShowErrorDialog($"Unknown error", $"The third party camera control reported an unknown error");
            // Rethrowing after the dialog lets the command's ThrownExceptions subscription log the
            // error.
            throw;
        }
    }

    private void ConfigureVideoSourceCrossbar()
    {
        try
        {
            // The pattern matches only a non-null device, which must also provide a DirectShow
            // configurator.
            if (_videoDevice is { } videoDevice and { } && videoDevice.GetConfig() is IDirectshowConfigurator directshowConfiguration)
            {
                directshowConfiguration.ConfigureVideoSourceCrossbarAsync(HWND.NULL);
            }
        }
        catch (Exception)
        {
            _messageDialogService.ShowErrorDialog($"Unknown error", $"The third party camera control reported an unknown error");
            throw;
        }
    }

    private async Task ConfigureVideoSourcePinAsync()
    {
        try
        {
            // A null device ends the command quietly, without a dialog.
            if (_videoDevice is not { } videoDevice)
            {
                return;
            }

            if (videoDevice.GetConfig() is IDirectshowConfigurator directshowConfiguration)
            {
                // Unlike ConfigureVideoSourceAsync, no window handle is passed here, only
                // HWND.NULL.
                await directshowConfiguration.ConfigureVideoSourcePinAsync(HWND.NULL);
            }
        }
        catch (CameraIsUnavailableException e)
        {
            Log.Video.Error(e, "Unable to configure the video source pin, not supported when the camera is in its current state");
            _messageDialogService.ShowErrorDialog(_cameraNotAvailableHeading,
                "Could not configure the video source pin, check that the camera is connected and try again");
            // Closes whichever window is active once the user has dismissed the error dialog.
            CloseCurrentWindow();
        }
        catch (Exception)
        {
            _messageDialogService.ShowErrorDialog($"Unknown error", $"The third party camera control reported an unknown error");
            throw;
        }
    }

    private static void CloseCurrentWindow()
    {
        // SingleOrDefault returns null when no window is active, and throws if more than one
        // reports IsActive.
        Window w = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
        if (w == null)
        {
            Log.VM.Error("Unbale to get a Window instance for the Advanced Settings window");
        }
        w?.Close();
    }

    private void HandleVideoOptionsChanged()
    {
        // Fire-and-forget so property setters return at once. The OnlyOnFaulted continuation logs
        // any exception the async method did not catch itself, such as one that is not a
        // VideoException or CameraIsUnavailableException.
        HandleVideoOptionsChangedAsync().ContinueWith(t => Log.VM.Error(t.Exception.GetBaseException(), "Unhandled error changing camera settings"), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }

    private async Task HandleVideoOptionsChangedAsync()
    {
        // Without a device or a DirectShow configurator there is nothing to apply. The setting
        // stays stored on the source only.
        if (_videoDevice is not { } videoDevice)
        {
            return;
        }

        if (videoDevice.GetConfig() is not IDirectshowConfigurator directShowConfig)
        {
            return;
        }

        try
        {
            // Applies all current source settings to the device. A failure can mean the camera did
            // not restart with them.
            await directShowConfig.ChangeVideoOptionsAsync();
        }
        catch (VideoException e) when (e.ErrorType is VideoErrorEnum.ConnectionFailed or VideoErrorEnum.CouldNotChangeSource)
        {
            // Connection or source-change failures are logged as warnings, other VideoExceptions
            // as errors. All three catch branches show the same dialog.
            Log.VM.Warn(e, "Could not change camera settings, the camera did not restart");
            ShowCouldNotChangeSettings();
        }
        catch (VideoException e)
        {
            Log.VM.Error(e, "Could not change camera settings");
            ShowCouldNotChangeSettings();
        }
        catch (CameraIsUnavailableException e)
        {
            Log.VM.Warn(e, "Could not change camera settings, the camera is unavailable");
            ShowCouldNotChangeSettings();
        }
    }

    private void ShowCouldNotChangeSettings()
    {
        // Uses the localized strings cached by UpdateLocalizedStrings, then closes the active
        // window.
        _messageDialogService.ShowErrorDialog(_cameraNotAvailableHeading, _couldNotChangeCameraSettingsErrorMessage);
        CloseCurrentWindow();
    }

    /// <summary>
    /// Item for the crossbar input and output lists. PinIndex is the value compared with the stored
    /// CrossbarRouting pins.
    /// </summary>
    public sealed class CrossbarPortVM : ReactiveObject, ICrossbarPortVM
    {
        private string _physicalConnector;
        private int _pinIndex;

        public string PhysicalConnector { get => _physicalConnector; set => this.RaiseAndSetIfChanged(ref _physicalConnector, value); }
        public int PinIndex { get => _pinIndex; set => this.RaiseAndSetIfChanged(ref _pinIndex, value); }

        public override string ToString()
        {
            // For example, pin 2 with connector "Video Composite" shows as "2 : Video Composite".
            return $"{PinIndex} : {PhysicalConnector}";
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Filled once in the constructor from the source's crossbar ports and not refreshed
    /// afterwards.
    /// </summary>
    public List<ICrossbarPortVM> CrossbarInputsList { get; }

    public List<ICrossbarPortVM> CrossbarOutputsList { get; }

    public ICrossbarPortVM CrossbarInput
    {
        // Returns null when no listed port has the routing's input pin index.
        get => CrossbarInputsList.FirstOrDefault((ICrossbarPortVM a) => a.PinIndex == VideoSource.SettingsDirectShow.CrossbarRouting.InputPin);
        set
        {
            // A new CrossbarRouting replaces the old one and carries over the current output pin,
            // so only the input side changes.
            VideoSource.SettingsDirectShow.CrossbarRouting = new CrossbarRouting
            {
                InputPin = value.PinIndex,
                OutputPin = VideoSource.SettingsDirectShow.CrossbarRouting.OutputPin
            };
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    public ICrossbarPortVM CrossbarOutput
    {
        get => CrossbarOutputsList.FirstOrDefault((ICrossbarPortVM a) => a.PinIndex == VideoSource.SettingsDirectShow.CrossbarRouting.OutputPin);
        set
        {
            // Mirrors CrossbarInput: the input pin is kept and only the output pin is replaced
            // before the options are re-applied.
            VideoSource.SettingsDirectShow.CrossbarRouting = new CrossbarRouting
            {
                InputPin = VideoSource.SettingsDirectShow.CrossbarRouting.InputPin,
                OutputPin = value.PinIndex
            };
            this.RaisePropertyChanged();
            HandleVideoOptionsChanged();
        }
    }

    #endregion
}
