using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Menu;

/// <summary>
/// View model for video encoder settings.
/// </summary>
public sealed class VideoEncoderSettingsVM : ReactiveUI.ReactiveObject, IVideoEncoderSettingsVM, IDisposable
{
    /// <summary>
    /// Read-only collection of available encoder profiles backed by the DynamicData observable list.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IVideoEncoderProfileVM> _encoderProfiles;
    /// <summary>
    /// The underlying video encoding settings model, providing access to encoder profiles and selection.
    /// </summary>
    private readonly IVideoEncodingSettingsModel _model;
    /// <summary>Factory for video encoder performance testers, passed to the benchmark dialog.</summary>
    private readonly IVideoEncoderPerformanceTesterFactory _videoEncoderPerformanceTesterFactory;
    /// <summary>Schedulers used by child VMs such as <see cref="VideoEncoderBenchmarkDialogVM"/>.</summary>
    private readonly ISchedulers _schedulers;

    /// <summary>
    /// Observable property tracking the currently selected encoder profile, converted from the model's observable profile stream.
    /// </summary>
    private readonly ObservableAsPropertyHelper<IVideoEncoderProfileVM> _selectedEncoderProfileProp;

    /// <summary>
    /// Tracks whether this instance has been disposed.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Observable property indicating whether the session-limit warning should be shown.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _showEncoderSessionLimitWarningProp;

    private DelegateCommand _openEncoderBenchmarkCommand;

    /// <summary>
    /// Observable property holding the description of the adapter used for recording.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _recordingAdapterDescriptionProp;

    /// <summary>
    /// Disposable group for managing DynamicData subscriptions tied to the lifetime of this view model.
    /// </summary>
    private readonly DisposableGroup _cd = new();

