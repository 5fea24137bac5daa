using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace MelraLin.WpfFramework;

/// <summary>
/// Rx scheduler that runs work on a WPF dispatcher: immediate work through BeginInvoke, delayed
/// work through a DispatcherTimer. Current is the dispatcher of the calling (UI) thread.
/// </summary>
public sealed class DispatcherScheduler : LocalScheduler
{
    public DispatcherScheduler(Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        Priority = priority;
    }

    /// <summary>
    /// The scheduler of the calling thread's dispatcher; a thread without a dispatcher throws.
    /// </summary>
    public static DispatcherScheduler Current
    {
        get
        {
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread)
                ?? throw new InvalidOperationException("The current thread has no dispatcher.");
            return new DispatcherScheduler(dispatcher);
        }
    }

    public Dispatcher Dispatcher { get; }

    public DispatcherPriority Priority { get; }

    public override IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
    {
        var work = new SingleAssignmentDisposable();
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (!work.IsDisposed)
                work.Disposable = action(this, state);
        }), Priority);
        return work;
    }

    public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var due = Scheduler.Normalize(dueTime);
        if (due.Ticks == 0)
            return Schedule(state, action);

        var work = new MultipleAssignmentDisposable();
        DispatcherTimer? timer = new DispatcherTimer(Priority, Dispatcher) { Interval = due };
        timer.Tick += (_, _) =>
        {
            var t = Interlocked.Exchange(ref timer, null);
            if (t == null) return;
            t.Stop();
            work.Disposable = action(this, state);
        };
        timer.Start();
        work.Disposable = Disposable.Create(() => Interlocked.Exchange(ref timer, null)?.Stop());
        return work;
    }
}
