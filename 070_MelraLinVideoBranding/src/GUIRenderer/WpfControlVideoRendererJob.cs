/*
 * Renders a named storyboard of a WPF element frame by frame and encodes the frames into an MKV
 * file. Two tasks run at the same time and share a channel of frames and a BlockingValue that
 * holds the frame count. The render side works through the context's TaskFactory on the element's
 * thread: it sets the data context, computes the count, publishes it and writes the frames. The
 * encode side waits for the count, creates the encoder and reports progress as frames encoded
 * divided by that count. Subclasses supply the channel and the context, which yields the element
 * and its TaskFactory.
 */
using System.Threading.Tasks.Schedulers;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MelraLin.Job.BaseJob;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Branding.GUIRenderer;

public abstract class WpfControlVideoRendererJob : BaseProgressJob<double>
{
    public sealed class RenderOptions
    {
        /// <summary>
        /// When this is null, the lossless encoder profile is used.
        /// </summary>
        public FFEncoderOptions VideoOptions;

        /// <summary>
        /// Sets both the encoder's fixed-frame-rate time base and the step between the storyboard
        /// positions that are sampled.
        /// </summary>
        public double FrameRate = 24;

        public double RenderScale = 1;

        /// <summary>
        /// Also sets the size of the media type used for every frame; a zero width or height makes
        /// the storyboard renderer throw.
        /// </summary>
        public Size RenderSize = new(1920, 1080);
        public bool UseDxEncoding = false;
    }

    /// <summary>
    /// Optional; when it is null, the element keeps whatever DataContext it already has.
    /// </summary>
    private readonly Func<object> _elementDataContextFunc;
    private readonly FileInfo _outputFile;
    private readonly RenderOptions _renderOptions;
    private readonly string _storyboardName;
    /// <summary>
    /// BGRA, JPEG range, RGB, at RenderSize. The same instance describes both the rendered frames
    /// and the encoder's input stream, so the two always agree.
    /// </summary>
    private readonly ImageMediaType _renderMediaType;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    protected WpfControlVideoRendererJob(Func<object> elementDataContextFunc,
        string storyboardName,
        RenderOptions renderOptions,
        FileInfo outputFile,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        IProgress<double> progress,
        CancellationToken cancellationToken)
        : base(progress, cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(videoFramesEncoderFactory);

        _elementDataContextFunc = elementDataContextFunc;
        _storyboardName = storyboardName ?? throw new ArgumentNullException(nameof(storyboardName));
        _renderOptions = renderOptions ?? throw new ArgumentNullException(nameof(renderOptions));
        _outputFile = outputFile ?? throw new ArgumentNullException(nameof(outputFile));
        _videoFramesEncoderFactory = videoFramesEncoderFactory;

        _renderMediaType = MelraLin.Video.Core.ImageMediaType.Cache
            .CreateCached(new MelraLin.Video.Core.ImageFormat(
                MelraLin.Video.Core.ImagePixelFormatEnum.BGRA,
                MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.JPEG, MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.RGB),
                _renderOptions.RenderSize);
    }

    /// <summary>
    /// Starts the producer and the consumer before awaiting either; the returned task completes
    /// when both have finished, and faults if either faults.
    /// </summary>
    protected Task RenderElementTypeInternalAsync(RenderGuiElementContext renderGuiElementContext,
        System.Threading.Channels.Channel<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>> channel,
        CancellationToken cancellationToken)
    {
        // Passes the storyboard's frame count from the render task to the encode task, which needs
        // it before it creates the encoder and computes progress.
        var storyboardTotalFrames = new TelnoRen.Utilities.BlockingValue<double>();

        var renderTask = RenderAsync(renderGuiElementContext, channel, storyboardTotalFrames, cancellationToken);
        var muxTask = EncodeFramesToVideoAsync(channel, storyboardTotalFrames, cancellationToken);

        return Task.WhenAll(renderTask, muxTask);
    }

    //
    // Encode rendered frame samples
    //

    private async Task EncodeFramesToVideoAsync(System.Threading.Channels.Channel<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>> channel,
        TelnoRen.Utilities.BlockingValue<double> storyboardTotalFrames, CancellationToken ct)
    {
        global::MotionCatalyst.Logging.Log.Video.Info(
            $"Encoding GUI animation to video file {_outputFile} ({_renderOptions.RenderSize.Width}x{_renderOptions.RenderSize.Height}@{_renderOptions.FrameRate} FPS)");

        // The encode side waits here until the render side publishes the count; the count is 0 if
        // rendering failed before it was known.
        var totalFrames = storyboardTotalFrames.GetValue(ct);

        // The encoder is created only after the count is known; its stream uses the shared BGRA
        // media type and a time base fixed to FrameRate.
        using var encoder = _videoFramesEncoderFactory.CreateInstance(_outputFile,
            MelraLin.Video.Core.VideoFileContainerFormat.Mkv, // the clips are .mkv files (WpfAnimationJob)
            new MelraLin.Video.Encoding.VideoStreamSetup(_renderMediaType, MelraLin.Video.Encoding.TimeBaseConfig.ForFixedFrameRate(_renderOptions.FrameRate)),
            null, _renderOptions.VideoOptions ?? FFEncoderProfile_Lossless.Profile);

        using var progress = new MelraLin.Utils.Rx.ObservableProgress<int>();
        // Maps encoded frame counts to a fraction: with 50 total frames, the 25th encoded frame
        // reports 0.5.
        using var progressSubscription = progress.Subscribe(v => { ReportProgress(v / totalFrames); });
        // Frames are consumed from the channel starting at time zero; the render side ends the
        // stream by completing the channel writer.
        await encoder.EncodeFramesAsync(channel, TimeSpan.Zero, progress, ct).ConfigureAwait(false);
    }