    /// <summary>
    /// Initializes a new instance of <see cref="VideoEncoderSettingsVM"/>.
    /// </summary>
    /// <param name="model">The underlying video encoding settings model.</param>
    /// <param name="performanceTestVM">The performance test view model.</param>
    /// <param name="videoEncoderPerformanceTesterFactory">The factory for creating a performance tester instance.</param>
    /// <param name="nvidiaSessionPatchVM">The Nvidia session patch view model controlling driver-level session limit patching.</param>
    /// <param name="cameraSettingsVM">The camera settings, whose enabled camera count drives the session-limit warning.</param>
    /// <param name="schedulers">The schedulers passed to the benchmark dialog.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="model"/>, <paramref name="videoEncoderPerformanceTesterFactory"/>, <paramref name="schedulers"/> or <paramref name="cameraSettingsVM"/> is <c>null</c>.</exception>
    public VideoEncoderSettingsVM(
        IVideoEncodingSettingsModel model,
        IVideoEncoderPerformanceTestVM performanceTestVM,
        IVideoEncoderPerformanceTesterFactory videoEncoderPerformanceTesterFactory,
        INvidiaSessionPatchVM nvidiaSessionPatchVM,
        ICameraSettingsVM cameraSettingsVM,
        ISchedulers schedulers)
    {
        // Checked ahead of the other arguments because its WhenAnyValue drives the session-limit
        // warning. performanceTestVM and nvidiaSessionPatchVM are not checked here, and a null
        // nvidiaSessionPatchVM fails later when its WhenAnyValue is built.
        ArgumentNullException.ThrowIfNull(cameraSettingsVM);

        _model = model ?? throw new ArgumentNullException(nameof(model));
        _videoEncoderPerformanceTesterFactory = videoEncoderPerformanceTesterFactory ?? throw new ArgumentNullException(nameof(videoEncoderPerformanceTesterFactory));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

        // Bind the model's observable list (managed by DynamicData) to our read-only observable collection, wrapping each profile in a view model.
        _cd.Add(model.EncoderProfiles.Connect()
                      .Transform(v => (IVideoEncoderProfileVM)new VideoEncoderProfileVM(v))
                      .Bind(out _encoderProfiles)
                      .Subscribe());

        // Convert the model's observable selected profile into the matching profile view model, backed by the ObservableAsPropertyHelper.
        _selectedEncoderProfileProp = model.SelectedEncoderProfile.Select(v => Profiles.FirstOrDefault(x => x.Profile == v))
                                                               .Catch((Exception e) =>
                                                               {
                                                                   Log.VM.Error(e, "Error when retrieving the selected video encoder profile");
                                                                   // After an error the stream completes, so
                                                                   // SelectedProfile keeps its last value and stops
                                                                   // following the model.
                                                                   return Observable.Empty<IVideoEncoderProfileVM>();
                                                               })
                                                               .ToProperty(this, vm => vm.SelectedProfile);

        PerformanceTest = performanceTestVM;
        NvidiaSessionPatchVM = nvidiaSessionPatchVM;

        // Recomputed on every selection change. The initial value describes the adapter with no
        // encoder options, so the property has text before the first selection arrives.
        _recordingAdapterDescriptionProp = this.WhenAnyValue(vm => vm.SelectedProfile)
                                               .Select(profile => BuildRecordingAdapterDescription(
                                                   model.RecordingAdapterVendor,
                                                   profile?.Profile.EncoderOptions))
                                               .ToProperty(this, vm => vm.RecordingAdapterDescription,
                                                   BuildRecordingAdapterDescription(model.RecordingAdapterVendor, null));

        // Matches by substring of the codec name, so any codec name containing the NVENC H.264
        // name counts. A null selection gives false.
        var isNvidiaHardwareEncoderSelected = this.WhenAnyValue(vm => vm.SelectedProfile)
                                                  .Select(v => v?.Profile.EncoderOptions.VideoAvCodecName.Contains(FFEncoderProfile_H264_nvenc.VideoAvCodecName) == true);
        // The warning applies only from three enabled cameras upward. With exactly two it stays
        // off.
        var hasMoreThanTwoCameras = cameraSettingsVM.WhenAnyValue(vm => vm.EnabledCameras)
                                                    .Select(i => i > 2);
        var patchEnabled = NvidiaSessionPatchVM.WhenAnyValue(vm => vm.PatchNvidiaSessionLimit);
        // CombineLatest emits nothing until all three sources have produced a value, so the
        // warning reads false until then. It shows only when NVENC is selected, more than two
        // cameras are enabled and the patch is off.
        _showEncoderSessionLimitWarningProp = isNvidiaHardwareEncoderSelected.CombineLatest(hasMoreThanTwoCameras, patchEnabled, (a, b, c) => a && b && !c)
                                                                                 .ToProperty(this, vm => vm.ShowEncoderSessionLimitWarning);
    }

    /// <summary>
    /// Indicates whether the driver's session-count limit should be surfaced as a warning,
    /// based on the currently selected encoder, the number of enabled cameras and whether the NVIDIA patch is applied.
    /// </summary>
    public bool ShowEncoderSessionLimitWarning => _showEncoderSessionLimitWarningProp.Value;

    /// <inheritdoc />
    public bool ShowNvidiaDriverWarning =>
        _encoderProfiles.Any(p => p.HasNvidiaDriverWarning);

    /// <inheritdoc />
    public string RecordingAdapterDescription => _recordingAdapterDescriptionProp.Value;

    /// <inheritdoc />
    public IVideoEncoderPerformanceTestVM PerformanceTest { get; }

    /// <inheritdoc />
    public ICommand OpenEncoderBenchmarkCommand => _openEncoderBenchmarkCommand ??= new DelegateCommand(OnOpenEncoderBenchmark);

    /// <inheritdoc />
    public event EventHandler<IVideoEncoderBenchmarkDialogVM> OpenEncoderBenchmarkDialog;

    /// <summary>
    /// The Nvidia session patch view model indicating whether NVENC concurrency limits are patched out
    /// at the driver level for consumer GPUs.
    /// </summary>
    public INvidiaSessionPatchVM NvidiaSessionPatchVM { get; }

    /// <inheritdoc />
    public ReadOnlyObservableCollection<IVideoEncoderProfileVM> Profiles => _encoderProfiles;

