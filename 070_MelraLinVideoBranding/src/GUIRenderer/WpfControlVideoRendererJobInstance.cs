/*
 * A job variant that renders an element instance the caller already has. Its context wraps the
 * element in a completed task and runs render work through a scheduler bound to the element's
 * Dispatcher, so frames are produced on the thread that owns the element. Frames flow through a
 * channel that holds at most five at a time.
 */
using System.Threading.Tasks.Schedulers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Encoding;

namespace MelraLin.Video.Branding.GUIRenderer;

public sealed class WpfControlVideoRendererJobInstance : WpfControlVideoRendererJob
{
    private readonly FrameworkElement _elementToRender;

    public WpfControlVideoRendererJobInstance(FrameworkElement elementToRender,
        Func<object> elementDataContextFunc,
        string storyboardName,
        RenderOptions renderOptions,
        FileInfo outputFile,
        Progress<double> progress,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        CancellationToken cancellationToken = default)
        : base(elementDataContextFunc, storyboardName, renderOptions, outputFile, videoFramesEncoderFactory, progress, cancellationToken) => _elementToRender = elementToRender ??
                                                                                                                                                               throw new ArgumentNullException(nameof(elementToRender));

    protected override async Task<object> DoWork(CancellationToken cancellationToken = default)
    {
        using var renderGuiElementContext = new RenderGuiElementContextFromInstance(_elementToRender);
        // A capacity of 5 limits how many frames can be rendered but not yet encoded at once.
        var channel = System.Threading.Channels.Channel.CreateBounded<TelnoRen.Utilities.Ref.Ref<MelraLin.Video.Core.IVideoFrame>>(5);

        await RenderElementTypeInternalAsync(renderGuiElementContext, channel, cancellationToken);

        return null;
    }

    private sealed class RenderGuiElementContextFromInstance : RenderGuiElementContext
    {
        public RenderGuiElementContextFromInstance(FrameworkElement element)
        {
            Element = Task.FromResult(element);
            // Posting work to the element's Dispatcher keeps every WPF call on the element's own
            // thread.
            var taskScheduler = new SynchronizationContextTaskScheduler(new DispatcherSynchronizationContext(element.Dispatcher));
            TaskFactory = new TaskFactory(taskScheduler);
        }

        /// <summary>
        /// There is nothing to release: the element and its Dispatcher belong to the caller, so
        /// disposing this twice (in DoWork and in the base class) does no harm.
        /// </summary>
        public override void Dispose()
        {
        }

        public override Task<FrameworkElement> Element { get; }
        public override TaskFactory TaskFactory { get; }
    }
}