    //
    // Render Frame Samples into GUI control
    //

    private async Task RenderAsync(RenderGuiElementContext renderGuiElementContext,
        System.Threading.Channels.Channel<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>> channel,
        TelnoRen.Utilities.BlockingValue<double> storyboardTotalFrames, CancellationToken cancellationToken)
    {
        // This method owns the context and disposes it when rendering is over; for the Type-based
        // context, that also disposes its scheduler.
        using var _ = renderGuiElementContext;
        // The element may still be under construction on the context's scheduler, so it is awaited
        // first.
        var elementToRender = await renderGuiElementContext.Element;

        await RenderFramesAsync(renderGuiElementContext.TaskFactory, elementToRender, channel, storyboardTotalFrames, cancellationToken);
    }

    private Task RenderFramesAsync(TaskFactory taskFactory, FrameworkElement element,
        System.Threading.Channels.Channel<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>> channel,
        TelnoRen.Utilities.BlockingValue<double> storyboardTotalFrames, CancellationToken cancellationToken)
    {
        // Every WPF access (data context, storyboard, layout and rendering) runs inside this
        // delegate on the context's scheduler, because WPF objects can be used only from the
        // thread that owns them.
        var fireAndForget = taskFactory.StartNew(() =>
        {
            if (_elementDataContextFunc != null)
            {
                // Assigned before the storyboard renderer is built and before any frame is
                // rendered.
                var dataContext = _elementDataContextFunc();
                element.DataContext = dataContext;
            }

            global::MotionCatalyst.Logging.Log.Video.Info(
                $"Rendering control {element.GetType().Name} (storyboard {_storyboardName})");
            var totalFramesPublished = false;
            try
            {
                // Initialize looks up the storyboard, measures its duration and leaves it paused;
                // after that, frames are produced only by seeking.
                var frameRenderer = new WpfStoryboardFrameRenderer(element, _storyboardName, _renderOptions.RenderSize, 1.0, _renderOptions.FrameRate, _renderMediaType);
                frameRenderer.Initialize();


                // Published as soon as it is known, so the encoder can start while frames are
                // still being rendered.
                storyboardTotalFrames.SetValue(frameRenderer.TotalFrames);
                totalFramesPublished = true;

                // Each pass seeks to the next position, renders one frame and hands its owning Ref
                // to the channel. Cancellation is checked after each write, and the exception it
                // throws still runs the finally block.
                while (frameRenderer.RenderFrame(out var videoFrameDisposable))
                {
                    channel.Writer.TryWrite(videoFrameDisposable);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            finally
            {
                // If anything failed before the count was published, 0 is published so that the
                // encode side is not left waiting for it.
                if (!totalFramesPublished)
                {
                    storyboardTotalFrames.SetValue(0);
                }
                // The writer is completed on every path (success, failure or cancellation), which
                // is what lets the encoder's read of the channel end.
                channel.Writer.Complete();
            }
        }, cancellationToken);
        return fireAndForget;
    }

    /// <summary>
    /// Supplies the element as a task and a TaskFactory whose tasks run on the element's thread;
    /// RenderAsync disposes the context once rendering is done.
    /// </summary>
    protected abstract class RenderGuiElementContext : IDisposable
    {
        public abstract void Dispose();
        public abstract Task<FrameworkElement> Element { get; }
        public abstract TaskFactory TaskFactory { get; }
    }
}

/// <summary>
/// Steps a storyboard through time for one element. It begins the storyboard as controllable and
/// paused; then, for each frame, it seeks to Position, renders the element there and advances
/// Position by one frame time, until a seek no longer moves the storyboard.
/// </summary>
internal sealed class WpfStoryboardFrameRenderer
{
    private readonly FrameworkElement _element;
    private readonly double _framerate;
    private readonly ImageMediaType _mediaType;
    private readonly double _renderScale;
    private readonly Size _renderSize;
    private readonly string _storyboardName;
    /// <summary>
    /// Equal to 1 / frame rate. At 25 fps this is 40 ms, so a 2 s storyboard gives TotalFrames =
    /// 2000 / 40 = 50.
    /// </summary>
    private readonly TimeSpan _timePerFrame;
    private bool _initialized;

    //
    //  * Scale for layout in xaml, regardless of the final resolution *
    //   (e.g. 1 will render XAML at with a scaling of 1.0)
    //   renders/measures/arranges the control in xaml using this scale
    //       resulting image will be 1920px wide, XAML width size will be 1920px wide
    //   (e.g. 0.5 will render the XAML at with a scaling of 0.5)
    //   renders/measures/arranges the control in xaml at 50%
    //       resulting image will be 960px wide, XAML width size will be 1920px wide, positions are preserved, scaled by 0.5

    private Storyboard _storyboard;
    /// <summary>
    /// Once this is set, every later RenderFrame call returns false without rendering.
    /// </summary>
    private bool _storyboardCompleted;
    private WpfFrameSampleRenderer _wpfFrameSampleRenderer;

    public WpfStoryboardFrameRenderer(FrameworkElement element,
        string storyboardName,
        Size renderSize,
        double renderScale,
        double framerate,
        ImageMediaType mediaType)
    {
        // This is set only here, so Position always advances after each rendered frame.
        AutoIncrementPosition = true;
        // A zero width or height is rejected here, before any WPF work is done.
        if (renderSize.Width == 0 || renderSize.Height == 0)
        {
            throw new ArgumentNullException(nameof(renderSize), "Width and height must be nonzero");
        }

        _element = element;
        _storyboardName = storyboardName;
        _framerate = framerate;
        _mediaType = mediaType;
        _renderSize = renderSize;
        _renderScale = renderScale;
        // A frame rate of 0 gives an infinite value, which TimeSpan.FromSeconds rejects with an
        // exception.
        _timePerFrame = TimeSpan.FromSeconds(1 / _framerate);
    }

    public bool AutoIncrementPosition { get; private set; }

    public TimeSpan Duration { get; set; }

    public TimeSpan Position { get; set; }

    /// <summary>
    /// A double, so a duration that is not a whole number of frames gives a fractional count.
    /// </summary>
    public double TotalFrames { get; private set; }

    public void Initialize()
    {
        // Once initialization has run, repeated calls do nothing.
        if (_initialized)
        {
            return;
        }

        if (_storyboard is null)
        {
            _wpfFrameSampleRenderer = new WpfFrameSampleRenderer(_element, _renderSize, _renderScale, _mediaType);
            // The name must resolve to a Storyboard resource reachable from the element; a
            // resource of any other type makes this cast throw.
            _storyboard = (Storyboard)_element.TryFindResource(_storyboardName);
            Duration = FindStoryboardDuration(_storyboard);
            TotalFrames = Duration.TotalMilliseconds / _timePerFrame.TotalMilliseconds;

            // Begun as controllable on the element so that the later per-element Pause and Seek
            // calls apply to it, then paused so that time moves only through seeks.
            _storyboard.Begin(_element, true);
            _storyboard.Pause(_element);
        }

        _initialized = true;
    }

    public bool RenderFrame(out TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame> videoFrameDisposable)
    {
        if (!_initialized)
        {
            Initialize();
        }

        // End detection: if a seek leaves the current time unchanged and Position is at or past
        // that time, the storyboard cannot advance further and no frame is produced.
        var beforeTime = _storyboard.GetCurrentTime(_element);

        _storyboard.SeekAlignedToLastTick(_element, Position, TimeSeekOrigin.BeginTime);

        var afterTime = _storyboard.GetCurrentTime(_element);
        if (beforeTime.HasValue && beforeTime == afterTime && Position >= afterTime)
        {
            _storyboardCompleted = true;
        }

        if (_storyboardCompleted)
        {
            videoFrameDisposable = default;
            return false;
        }

        // The frame shows the element in the state just sought to and is stamped with Position;
        // the caller takes ownership of it.
        videoFrameDisposable = _wpfFrameSampleRenderer.Render(Position);

        if (AutoIncrementPosition)
        {
            Position = Position + _timePerFrame;
        }

        return true;
    }

    /// <summary>
    ///     Deal with Storyboard funkiness by always stopping BEFORE we do our frame tasks
    /// </summary>
    private TimeSpan FindStoryboardDuration(Storyboard storyboard)
    {
        // Finds the duration by starting the storyboard, seeking it to a time near
        // TimeSpan.MaxValue and reading the current time there. It then pauses the storyboard and
        // seeks it back to zero, both for the element and for the default target.
        storyboard.Begin();
        storyboard.SeekAlignedToLastTick(TimeSpan.FromMilliseconds(TimeSpan.MaxValue.TotalMilliseconds - 1),
            TimeSeekOrigin.BeginTime);
        var time = storyboard.GetCurrentTime();
        storyboard.Pause();

        _storyboard.SeekAlignedToLastTick(_element, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
        _storyboard.SeekAlignedToLastTick(TimeSpan.Zero, TimeSeekOrigin.BeginTime);

        return time;
    }
}
