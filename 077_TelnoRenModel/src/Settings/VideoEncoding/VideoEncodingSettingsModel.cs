/*
 * Holds the encoder profiles taken from the profile manager, together with the selected profile as
 * a replaying subject. At construction, a one-time NVENC restore is tried first. If it yields
 * nothing, the saved id is used when enabled, then the first enabled profile, then the id 0
 * profile; if none of these exists, it throws. SelectEncoderProfile pushes the new choice to
 * subscribers and persists its id. Dispose releases the subject and the list, and does so only
 * once.
 */
using DynamicData;

using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Filtering;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Video;

using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;

using TelnoRen.Model.Interfaces;
using IVideoEncodingSettingsModel = TelnoRen.Model.Interfaces.IVideoEncodingSettingsModel;

namespace TelnoRen.Model.Settings.VideoEncoding;

public sealed class VideoEncodingSettingsModel : IDisposable, IVideoEncodingSettingsModel
{
    private readonly SourceList<IVideoEncoderProfile> _encoderProfiles;
    private readonly BehaviorSubject<IVideoEncoderProfile> _selectedEncoderProfile;
    private readonly VideoCaptureSettings _videoSettings;
    private readonly DebugSettings _debugSettings;
    private bool _isDisposed;

    /// <summary>
    /// Id 0 is treated as the MPEG-4 CPU profile. It is the last-resort fallback and also the
    /// trigger for the one-time restore.
    /// </summary>
    private const int Mpeg4ProfileId = 0;

    public VideoEncodingSettingsModel(
        VideoCaptureSettings videoSettings, 
        DebugSettings debugSettings,
        IEncoderProfileManager encoderProfileManager)
    {
        _videoSettings = videoSettings;
        _debugSettings = debugSettings;
        _encoderProfiles = new SourceList<IVideoEncoderProfile>();

        // Profiles are copied in the manager's ascending Priority order, so "first enabled" below
        // means the lowest Priority value that is enabled.
        foreach (var profile in encoderProfileManager.GetAllProfiles())
        {
            _encoderProfiles.Add(profile);
        }

        var profiles = _encoderProfiles.Items.ToList();
        // A null result from the restore means it did not apply, so normal resolution from the
        // saved id decides.
        var selectedProfile = RestoreNvencChoiceOnce(profiles, videoSettings)
            ?? ResolveStartupProfile(profiles, videoSettings);

        // The BehaviorSubject replays the current profile to each new subscriber.
        _selectedEncoderProfile = new BehaviorSubject<IVideoEncoderProfile>(selectedProfile);
    }

    /// <summary>
    /// Resolves the profile to use for this session. The user's saved choice is the source
    /// of truth, never overwritten here: if the saved profile's encoder cannot run on this
    /// machine we fall back per-session, preserving the saved id.
    /// </summary>
    private static IVideoEncoderProfile ResolveStartupProfile(List<IVideoEncoderProfile> profiles, VideoCaptureSettings videoSettings)
    {
        var savedId = videoSettings.VideoEncoderProfileId;
        var saved = profiles.FirstOrDefault(v => v.Id == savedId);

        // A saved profile that exists but is disabled falls through to the next step.
        if (saved != null && saved.IsEnabled)
        {
            return saved;
        }

        // Example: the saved id is 2 (Intel QuickSync) and it is disabled, so the first enabled
        // profile by Priority is used. VideoEncoderProfileId stays 2.
        var enabled = profiles.FirstOrDefault(v => v.IsEnabled);

        if (enabled != null)
        {
            var savedLabel = saved?.ProfileName ?? $"id {savedId}";
            Log.Model.Warn($"Saved video encoder profile '{savedLabel}' is not available on this machine; using '{enabled.ProfileName}' for this session. The saved choice is kept.");
            return enabled;
        }

        // Nothing usable. Fall back to the MPEG-4 (CPU) profile.
        Log.Model.Warn("No enabled video encoder profiles found. Falling back to MPEG-4/CPU");

        // IsEnabled is not checked here, so a disabled id 0 profile is still returned.
        var fallback = profiles.FirstOrDefault(v => v.Id == Mpeg4ProfileId);

        if (fallback == null)
        {
            Log.Model.Error("MPEG-4/CPU encoder not found. Unable to continue.");
            throw new VideoException("MPEG-4/CPU encoder not found. Unable to continue.");
        }

        return fallback;
    }

