/*
 * A job variant that builds the element from a Type on a scheduler it obtains itself, by default a
 * dedicated STA thread, and renders it there. After rendering and encoding have finished, any
 * frames still left in the channel are disposed.
 */
using System.Threading.Tasks.Schedulers;
using System.Windows;
using System.Windows.Threading;
using MelraLin.Video.Encoding;

namespace MelraLin.Video.Branding.GUIRenderer;

public sealed class WpfControlVideoRendererJobType : WpfControlVideoRendererJob
{
    private readonly Type _elementTypeToRender;
    private readonly Func<TaskScheduler> _schedulerFactory;

    public WpfControlVideoRendererJobType(Type elementTypeToRender,
        Func<TaskScheduler?> schedulerFactory,
        Func<object?> elementDataContextFunc,
        string storyboardName,
        RenderOptions renderOptions,
        FileInfo outputFile,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        IProgress<double> progress,
        CancellationToken cancellationToken = default)
        : base(elementDataContextFunc, storyboardName, renderOptions, outputFile, videoFramesEncoderFactory, progress, cancellationToken)
    {
        _elementTypeToRender = elementTypeToRender ?? throw new ArgumentNullException(nameof(elementTypeToRender));
        _schedulerFactory = schedulerFactory;
    }

    protected override async Task<object?> DoWork(CancellationToken cancellationToken = default)
    {
        // Not wrapped in a using block: the base class takes ownership and disposes the context,
        // and with it the scheduler, once rendering ends.
        var renderGuiElementContext = new RenderGuiElementContextFromType(_elementTypeToRender, _schedulerFactory);
        var channel = System.Threading.Channels.Channel.CreateBounded<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>>(5);

        await RenderElementTypeInternalAsync(renderGuiElementContext, channel, cancellationToken);

        // Each leftover frame that the encoder never read is disposed here, so its Ref releases
        // it.
        while (channel.Reader.TryRead(out var cached))
        {
            cached.Dispose();
        }

        return null;
    }

    private sealed class RenderGuiElementContextFromType : RenderGuiElementContext
    {
        /// <summary>
        /// Static, so element construction is serialized across every instance of this context in
        /// the process.
        /// </summary>
        private static readonly object WpfLock = new object();
        private readonly Task<FrameworkElement> _elementTask;
        private readonly TaskScheduler _taskScheduler;

        public RenderGuiElementContextFromType(Type elementType, Func<TaskScheduler> schedulerFactory)
        {
            // Used when no factory is given or the factory returns null. WPF objects need an STA
            // thread, and a single thread keeps the element and all later work on the thread that
            // created it.
            _taskScheduler = schedulerFactory?.Invoke() ?? new StaTaskScheduler(1); // limit concurrency to 1
            var taskFactory = new TaskFactory(_taskScheduler);
            TaskFactory = taskFactory;
            _elementTask = taskFactory.StartNew(() =>
            {
                lock (WpfLock)
                {
                    return (FrameworkElement)Activator.CreateInstance(elementType)!;
                }
            })!;
        }

        /// <summary>
        /// Disposes the scheduler only if it implements IDisposable; this includes a scheduler
        /// returned by the factory.
        /// </summary>
        public override void Dispose() => (_taskScheduler as IDisposable)?.Dispose();

        public override Task<FrameworkElement> Element => _elementTask;

        public override TaskFactory TaskFactory { get; }
    }
}
