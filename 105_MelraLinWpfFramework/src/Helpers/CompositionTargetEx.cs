/*
 * Passes on the per-frame rendering event at most once per distinct rendering time. The shared WPF
 * event is hooked while any handler is attached, and a frame is dropped when its time equals the
 * last recorded time.
 */
using System;
using System.Windows.Media;

namespace MelraLin.WpfFramework.Helpers;

public static class CompositionTargetEx
{
    private static TimeSpan _last = TimeSpan.Zero;

    private static event EventHandler<RenderingEventArgs>? _rendering;

    public static event EventHandler<RenderingEventArgs> Rendering
    {
        add
        {
            // Hooks the shared event only for the first subscriber.
            if (_rendering == null)
                CompositionTarget.Rendering += CompositionTargetRendering;
            _rendering += value;
        }
        remove
        {
            _rendering -= value;
            // Unhooks once the last subscriber leaves, so no frame work runs with nobody
            // listening.
            if (_rendering == null)
                CompositionTarget.Rendering -= CompositionTargetRendering;
        }
    }

    private static void CompositionTargetRendering(object? sender, EventArgs e)
    {
        RenderingEventArgs args = (RenderingEventArgs)e;
        if (args.RenderingTime == _last)
            return;
        _last = args.RenderingTime;

        if (_rendering != null)
            _rendering(sender, args);
    }
}
