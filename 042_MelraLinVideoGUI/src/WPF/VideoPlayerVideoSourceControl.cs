/*
 * Plays an IVideoSource in a WPF player control, opening it only while the control is both loaded
 * and visible. When VideoSource changes while the control is hidden, the video is released and
 * DelayLoadFile is set, so the Loaded or IsVisibleChanged handler opens the current source later.
 * When the control is shown, any earlier load is cancelled and replaced by a new
 * CancellationTokenSource before the base LoadAsync runs. Hiding the control releases the video
 * again. _sourceOpen makes sure a source is cleared at most once per open.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFMS2;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.Dialogs;
using MotionCatalyst.Logging;
using MotionCatalyst.Installation.Windows;
using TelnoRen.Installation.Info;

#pragma warning disable CA2000 // Dispose objects before losing scope

namespace MelraLin.Video.GUI.WPF;

public sealed class VideoPlayerVideoSourceControl : VideoPlayerControl
{
    /// <summary>
    /// Builds the smart media entry factory and a shader compiler whose temp directory is read
    /// through registry-based application paths.
    /// </summary>
    public VideoPlayerVideoSourceControl()
        : this(
            new VideoMediaEntryFactorySmart(),
            ShaderCompiler.Get(ApplicationPaths.FromRegistry(new AppRegistryService()).TempDir))
    {
    }

    /// <summary>
    /// Passes a frame distributor built with null and Playback mode to the base; the two handlers
    /// attached here are detached in Dispose.
    /// </summary>
    internal VideoPlayerVideoSourceControl(IVideoMediaEntryFactory videoMediaEntryFactory,
        IShaderCompiler shaderCompiler)
        : base(videoMediaEntryFactory, shaderCompiler, new VideoFrameDistributor(null), VideoPlayerMode.Playback)
    {
        IsVisibleChanged += OnIsVisibleChanged;
        Loaded += OnLoaded;
    }

    /// <summary>
    /// Registered with a null default; OnVideoSourceChanged runs on every change and opens or
    /// defers the new source.
    /// </summary>
    public static readonly DependencyProperty VideoSourceProperty =
        For<VideoPlayerVideoSourceControl>.Register(o => o.VideoSource, null, OnVideoSourceChanged);

    public IVideoSource VideoSource
    {
        get => (IVideoSource) GetValue(VideoSourceProperty);
        set => SetValue(VideoSourceProperty, value);
    }

    /// <summary>
    /// On show, a pending deferred load is performed, or playback resumes if none is pending. On
    /// hide, ReleaseVideoAsync sets DelayLoadFile so the next show reopens the source. Exceptions
    /// are logged because an async void handler cannot pass them on.
    /// </summary>
    private async void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            var isShown = (bool)e.NewValue;
            if (isShown)
            {
                // the control was shown, which means it was not there at the beginning, and now it is.
                if (DelayLoadFile)
                {
                    await TryPerformDeferredLoadAsync();
                    return;
                }

                Play();
                return; // return, _sourceOpen remains true
            }
            
            await ReleaseVideoAsync();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to update video playback.");
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await TryPerformDeferredLoadAsync();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to perform deferred video load.");
        }
    }

    /// <summary>
    /// The flag is cleared before the await, so a second call arriving while the open is in
    /// progress returns early and does not open the source twice.
    /// </summary>
    private async Task TryPerformDeferredLoadAsync()
    {
        if (!DelayLoadFile)
        {
            return;
        }
        
        DelayLoadFile = false;

        await OpenVideoSourceSafeAsync(VideoSource);
    }

    /// <summary>
    /// Shows an error dialog for any exception that escapes the open, then rethrows it.
    /// </summary>
    private static async void OnVideoSourceChanged(VideoPlayerVideoSourceControl d, DependencyPropertyChangedEventArgs<IVideoSource> e)
    {
        try
        {
            await d.OpenVideoSourceSafeAsync(e.NewValue);
        }
        catch (Exception)
        {
            MessageDialog.Current.ShowErrorDialog("Failed to open the video source", "Failed to open the video source.");
            throw;
        }
    }

    private bool IsShown => IsLoaded && IsVisible;
    
    private bool _sourceOpen;

    /// <summary>
    /// Releases and defers when the control is hidden, and clears the player for a null or empty
    /// identifier. Otherwise it cancels any running load, creates a new token source, marks the
    /// source open and loads the identifier as a file path. Every exception is logged here and not
    /// rethrown.
    /// </summary>
    private async Task OpenVideoSourceSafeAsync(IVideoSource value)
    {
        try
        {
            if (!IsShown)
            {
                Log.Video.Info($"Open videosource (delayed): {value}");
                await ReleaseVideoAsync();
                return;
            }

            Log.Video.Info($"Open videosource (not delayed): {value}");

            if (string.IsNullOrEmpty(value?.Identifier))
            {
                await ClearVideoSourceAsync();
                return;
            }

            State = StateEnum.Loading;

            var loadBehavior = LoadBehavior;

            CancelLoad();
            
            LoadTaskCts = new CancellationTokenSource();

            // Set before the await, so a hide during loading still clears the partly opened
            // source.
            _sourceOpen = true;

            var fileInfo = new FileInfo(value.Identifier);
            await LoadAsync(value, fileInfo, loadBehavior, LoadTaskCts.Token);
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to open video source.");
        }
    }
    
    /// <summary>
    /// Swaps the field to null before cancelling, so LoadTaskCts never holds a disposed source.
    /// Does nothing when no load is pending.
    /// </summary>
    private void CancelLoad()
    {
        var cts = LoadTaskCts;
        LoadTaskCts = null;
        if (cts != null)
        {
            cts.Cancel();
            cts.Dispose();
        }
    }

    /// <summary>
    /// Always marks the load as deferred and cancels pending work. It clears the video only when a
    /// source was opened, so repeated hides clear only once.
    /// </summary>
    private Task ReleaseVideoAsync()
    {
        DelayLoadFile = true;
        
        CancelLoad();
        
        if (!_sourceOpen)
        {
            return Task.CompletedTask;
        }

        _sourceOpen = false;

        return ClearVideoSourceAsync();
    }

    private bool _isDisposed;

    /// <summary>
    /// Idempotent. The base dispose still runs and the flag is still set if detaching the handlers
    /// throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            IsVisibleChanged -= OnIsVisibleChanged;
            Loaded -= OnLoaded;
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
