/*
 * Exposes a DirectShow video source's settings to the UI: property setters write straight into
 * VideoSource.SettingsDirectShow or SettingsCommon, raise change notification, then call
 * HandleVideoOptionsChanged so the device's IDirectshowConfigurator applies the new options. The
 * constructor copies the crossbar ports into CrossbarPortVM lists and creates the ProcAmp, analog
 * decoder and camera-control sub-view-models only when the source reports support for them. A
 * subscription on the device's IsOpen value feeds a repeating timer into UpdateAsync, which
 * refreshes those sub-view-models. Failures in the configurator show an error dialog and usually
 * close the active window; Dispose tears down the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DirectShowLib;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Job;
using MelraLin.VelsaNo.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using VelsaNo;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MediaTypeDictionary = System.Collections.Generic.IDictionary<int, MelraLin.Video.DirectShow.MediaTypeDS>;

namespace TelnoRen.ViewModel.Settings.Camera
{
  public sealed class CameraConfigSettingsDirectshowVM
    : ViewModelBase, ICameraSettingsEntryDirectShowConfigVM, IDisposable
  {
    #region CrossbarPortVM

    /// <summary>
    /// Pairs a crossbar pin index with its connector name for display; with PinIndex 2 and
    /// PhysicalConnector "A", ToString gives "2 : A".
    /// </summary>
    public sealed class CrossbarPortVM : ViewModelBase, ICrossbarPortVM
    {
      string _physicalConnector;
      int _pinIndex;

      #region Properties

      public string PhysicalConnector {
        get => _physicalConnector;
        set => SetValue(ref _physicalConnector, value);
      }

      public int PinIndex {
        get => _pinIndex;
        set => SetValue(ref _pinIndex, value);
      }

      #endregion //Properties

      #region Methods

      public override string ToString()
      {
        return $"{PinIndex} : {PhysicalConnector}";
      }

      #endregion //Methods
    }

    #endregion //CrossbarPortVM

    #region Fields

    /// <summary>
    /// Supplies IsOpen for the refresh loop and the configurator that applies every change; the
    /// handlers below check it for null before use.
    /// </summary>
    readonly IVideoDevice _videoDevice;
    /// <summary>
    /// Backing fields for the commands, each created on first read of its property and reused
    /// afterwards.
    /// </summary>
    ICommand _configureVideoSourceCommand;
    ICommand _configureVideoSourceCrossbarCommand;
    ICommand _configureVideoSourcePinCommand;
    /// <summary>
    /// Makes Dispose idempotent.
    /// </summary>
    bool _isDisposed;

    const string CameraNotAvailableHeading = "Camera is not available";
    const string CouldNotChangeCameraSettingsErrorMessage = "Could not change camera settings, check that the camera is connected and try again";

    /// <summary>
    /// Holds the IsOpen polling subscription so Dispose can stop it.
    /// </summary>
    readonly DisposableGroup _sub = new DisposableGroup();

    #endregion  //Fields

    #region ctor

    public CameraConfigSettingsDirectshowVM(
      IVideoDevice videoDevice,
      VideoSourceDirectShow videoSource)
    {
      _videoDevice = videoDevice;

      VideoSource = videoSource;

      // The port lists are built once here from the current settings; later changes to the
      // settings' port collections are not reflected.
      CrossbarInputsList = new List<ICrossbarPortVM>();
      CrossbarInputsList.AddAll(
        videoSource.SettingsDirectShow.CrossbarInputs.Select(a => new CrossbarPortVM
        {
          PinIndex = a.Index,
          PhysicalConnector = a.PhysicalConnector
        }));

      CrossbarOutputsList = new List<ICrossbarPortVM>();
      CrossbarOutputsList.AddAll(
        videoSource.SettingsDirectShow.CrossbarOutputs.Select(a => new CrossbarPortVM
        {
          PinIndex = a.Index,
          PhysicalConnector = a.PhysicalConnector
        }));

      // Each sub-view-model stays null when unsupported, which is what the Is*Available properties
      // test.
      if (VideoSource.SettingsDirectShow.HasProcAmpSupport) {
        ProcAmpVM = new CameraConfigSettingsDirectshowProcAmpVM(_videoDevice, VideoSource);
      }

      if (VideoSource.SettingsDirectShow.HasAnalogVideoDecoderSupport) {
        VideoDecoderVM = new CameraConfigSettingsDirectshowVideoDecoderVM(_videoDevice, VideoSource);
      }

      if (VideoSource.SettingsDirectShow.HasCameraControlSupport) {
        CameraControlVM = new CameraConfigSettingsDirectshowCameraControlVM(_videoDevice, VideoSource);
      }

      var delayTime = 0.s();
      var intervalTime = 1.s();
      // IsOpen goes through SwitchIf with a timer that starts after delayTime and repeats every
      // intervalTime; each tick starts UpdateAsync, and Concat subscribes to those tasks one after
      // another so refreshes never overlap.
      _sub.Add(videoDevice.WhenAnyValue(v => v.IsOpen)
                 .SwitchIf(() => Observable.Timer(delayTime, intervalTime))
                 .Select(_ => UpdateAsync().ToObservable())
                 .Concat()
                 .Subscribe());
    }

    #endregion //ctor

    /// <summary>
    /// The flag is set in finally, so even if disposing the subscription throws, a second call
    /// returns at once instead of retrying.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed) {
        return;
      }

      try {
        _sub.Dispose();
      }
      finally {
        _isDisposed = true;
      }
    }

    #region Properties

    public ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }
    public ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }

    /// <summary>
    /// Setters in this class follow one order: write the setting, raise PropertyChanged, then ask
    /// the configurator to apply the options.
    /// </summary>
    public bool UseTimeStampManually {
      get => VideoSource.SettingsDirectShow.TimeStampManually;
      set {
        VideoSource.SettingsDirectShow.TimeStampManually = value;
        RaisePropertyChanged();

        HandleVideoOptionsChanged();
      }
    }

    public ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; }

    public VideoSourceDirectShow VideoSource { get; }

    public bool IsProcAmpAvailable => ProcAmpVM != null;

    public bool IsCameraControlAvailable => CameraControlVM != null;

    public bool IsVideoDecoderAvailable => VideoDecoderVM != null;

    public bool CanSetMediaType => VideoSource.Type == VideoSourceTypeEnum.Camera;
    public bool CanConfigureVideoSource => VideoSource.Type == VideoSourceTypeEnum.Camera;
    /// <summary>
    /// Needs both a camera source and a crossbar on it.
    /// </summary>
    public bool CanConfigureVideoCrossbar => VideoSource.Type == VideoSourceTypeEnum.Camera && VideoSource.SettingsDirectShow.HasCrossbar;

    public List<ICrossbarPortVM> CrossbarInputsList { get; }
    public List<ICrossbarPortVM> CrossbarOutputsList { get; }

    /// <summary>
    /// The getter returns the list entry whose PinIndex matches the routed input pin, or null if
    /// none matches. The setter replaces the whole CrossbarRouting and keeps the current output
    /// pin; value must not be null because its PinIndex is read.
    /// </summary>
    public ICrossbarPortVM CrossbarInput {
      get => CrossbarInputsList.FirstOrDefault(a => a.PinIndex == VideoSource.SettingsDirectShow.CrossbarRouting.InputPin);
      set {
        VideoSource.SettingsDirectShow.CrossbarRouting =
          new CrossbarRouting {
            InputPin = value.PinIndex,
            OutputPin = VideoSource.SettingsDirectShow.CrossbarRouting.OutputPin
          };
        RaisePropertyChanged(() => CrossbarInput);

        HandleVideoOptionsChanged();
      }
    }

    /// <summary>
    /// Mirror of CrossbarInput: reads the output pin, and on set keeps the current input pin.
    /// </summary>
    public ICrossbarPortVM CrossbarOutput {
      get => CrossbarOutputsList.FirstOrDefault(a => a.PinIndex == VideoSource.SettingsDirectShow.CrossbarRouting.OutputPin);
      set {
        VideoSource.SettingsDirectShow.CrossbarRouting =
          new CrossbarRouting {
            InputPin = VideoSource.SettingsDirectShow.CrossbarRouting.InputPin,
            OutputPin = value.PinIndex
          };
        RaisePropertyChanged(() => CrossbarOutput);

        HandleVideoOptionsChanged();
      }
    }

    public bool CanConfigureVideoSourcePin => VideoSource.Type == VideoSourceTypeEnum.Camera;

    public ICommand ConfigureVideoSourceCommand =>
      _configureVideoSourceCommand ?? (_configureVideoSourceCommand = new DelegateCommand(ConfigureVideoSourceAsync));
    public ICommand ConfigureVideoCrossbarCommand =>
      _configureVideoSourceCrossbarCommand ?? (_configureVideoSourceCrossbarCommand = new DelegateCommand(ConfigureVideoSourceCrossbar));
    public ICommand ConfigureVideoSourcePinCommand =>
      _configureVideoSourcePinCommand ?? (_configureVideoSourcePinCommand = new DelegateCommand(ConfigureVideoSourcePinAsync));

    /// <summary>
    /// True only for camera sources; files and any other type return false.
    /// </summary>
    public bool CanOverrideInterlacedMode {
      get {
        switch (VideoSource.Type) {
          case VideoSourceTypeEnum.Camera:
            return true;
          case VideoSourceTypeEnum.File:
            return false;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// True maps to a Custom media-type connection and false to Automatic; the getter reports true
    /// only for Custom.
    /// </summary>
    public bool SetMediaType {
      get => VideoSource.SettingsDirectShow.MediaTypeConnection == DirectShowMediaTypeConnectionEum.Custom;
      set {
        if (value) {
          VideoSource.SettingsDirectShow.MediaTypeConnection = DirectShowMediaTypeConnectionEum.Custom;
        }
        else {
          VideoSource.SettingsDirectShow.MediaTypeConnection = DirectShowMediaTypeConnectionEum.Automatic;
        }
        RaisePropertyChanged();

        HandleVideoOptionsChanged();
      }
    }

    /// <summary>
    /// Null when the device cache has no entry for this source; the capabilities output is not used
    /// here.
    /// </summary>
    public MediaTypeDictionary MediaTypes {
      get {
        if (!DirectShowDeviceCache.TryGet(
              VideoSource,
              out MediaTypeDictionary mediaTypes,
              out Dictionary<int, VideoStreamConfigCaps> capabilities)) {
          return null;
        }

        return FilterMediaTypes(mediaTypes);
      }
    }

    /// <summary>
    /// Counts entries with only a VideoInfoHeader (v1) and entries with only a VideoInfoHeader2
    /// (v2). If the counts match, only the v2 entries are returned, in a new dictionary that keeps
    /// the original keys; otherwise the input comes back unchanged. Example: six entries, three of
    /// each kind, give the three v2 entries; an empty input gives 0 == 0 and so a new empty
    /// dictionary.
    /// </summary>
    MediaTypeDictionary FilterMediaTypes(MediaTypeDictionary mediaTypes)
    {
      var v1 = mediaTypes.Where(v => v.Value.VideoInfoHeader != null && v.Value.VideoInfoHeader2 == null);
      var v2 = mediaTypes.Where(v => v.Value.VideoInfoHeader == null && v.Value.VideoInfoHeader2 != null);

      if (v1.Count() == v2.Count())
        return v2.ToDictionary(kv => kv.Key, kv => kv.Value);

      return mediaTypes;
    }

    /// <summary>
    /// Reads the unfiltered cached dictionary, not the MediaTypes result. A cache miss gives the
    /// default pair (0, null); an index of 0 or less, or above Count, gives (-1, null). Otherwise
    /// the index is used as a key: with Count 5, index 5 looks up key 5 and index 6 returns (-1,
    /// null). The setter stores the key as given.
    /// </summary>
    public KeyValuePair<int, MediaTypeDS> SelectedMediaType {
      get {
        if (!DirectShowDeviceCache.TryGet(
              VideoSource,
              out MediaTypeDictionary mediaTypes,
              out Dictionary<int, VideoStreamConfigCaps> capabilities)) {
          return default(KeyValuePair<int, MediaTypeDS>);
        }

        var selectedIndex = VideoSource.SettingsDirectShow.CustomMediaTypeIndex;

        if (selectedIndex <= 0 || selectedIndex > mediaTypes.Count)  {
          return new KeyValuePair<int, MediaTypeDS>(-1, null);
        }

        var mediaType = mediaTypes[selectedIndex];

        return new KeyValuePair<int, MediaTypeDS>(selectedIndex, mediaType);
      }
      set {
        VideoSource.SettingsDirectShow.CustomMediaTypeIndex = value.Key;
        RaisePropertyChanged();

        HandleVideoOptionsChanged();
      }
    }

    /// <summary>
    /// The only setter here that skips unchanged values; it also rebuilds the processing transforms
    /// before notifying and applying.
    /// </summary>
    public VideoInterlacedMode VideoInterlacedMode {
      get => VideoSource.SettingsCommon.InterlacedInputMode;
      set
      {
        if (VideoSource.SettingsCommon.InterlacedInputMode == value) {
          return;
        }

        VideoSource.SettingsCommon.InterlacedInputMode = value;
        VideoSource.UpdateProcessingTransforms();
        RaisePropertyChanged();

        HandleVideoOptionsChanged();
      }
    }
    /// <summary>
    /// Does nothing while the device is closed. ProcAmp is refreshed first, camera control is
    /// awaited, then the decoder updates. A VideoException is logged as a warning and swallowed so
    /// it does not reach the polling subscription; other exceptions propagate.
    /// </summary>
    async Task UpdateAsync()
    {
      try {
        if (!_videoDevice.IsOpen) {
          return;
        }

        ProcAmpVM?.Update(false);

        if (CameraControlVM is not null)
          await CameraControlVM.UpdateAsync(false);

        VideoDecoderVM?.Update();
      }
      catch (VideoException e) {
        Logging.Log.VM.Warn(e);
      }
    }

    public bool CanUseHalfResolution => VideoSource.Type == VideoSourceTypeEnum.Camera;

    /// <summary>
    /// Same write, notify and apply sequence as the other settings.
    /// </summary>
    public bool UseHalfResolution {
      get => VideoSource.SettingsDirectShow.ResizeHalf;
      set {
        VideoSource.SettingsDirectShow.ResizeHalf = value;
        RaisePropertyChanged();

        HandleVideoOptionsChanged();
      }
    }
    #endregion //Properties
    #region Methods

    /// <summary>
    /// The active window, or else the main window, owns the configuration dialog; with neither,
    /// InvalidOperationException is thrown and reaches the general catch. EnsureHandle creates the
    /// native handle if it does not yet exist. An unavailable camera is logged and reported, and
    /// the owner window is closed; any other failure is reported and rethrown, and because the
    /// method is async void it surfaces on the synchronization context.
    /// </summary>
    async void ConfigureVideoSourceAsync()
    {
      Window window = null;
      try {
        if (_videoDevice?.GetConfig() is IDirectshowConfigurator configurator) {
          window = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;

          var handle = new System.Windows.Interop.WindowInteropHelper(window ?? throw new System.InvalidOperationException()).EnsureHandle();
          await configurator.ConfigureVideoSourceAsync(new Vanara.PInvoke.HWND(handle));
        }
      }
      catch (CameraIsUnavailableException e) {
        Logging.Log.Video.Error(e, "Unable to configure the video source");

        MessageDialog.Current.ShowErrorDialog(CameraNotAvailableHeading, "Could not configure the video source, check that the camera is connected and try again");
        window?.Close();
      }
      catch {
        MessageDialog.Current.ShowErrorDialog("Unknown error", "The third party camera control reported an unknown error");
        throw;
      }
    }

    /// <summary>
    /// Passes a null owner handle, and the returned task is not awaited, so this method returns
    /// without waiting for the crossbar dialog.
    /// </summary>
    void ConfigureVideoSourceCrossbar()
    {
      try {
        if (_videoDevice?.GetConfig() is IDirectshowConfigurator configurator) {
          configurator.ConfigureVideoSourceCrossbarAsync(Vanara.PInvoke.HWND.NULL);
        }
      }
      catch {
        MessageDialog.Current.ShowErrorDialog("Unknown error", "The third party camera control reported an unknown error");
        throw;
      }
    }

    /// <summary>
    /// Handles failures the same way as ConfigureVideoSourceAsync but closes whichever window is
    /// active, since no owner window is chosen here.
    /// </summary>
    async void ConfigureVideoSourcePinAsync()
    {
      try {
        if (_videoDevice?.GetConfig() is IDirectshowConfigurator configurator) {
          await configurator.ConfigureVideoSourcePinAsync(Vanara.PInvoke.HWND.NULL);
        }
      }
      catch (CameraIsUnavailableException e) {
        Logging.Log.Video.Error(e, "Unable to configure the video source pin, not supported when the camera is in its current state");

        MessageDialog.Current.ShowErrorDialog(CameraNotAvailableHeading, "Could not configure the video source pin, check that the camera is connected and try again");
        CloseCurrentWindow();
      }
      catch {
        MessageDialog.Current.ShowErrorDialog("Unknown error", "The third party camera control reported an unknown error");
        throw;
      }
    }

    /// <summary>
    /// SingleOrDefault throws if more than one window reports IsActive; with none, an error is
    /// logged and nothing is closed.
    /// </summary>
    static void CloseCurrentWindow()
    {
      var dialog = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
      if (dialog is null) {
        Logging.Log.VM.Error("Unbale to get a Window instance for the Advanced Settings window");
      }
      dialog?.Close();
    }

    /// <summary>
    /// Being async void, setters return before the configurator finishes applying the options.
    /// VideoException and CameraIsUnavailableException get the same log, dialog and window close;
    /// other exceptions propagate on the synchronization context.
    /// </summary>
    async void HandleVideoOptionsChanged()
    {
      if (_videoDevice is null)
        return;

      if (_videoDevice.GetConfig() is not IDirectshowConfigurator configurator)
        return;

      try {
        await configurator.ChangeVideoOptionsAsync();
      }
      catch (VideoException e) {
        Logging.Log.VM.Error(e, "Could not change camera settings");

        MessageDialog.Current.ShowErrorDialog(CameraNotAvailableHeading, CouldNotChangeCameraSettingsErrorMessage);
        CloseCurrentWindow();
      }
      catch (CameraIsUnavailableException e) {
        Logging.Log.VM.Error(e, "Could not change camera settings");

        MessageDialog.Current.ShowErrorDialog(CameraNotAvailableHeading, CouldNotChangeCameraSettingsErrorMessage);
        CloseCurrentWindow();
      }
    }
    #endregion //Methods
  }
}