    /// <summary>
    /// One-time restore: when the saved profile is MPEG-4 and the NVIDIA NVENC H.264 profile
    /// is available, that profile is selected and saved once. When the saved profile is not
    /// MPEG-4, the restore is only marked as completed.
    /// </summary>
    private static IVideoEncoderProfile? RestoreNvencChoiceOnce(List<IVideoEncoderProfile> profiles, VideoCaptureSettings videoSettings)
    {
        // Once this flag is set, the restore never runs again.
        if (videoSettings.NvencChoiceRepairAfter2618Completed)
        {
            return null;
        }

        if (videoSettings.VideoEncoderProfileId != Mpeg4ProfileId)
        {
            // Any saved id other than 0 finishes the restore immediately and persists the flag.
            videoSettings.UpdateAndSaveIfNeeded(v => v.NvencChoiceRepairAfter2618Completed, true);
            return null;
        }

        // Only an enabled NvidiaNvencH264EncoderProfile instance qualifies.
        var preferred = profiles.FirstOrDefault(p =>
            p is Profiles.NvidiaNvencH264EncoderProfile nvenc && nvenc.IsEnabled);

        if (preferred == null)
        {
            // The flag stays unset here, so the check repeats on the next construction.
            return null;
        }

        Log.Model.Info($"Saved video encoder profile is MPEG-4 and '{preferred.ProfileName}' is available; selecting it once to restore the choice that 26.1.8 overwrote");
        // The flag is assigned directly, and the id is then passed to UpdateAndSaveIfNeeded on the
        // next line.
        videoSettings.NvencChoiceRepairAfter2618Completed = true;
        videoSettings.UpdateAndSaveIfNeeded(v => v.VideoEncoderProfileId, preferred.Id);
        return preferred;
    }

    public IObservableList<IVideoEncoderProfile> EncoderProfiles => _encoderProfiles;

    /// <summary>
    /// Exposes the subject as a non-blocking observable, so callers only get the observable side
    /// and cannot push values.
    /// </summary>
    public INonBlockingObservable<IVideoEncoderProfile> SelectedEncoderProfile => _selectedEncoderProfile.CastToNonBlocking();

    /// <summary>
    /// Each read creates a new instance that copies the current debug flags.
    /// </summary>
    public FilteringDebugSettings FilterChainSettings => new()
    {
        EnableDxDebug = _debugSettings.EnableDxDebug,
        EnableDxReportLiveObjects = _debugSettings.EnableDxReportLiveObjects,
        EnableSharpDxLeakDetection = _debugSettings.EnableSharpDxLeakDetection
    };

    public void Dispose()
    {
        // A repeated Dispose returns without touching the disposed sources.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _selectedEncoderProfile.Dispose();
            _encoderProfiles.Dispose();
        }
        finally
        {
            // The flag is set in finally, so if either Dispose throws, later calls still skip.
            _isDisposed = true;
        }
    }


    public void SelectEncoderProfile(IVideoEncoderProfile profile)
    {
        // It must be known, but enabled status is not checked as that's set asynchronously after startup
        if (!EncoderProfiles.Items.Contains(profile))
        {
            throw new ArgumentException("Profile must be known (part of EncoderProfiles)", nameof(profile)).AddData(profile, nameof(profile));
        }

        // Subscribers receive the new profile before its id is persisted.
        _selectedEncoderProfile.OnNext(profile);
        // The id is persisted even when the chosen profile is disabled.
        _videoSettings.UpdateAndSaveIfNeeded(v => v.VideoEncoderProfileId, profile.Id);
    }
    public string? RecordingAdapterVendor => _videoSettings.RecordingAdapterVendor;
}
