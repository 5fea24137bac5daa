using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MotionCatalyst.Logging;
using ReactiveUI;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.GUI.WPF.DirectX;

internal sealed class RenderSourceFilteringD3DImage : ReactiveObject, IRenderSourceFactory, IDisposable
{

    private DxImageSource? _dxImageSource;
    private readonly Func<DxImageSource> _imageSourceFactory;
    private readonly Dispatcher _dispatcher;
    private bool _imageSourceRebuildPending;
    private VideoEffectsRendererGpu? _videoEffectsRendererGpu;

    private readonly DeviceLostRecoveryGate _deviceLostGate;

    private bool _isDisposed;
    private RenderSourceD3DImage? _renderSource;
    private readonly Lock _syncRoot = new();
    private readonly IShaderCompiler _shaderCompiler;
    private readonly IVideoFilterProcessingStateModel? _videoFilterProcessingStateModel;
    private readonly Func<Ref<Device>> _createDevice;

    internal bool HasImageSource
    {
        get
        {
            using var scope = _syncRoot.EnterScope();
            return _dxImageSource != null;
        }
    }

    public RenderSourceFilteringD3DImage(IShaderCompiler shaderCompiler,
        IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null, TimeProvider? clock = null,
        Func<Ref<Device>>? createDevice = null, Func<DxImageSource>? imageSourceFactory = null)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);

        _shaderCompiler = shaderCompiler;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel;

        _createDevice = createDevice ?? (() => DeviceFactory.Create(DeviceCreationFlags.BgraSupport));
        _deviceLostGate = new DeviceLostRecoveryGate(clock ?? TimeProvider.System);

        _imageSourceFactory = imageSourceFactory ?? (() => new DxImageSource());
        _dxImageSource = _imageSourceFactory();

        _dxImageSource.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;
        // Image sources without their own dispatcher fall back to the constructing thread's
        // dispatcher. Rebuilds and event detaches are later marshalled onto that dispatcher.
        _dispatcher = _dxImageSource.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }

    public IRenderSource? RenderSource
    {
        get => _renderSource;
        // The setter casts, so any IRenderSource that is not a RenderSourceD3DImage throws here.
        // RaiseAndSetIfChanged notifies only when the instance actually changes.
        private set
        {
            // The outgoing source stops reporting device loss to this instance once it is replaced.
            if (_renderSource != null && !ReferenceEquals(_renderSource, value))
                _renderSource.DeviceLost -= HandleDeviceLost;
            this.RaiseAndSetIfChanged(ref _renderSource, (RenderSourceD3DImage?)value);
        }
    }

    public void Dispose()
    {
        DxImageSource? imageSource;

        using (var scope = _syncRoot.EnterScope())
        {
            if (_isDisposed)
                return;

            try
            {
                if (_renderSource != null)
                    _renderSource.DeviceLost -= HandleDeviceLost;

                imageSource = _dxImageSource;
                if (imageSource is not null)
                {
                    // The handler is removed on the image source's dispatcher, because the event
                    // belongs to that thread. The dispose below runs right away on the calling
                    // thread, so the detach can run after it.
                    _dispatcher.BeginInvoke(() =>
                    {
                        imageSource.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
                    });
                    imageSource.Dispose();
                }

                _videoEffectsRendererGpu?.Dispose();
            }
            finally
            {
                // Set in finally so a throwing dispose still marks this instance disposed, and a
                // second Dispose returns early instead of repeating the teardown.
                _isDisposed = true;
            }
        }
    }

    public void NotifyClear()
    {
        ProcessVideoFrame(null, null);
    }

    public bool ProcessVideoFrame(Ref<IVideoFrame>? videoFrame,
        ImageProcessingTransforms? imageFilterTransforms)
    {
        try
        {
            using var scope = _syncRoot.EnterScope();
            if (_isDisposed)
                return false;

            if (!_deviceLostGate.CanAttempt())
                return false;

            // Clearing with no renderer needs no device at all. Only the render source is dropped,
            // and no renderer is built just to paint black.
            if (videoFrame == null && _videoEffectsRendererGpu == null)
            {
                UpdateRenderSource(null);
                return true;
            }

            if (!HasImageSourceOrRequestRebuild())
                return false;

            try
            {
                EnsureRenderer();

                IEffectTexture? renderOutput = null;
                if (videoFrame == null)
                {
                    _videoEffectsRendererGpu!.Clear(Color4.Black);
                }
                else
                {
                    var frameRef = videoFrame.Value;
                    var realVideoFrame = frameRef.Value;
                    renderOutput = _videoEffectsRendererGpu!.Render(realVideoFrame.ShareImage(), imageFilterTransforms, _videoFilterProcessingStateModel);
                }

                UpdateRenderSource(renderOutput);
                NoteRenderSucceeded();
                return true;
            }
            catch (Exception e) when (ShouldPaceDeviceRecovery(e, rendererExists: _videoEffectsRendererGpu != null))
            {
                return HandleRenderDeviceLost(e);
            }
        }
        finally
        {
            // The caller hands ownership of the frame to this method, so it is released on every
            // path, including the early returns and a paced device-loss failure.
            videoFrame?.Dispose();
        }
    }

    /// <summary>
    ///     Decides whether a failure goes through the paced device-loss recovery. A lost device always does, and so does
    ///     any SharpDX failure while no renderer exists yet.
    /// </summary>
    internal static bool ShouldPaceDeviceRecovery(Exception e, bool rendererExists)
    {
        if (DeviceLost.IsDeviceLost(e))
            return true;

        // Without a renderer, any SharpDX failure means the device could not be created or set up,
        // which is treated like a lost device.
        return !rendererExists && e is SharpDXException;
    }

    private void UpdateRenderSource(IEffectTexture? renderOutput)
    {
        if (renderOutput != null)
        {
            var renderSourceSize = new Size(renderOutput.Size.Width, renderOutput.Size.Height);
            if (RenderSource == null || RenderSource.Size.Equals(renderSourceSize) == false)
            {
                // A new render source is made only when the output size changes. Reusing it keeps
                // the same DeviceLost subscription instead of adding another handler every frame.
                RenderSource = new RenderSourceD3DImage(_dxImageSource!, renderSourceSize);
                RenderSource.DeviceLost += HandleDeviceLost;
            }
        }
        else
        {
            RenderSource = null;
        }

        // This goes through the field because the setter above may just have replaced the source.
        // A null output leaves nothing to invalidate.
        _renderSource?.Invalidate(renderOutput);
    }

    private bool HandleRenderDeviceLost(Exception deviceLost)
    {
        DisposeRenderer();
        // Dropping the render source lets the next successful frame build a new one, with a fresh
        // DeviceLost subscription, against the rebuilt renderer.
        RenderSource = null;

        var outcome = _deviceLostGate.RecordFailure();
        LogDeviceLostFailure(_deviceLostGate, outcome, deviceLost);

        // Returning false tells the caller this frame was not shown. The gate then holds off
        // further attempts until its cooldown passes.
        return false;
    }

    /// <summary>
    ///     The first failure is a warning, the give-up is the loudest of the three. The preview does not stop on purpose,
    ///     because it should come back when the display does.
    /// </summary>
    [SuppressMessage("ReSharper", "TemplateIsNotCompileTimeConstantProblem")]
    internal static void LogDeviceLostFailure(DeviceLostRecoveryGate gate,
        DeviceLostAttemptOutcome outcome, Exception deviceLost)
    {
        switch (outcome)
        {
            case DeviceLostAttemptOutcome.EpisodeStarted:
                Log.Video.Warn(deviceLost,
                    $"Preview rendering has no usable GPU device (lost, or it could not be created or set up); dropping frames and retrying with a cooldown that grows to {DeviceLostRecoveryGate.MaxCooldown.TotalSeconds:F0} s until it comes back");
                break;

            case DeviceLostAttemptOutcome.GaveUp:
                Log.Video.Error(deviceLost,
                    $"Preview rendering has had no usable GPU device after {gate.FailedAttempts} failed attempts over {gate.EpisodeDuration.TotalSeconds:F0} s; the preview stays blank and retries silently in {gate.CurrentCooldown.TotalSeconds:F0} s, with the wait growing to {DeviceLostRecoveryGate.MaxCooldown.TotalSeconds:F0} s");
                break;

            // Once the gate has given up, repeat failures log nothing. The GaveUp error stays the
            // last word until a success resets the episode.
            case DeviceLostAttemptOutcome.Continuing when !gate.HasGivenUp:
                Log.Video.Debug(deviceLost,
                    $"Preview GPU device still unavailable (attempt {gate.FailedAttempts}, {gate.EpisodeDuration.TotalSeconds:F0} s so far); next attempt in {gate.CurrentCooldown.TotalSeconds:F0} s");
                break;
        }
    }

    private void NoteRenderSucceeded()
    {
        // Read the episode before recording the success, because the success resets it.
        var attemptsBeforeRecovering = _deviceLostGate.FailedAttempts;
        var episodeDuration = _deviceLostGate.EpisodeDuration;

        // RecordSuccess returns true only when it ends a failure episode, so ordinary frames log
        // nothing.
        if (_deviceLostGate.RecordSuccess())
            LogDeviceRecovered(attemptsBeforeRecovering, episodeDuration, DescribeRendererAdapter());
    }

    /// <summary>
    ///     Logs the recovery and calls out a software rasterizer separately, because landing on one is not a recovery
    ///     in any useful sense.
    /// </summary>
    [SuppressMessage("ReSharper", "TemplateIsNotCompileTimeConstantProblem")]
    internal static void LogDeviceRecovered(int failedAttempts, TimeSpan episodeDuration, string? adapterDescription)
    {
        Log.Video.Info(
            $"Preview rendering recovered the GPU device after {failedAttempts} failed attempts over {episodeDuration.TotalSeconds:F0} s");

        // A null description means the adapter could not be read. The software check is then
        // skipped rather than guessed.
        if (adapterDescription != null && GpuVendorDetection.GetVendor(adapterDescription) == GpuVendorDetection.GpuVendor.MicrosoftBasicRender)
        {
            Log.Video.Warn(
                $"Preview rendering recovered onto {adapterDescription}, the software rasterizer, not a GPU; the preview will be slow and drop frames");
        }
    }

    /// <summary>
    ///     Diagnostics only. Reads the adapter name back off the renderer's device, which is how a software rasterizer
    ///     shows up.
    /// </summary>
    private string? DescribeRendererAdapter()
    {
        if (_videoEffectsRendererGpu is null)
            return null;

        try
        {
            using var dxgiDevice = _videoEffectsRendererGpu.Device.QueryInterface<SharpDX.DXGI.Device>();
            using var adapter = dxgiDevice.GetParent<Adapter>();

            // SharpDX hands the description back null-padded.
            return adapter.Description.Description.TrimEnd('\0');
        }
        catch (SharpDXException e)
        {
            Log.Video.Debug(e, "Could not read the adapter of the recovered preview device");
            return null;
        }
    }

    private void DisposeRenderer()
    {
        _videoEffectsRendererGpu?.Dispose();
        _videoEffectsRendererGpu = null;
    }

    /// <summary>
    ///     Builds the renderer once a frame is actually about to be drawn, rather than when the preview surface is created.
    ///     The renderer compiles its shaders and constructs its GPU state, which is real work that the app has no use for
    ///     while no file is open, and none at all if the display is about to be torn up again. Called inside the same lock
    ///     as the render, so the cached renderer is only ever touched there.
    /// </summary>
    private void EnsureRenderer()
    {
        if (_videoEffectsRendererGpu is not null)
            return;

        var device = AcquireRendererDevice(_createDevice);
        try
        {
            // The renderer is built for the first entry of DxImageSource.AcceptableFormats, so its
            // output can be shown by the image source without conversion.
            _videoEffectsRendererGpu = new VideoEffectsRendererGpu(
                device,
                false,
                DxImageSource.AcceptableFormats[0],
                _shaderCompiler);
        }
        catch
        {
            // The renderer does not own the device it failed to take, so a failure between the two
            // would otherwise abandon a pooled handle.
            device.Dispose();
            throw;
        }
    }

    /// <summary>
    ///     Tells DeviceFactory which creation failures this caller recovers from itself before calling it, so they are
    ///     reported as this caller's.
    /// </summary>
    internal static Ref<Device> AcquireRendererDevice(Func<Ref<Device>> pooledDevice)
    {
        // The scope covers only the pooled device call, so only failures from that call are
        // reported as this caller's.
        using (DeviceFactory.ReportingCreationFailuresAsCaller(
                   e => ShouldPaceDeviceRecovery(e, rendererExists: false)))
        {
            return pooledDevice();
        }
    }

    /// <summary>
    ///     The backbuffer is gone, so the renderer that drew into it is gone with it and the image source is unusable until a
    ///     fresh one is built for the device that comes next. Called when the render source reports its device lost.
    /// </summary>
    internal void HandleDeviceLost()
    {
        using var scope = _syncRoot.EnterScope();
        if (_isDisposed)
            return;

        var imageSource = _dxImageSource;
        if (imageSource is not null)
        {
            // This runs under the lock, possibly off the dispatcher. The old source is detached
            // here so its late front-buffer events cannot reach the source that replaces it.
            imageSource.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
            imageSource.Dispose();
            _dxImageSource = null;
        }

        DisposeRenderer();
        RenderSource = null;

        // This is attempted at once. If it fails, _dxImageSource stays null, and the next frame
        // queues a paced rebuild through HasImageSourceOrRequestRebuild.
        RebuildImageSource();
    }

    /// <summary>
    ///     Hands back the image source once one exists, and otherwise makes sure one gets built and lets the caller carry
    ///     on without drawing, because a preview that cannot be rebuilt yet stays dark until it can. The attempt happens on
    ///     the image source's own thread because that is who it belongs to, and the pending flag is what keeps this from
    ///     queueing a rebuild on every frame.
    /// </summary>
    private bool HasImageSourceOrRequestRebuild()
    {
        if (_dxImageSource is not null)
            return true;

        if (!_imageSourceRebuildPending)
        {
            _imageSourceRebuildPending = true;
            // The flag is cleared under the lock before the checks. A rebuild that fails can then
            // be requested again by a later frame.
            _dispatcher.BeginInvoke(DispatcherPriority.Render, () =>
            {
                using var scope = _syncRoot.EnterScope();

                _imageSourceRebuildPending = false;
                // Disposal, or a rebuild that already happened in HandleDeviceLost, makes this
                // queued attempt unnecessary.
                if (_isDisposed || _dxImageSource is not null)
                    return;

                RebuildImageSource();
            });
        }

        return false;
    }

    /// <summary>
    ///     Creates one in place of the one that was just given up on, for whatever display is there now. A failure here goes
    ///     through the same gate as a render failure.
    /// </summary>
    private void RebuildImageSource()
    {
        try
        {
            var imageSource = _imageSourceFactory();
            imageSource.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;
            _dxImageSource = imageSource;
        }
        catch (Exception e)
        {
            // In plain sight in the field log, because the conditions around it are otherwise invisible from the users end
            e.AddData(SystemParameters.IsRemoteSession, "isRemoteSession");

            // A failed rebuild counts against the same cooldown as a failed render, so a display
            // that stays gone does not get hammered.
            var outcome = _deviceLostGate.RecordFailure();
            LogDeviceLostFailure(_deviceLostGate, outcome, e);
        }
    }

    /// <summary>
    ///     When the front buffer comes back during a device-loss episode, the next frame that asks for a device gets a
    ///     fresh attempt straight away instead of waiting out the cooldown.
    /// </summary>
    private void OnIsFrontBufferAvailableChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        var imageSource = _dxImageSource;
        // This is checked before the lock. A replaced or cleared source makes the event
        // irrelevant.
        if (imageSource == null || imageSource.IsFrontBufferAvailable == false)
        {
            Log.Video.Info("Frontbuffer not available");
            return;
        }

        Log.Video.Info("Frontbuffer available");

        using var scope = _syncRoot.EnterScope();
        // Outside a failure episode there is no cooldown to skip.
        if (_deviceLostGate.InEpisode)
        {
            Log.Video.Info("Front buffer returned; the next frame retries the preview device at once");
            _deviceLostGate.AllowImmediateAttempt();
        }
    }

    public bool ProcessVideoFrameWithTemporal(Ref<IVideoFrame>? videoFrame,
        Ref<NativeImage>? temporalPrev, Ref<NativeImage>? temporalNext,
        int fieldParity, ImageProcessingTransforms? imageFilterTransforms)
    {
        try
        {
            // Taking the temporal refs here ties their disposal to this frame call. They are
            // released on every return path, including the early returns for disposed, cooling
            // down or no image source. The renderer only gets its own shared copies.
            using var temporalPrevCapture = temporalPrev;
            using var temporalNextCapture = temporalNext;

            using var scope = _syncRoot.EnterScope();
            if (_isDisposed)
                return false;

            if (!_deviceLostGate.CanAttempt())
                return false;

            if (!HasImageSourceOrRequestRebuild())
                return false;

            try
            {
                EnsureRenderer();

                IEffectTexture? renderOutput = null;
                if (videoFrame == null)
                {
                    _videoEffectsRendererGpu!.Clear(Color4.Black);
                }
                else
                {
                    var frameRef = videoFrame.Value;
                    var realVideoFrame = frameRef.Value;
                    // Per-frame field parity: the static transform only knows the model level, so set the target slot here.
                    var frameTransforms = imageFilterTransforms;
                    // A null transform, or one without a deinterlace filter, passes through
                    // unchanged. Otherwise a copy carries this frame's parity, so the caller's
                    // value is left as it was.
                    if (frameTransforms?.DeinterlaceFilter != null)
                        frameTransforms = frameTransforms with
                        {
                            DeinterlaceFilter = frameTransforms.DeinterlaceFilter with { TargetOutputIndex = fieldParity }
                        };
                    // Temporal context is used when at least one neighbour exists. A missing side
                    // is passed on as null.
                    if (temporalPrev != null || temporalNext != null)
                    {
                        // Temporal deinterlace: pass neighbours alongside the current frame so the deint
                        // pass can blend pixels from prev/cur/next.
                        renderOutput = _videoEffectsRendererGpu!.RenderWithTemporalContext(
                            realVideoFrame.ShareImage(),
                            temporalPrev?.Share(),
                            temporalNext?.Share(),
                            realVideoFrame.Interlaced,
                            frameTransforms,
                            _videoFilterProcessingStateModel);
                    }
                    else
                    {
                        renderOutput = _videoEffectsRendererGpu!.Render(realVideoFrame.ShareImage(), frameTransforms, _videoFilterProcessingStateModel);
                    }
                }

                UpdateRenderSource(renderOutput);
                NoteRenderSucceeded();
                return true;
            }
            catch (Exception e) when (ShouldPaceDeviceRecovery(e, rendererExists: _videoEffectsRendererGpu != null))
            {
                return HandleRenderDeviceLost(e);
            }
        }
        finally
        {
            // The caller hands ownership of the frame to this method, so it is released whether
            // the frame is drawn, skipped by the gate or lost to a device failure.
            videoFrame?.Dispose();
        }
    }
}
