using System;
using System.IO;
using MelraLin.Video.DirectShow.Graph;
using MotionCatalyst.Settings.Video;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// The DirectShow graph settings read from the video capture settings. The switches and overrides
/// pass through to the settings object, so a later change there is seen by the graph; the graph
/// log directory is the one given here (the application's DirectShow graph debug directory).
/// </summary>
public sealed class DSGraphSettings : IDSGraphSettings
{
    private readonly VideoCaptureSettings _videoSettings;

    public DSGraphSettings(VideoCaptureSettings videoSettings, DirectoryInfo debugDirectshowGraphLoggingDirectory)
    {
        _videoSettings = videoSettings ?? throw new ArgumentNullException(nameof(videoSettings));
        DebugDirectshowGraphLoggingDirectory = debugDirectshowGraphLoggingDirectory;
    }

    public bool DebugDirectshowGraphLogging
    {
        get => _videoSettings.DebugDirectshowGraphLogging;
        set => _videoSettings.DebugDirectshowGraphLogging = value;
    }

    public DirectoryInfo DebugDirectshowGraphLoggingDirectory { get; set; }

    public bool DebugDirectshowGraphROT
    {
        get => _videoSettings.DebugDirectshowGraphROT;
        set => _videoSettings.DebugDirectshowGraphROT = value;
    }

    public bool DebugDirectshowVerboseIC
    {
        get => _videoSettings.DebugDirectshowVerboseIC;
        set => _videoSettings.DebugDirectshowVerboseIC = value;
    }

    public TimeSpan DVDelay
    {
        get => _videoSettings.DVDelay;
        set => _videoSettings.DVDelay = value;
    }

    /// <summary>
    /// An empty override in the settings (their default) means none.
    /// </summary>
    public string? OverrideScreenCaptureWmEncProfile
    {
        get => string.IsNullOrEmpty(_videoSettings.OverrideScreenCaptureWmEncProfile) ? null : _videoSettings.OverrideScreenCaptureWmEncProfile;
        set => _videoSettings.OverrideScreenCaptureWmEncProfile = value ?? string.Empty;
    }
}