    /// <inheritdoc />
    public IVideoEncoderProfileVM SelectedProfile 
    {
        get => _selectedEncoderProfileProp.Value;
        // The setter does not change the property directly. It asks the model, and the getter
        // changes only when the model's stream emits. A null value (a combo box clears its
        // selection while its list is rebuilt) selects nothing.
        set
        {
            if (value is not null)
                _model.SelectEncoderProfile(value.Profile);
        }
    }

    /// <summary>
    /// Builds a human-readable summary line of the adapter selected for video recording.
    /// When no adapter is pinned, notes that DXGI will pick the default adapter.
    /// </summary>
    private static string BuildRecordingAdapterDescription(string vendorPreferenceString, IVideoEncoderOptions encoderOptions)
    {
        try
        {
            // Any exception from adapter resolution is logged and turned into an "unavailable"
            // line, so the binding always gets a string.
            var identity = RecordingAdapterSelector.GetIdentityForEncoder(encoderOptions, vendorPreferenceString, null);

            if (!identity.HasValue)
            {
                // No identity means no adapter is pinned. A null preference is shown as "auto".
                return $"Recording adapter: Default DXGI adapter (preference: {vendorPreferenceString ?? "auto"})";
            }

            // Trim removes padding around the adapter description. The vendor id is formatted as
            // four hex digits, e.g. 4318 becomes 0x10DE.
            return $"Recording adapter: {identity.Value.Description.Trim()} (VendorId 0x{identity.Value.VendorId:X4}, preference: {vendorPreferenceString ?? "auto"})";
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, "Could not resolve recording adapter description");
            return $"Recording adapter: unavailable (preference: {vendorPreferenceString ?? "auto"})";
        }
    }

    /// <summary>
    /// Creates the benchmark dialog VM and raises <see cref="OpenEncoderBenchmarkDialog"/> so the parent can show it.
    /// </summary>
    private void OnOpenEncoderBenchmark()
    {
        // A new dialog VM is created for each invocation. The handler of
        // OpenEncoderBenchmarkDialog takes it over, and nothing happens if no handler is attached.
        var dialog = new VideoEncoderBenchmarkDialogVM(_model, _videoEncoderPerformanceTesterFactory, _schedulers);
        OpenEncoderBenchmarkDialog?.Invoke(this, dialog);
    }

    /// <summary>
    /// Releases all resources held by this view model, including DynamicData subscriptions and reactive property helpers.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose returns at once.
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _showEncoderSessionLimitWarningProp.Dispose();
            _selectedEncoderProfileProp.Dispose();
            _recordingAdapterDescriptionProp.Dispose();
            _cd?.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing helper still marks this instance disposed and the
            // remaining helpers are not retried.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Wraps a <see cref="TelnoRen.Model.Interfaces.IVideoEncoderProfile"/> and exposes its properties for WPF data binding.
    /// </summary>
    private sealed class VideoEncoderProfileVM : IVideoEncoderProfileVM
    {
        /// <summary>
        /// Initializes a new instance of <see cref="VideoEncoderProfileVM"/> wrapping the given model-level profile.
        /// </summary>
        /// <param name="videoEncoderProfile">The underlying model-level encoder profile to wrap.</param>
        public VideoEncoderProfileVM(TelnoRen.Model.Interfaces.IVideoEncoderProfile videoEncoderProfile)
        {
            Profile = videoEncoderProfile;
            // IsEnabled is read once at construction, so later changes in the model profile are
            // not reflected until DynamicData wraps it again.
            IsEnabled = videoEncoderProfile.IsEnabled;
        }

        /// <inheritdoc />
        public string Name => Profile.Name;

        /// <inheritdoc />
        public TelnoRen.Model.Interfaces.IVideoEncoderProfile Profile { get; }

        /// <inheritdoc />
        public bool IsEnabled { get; }

        /// <inheritdoc />
        public bool HasNvidiaDriverWarning =>
            Profile.UnavailabilityReason == TelnoRen.Model.Interfaces.EncoderUnavailabilityReason.NvidiaHardwareEncodeInUse;
    }
}
