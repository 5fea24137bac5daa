/*
 * Wraps the model's encoder profiles in read-only view models, keeping the bound list in sync with
 * the model through DynamicData. SelectedProfile follows the model's selection stream, while
 * assigning it only asks the model to select, and the displayed value changes when the model
 * emits. A session-limit warning is derived from three live sources: the selected codec, the
 * enabled camera count, and the NVIDIA patch setting. Dispose releases the derived properties and
 * the list subscription.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Menu;

public sealed class VideoEncoderSettingsVM : ReactiveObject, IVideoEncoderSettingsVM
{
    private readonly ReadOnlyObservableCollection<IVideoEncoderProfileVM> _encoderProfiles;
    private readonly IVideoEncodingSettingsModel _model;
    private readonly ObservableAsPropertyHelper<IVideoEncoderProfileVM> _selectedEncoderProfileProp;
    private readonly DisposableGroup _cd = new DisposableGroup();
    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<bool> _showEncoderSessionLimitWarningProp;

    public VideoEncoderSettingsVM(
        IVideoEncodingSettingsModel model,
        IVideoEncoderPerformanceTestVM performanceTestVM,
        MelraLin.MotionCatalyst.DomainModel.Video.INvidiaSessionPatchVM nvidiaSessionPatchVM,
        ICameraSettingsVM cameraSettingsVM)
    {
        ArgumentNullException.ThrowIfNull(cameraSettingsVM);
        _model = model ?? throw new ArgumentNullException(nameof(model));

        // This binding must be set up before the selection stream, because that stream looks up
        // matching wrappers in Profiles. The subscription is kept in _cd so Dispose can end it.
        _cd.Add(model.EncoderProfiles.Connect()
            .Transform(v => new VideoEncoderProfileVM(v))
            .Bind(out _encoderProfiles)
            .Subscribe());

        // Each profile the model emits is mapped to the wrapper whose Profile equals it, or to
        // null if none matches. After an error, the error is logged and the stream ends, so
        // SelectedProfile keeps its last value.
        _selectedEncoderProfileProp = model.SelectedEncoderProfile
            .Select(v => Profiles.FirstOrDefault(x => x.Profile == v))
            .Catch<IVideoEncoderProfileVM, Exception>(e =>
            {
                Log.VM.Error(e, "Error when retrieving the selected video encoder profile");
                return Observable.Empty<IVideoEncoderProfileVM>();
            })
            .ToProperty(this, vm => vm.SelectedProfile, scheduler: null);

        PerformanceTest = performanceTestVM;
        NvidiaSessionPatchVM = nvidiaSessionPatchVM;

        // True when the selected profile's codec name contains the NVENC H.264 codec name, and
        // false when nothing is selected.
        var l = this.WhenAnyValue(vm => vm.SelectedProfile)
            .Select(v => v != null && v.Profile.EncoderOptions.VideoAvCodecName.Contains(FFEncoderProfile_H264_nvenc.VideoAvCodecName));

        var r1 = cameraSettingsVM
            .WhenAnyValue(vm => vm.EnabledCameras)
            .Select(i => i > 2);

        var r2 = NvidiaSessionPatchVM.WhenAnyValue(vm => vm.PatchNvidiaSessionLimit);

        // CombineLatest emits only after all three sources have produced a value. For example,
        // with NVENC selected, three cameras and the patch off, the warning is true; turning the
        // patch on makes it false. Two cameras never trigger it.
        _showEncoderSessionLimitWarningProp = Observable.CombineLatest(l, r1, r2, (a, b, c) =>
        {
            return a && b && !c;
        })
            .ToProperty(this, nameof(ShowEncoderSessionLimitWarning));
    }

    public bool ShowEncoderSessionLimitWarning => _showEncoderSessionLimitWarningProp.Value;

    /// <summary>
    /// This is evaluated on every read, and nothing here raises a change notification for it.
    /// </summary>
    public bool ShowNvidiaDriverWarning => _encoderProfiles.Any(p => p.HasNvidiaDriverWarning);

    public IVideoEncoderPerformanceTestVM PerformanceTest { get; }

    public MelraLin.MotionCatalyst.DomainModel.Video.INvidiaSessionPatchVM NvidiaSessionPatchVM { get; }

    public ReadOnlyObservableCollection<IVideoEncoderProfileVM> Profiles
    {
        get => _encoderProfiles;
    }

    public IVideoEncoderProfileVM SelectedProfile
    {
        get => _selectedEncoderProfileProp.Value;
        // The value is not stored here; the getter reflects the change once the model's
        // SelectedEncoderProfile stream emits.
        set => _model.SelectEncoderProfile(value.Profile);
    }

    public void Dispose()
    {
        // The flag makes repeated Dispose calls a no-op.
        if (_isDisposed) return;
        _isDisposed = true;

        _showEncoderSessionLimitWarningProp.Dispose();
        _selectedEncoderProfileProp.Dispose();
        _cd?.Dispose();
    }

    private sealed class VideoEncoderProfileVM : IVideoEncoderProfileVM
    {
        public VideoEncoderProfileVM(IVideoEncoderProfile videoEncoderProfile)
        {
            Profile = videoEncoderProfile;
            // IsEnabled is captured once when the profile is wrapped, while HasNvidiaDriverWarning
            // reads the profile on each access.
            IsEnabled = videoEncoderProfile.IsEnabled;
        }

        public string Name => Profile.Name;

        public IVideoEncoderProfile Profile { get; }

        public bool IsEnabled { get; }

        public bool HasNvidiaDriverWarning =>
            Profile.UnavailabilityReason == EncoderUnavailabilityReason.NvidiaGpuMissing;
    }
}
