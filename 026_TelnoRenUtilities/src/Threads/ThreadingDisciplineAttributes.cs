using System;

namespace TelnoRen.Utilities.Threads
{
    /// <summary>
    /// These marker attributes carry no behavior; nothing shown reads them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface)]
    public class BackgroundWorkerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface)]
    public class NonThreadSafeAttribute : Attribute
    {
    }

    /// <summary>
    /// Derives from NonThreadSafeAttribute, so thread-affine types also count as non-thread-safe.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface)]
    public class ThreadAffineAttribute : NonThreadSafeAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface)]
    public class ThreadSafeAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates intended scope for entity, currently:
    /// <br /> - Main Application
    /// <br /> - Video Capture
    /// </summary>
    [AttributeUsage(AttributeTargets.Class| AttributeTargets.Constructor| AttributeTargets.Method
                    | AttributeTargets.Event| AttributeTargets.Interface| AttributeTargets.Delegate)]
    public class MainUIThreadAttribute : ThreadAffineAttribute
    {
    }

    /// <summary>
    /// Indicates a constructor, method, event handler, or callback that the runtime
    /// can execute on any thread - typically platform/runtime callbacks (SynchronizationContext.Post,
    /// RxUI OnActivation, window or device event pumps, render loops, and similar hooks).
    /// Do not know correctness without careful analysis of code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method |
                    AttributeTargets.Event| AttributeTargets.Delegate)]
    public sealed class AnyThreadAttribute : Attribute
    {
    }
}
