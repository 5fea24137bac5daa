/*
 * Rx extension operators for IObservable sequences: delivering only the latest value on a
 * scheduler, gating or choosing between streams by boolean signals, time-based windows over recent
 * items, disposing replaced IDisposable values, filtering null, default and Optional values,
 * retrying with a delay before each new attempt, and reading a current value synchronously. Most
 * methods chain standard Rx or DynamicData operators. Several keep per-subscription state inside
 * Observable.Create or Defer closures. ObserveAsProperty, CastToNonBlocking and Latest work
 * together: the first replays a held value synchronously on subscribe, and Latest reads it by
 * subscribing and disposing straight away. RetryWithBackoffStrategy uses ExponentialBackoff as its
 * default delay function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DynamicData;
using DynamicData.PLinq;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;


namespace MelraLin.Utils.Extensions {
    public static class ObservableExtensions {
        /// <summary>
        /// Each subscription builds its own ObserveLatestOnImplementation bound to the scheduler
        /// and that observer, with zero delay, and SubscribeFrom attaches it to the source.
        /// </summary>
        public static IObservable<T> ObserveLatestOn<T>(this IObservable<T> source, IScheduler scheduler) {
            return Observable.Create<T>(observer => new ObserveLatestOnImplementation<T>(scheduler, TimeSpan.Zero, observer).SubscribeFrom(source));
        }
        public static IObservable<T> ObserveLatestOn<T>(this IObservable<T> source, TimeSpan delay, IScheduler scheduler) {
            return Observable.Create<T>(observer => new ObserveLatestOnImplementation<T>(scheduler, delay, observer).SubscribeFrom(source));
        }

        /// <summary>
        /// CombineLatest with a periodic timer re-emits the latest value on every tick, and also
        /// whenever the value changes once the first tick has come. Example: dueTime 0 and period
        /// 1s with a single value v gives v every second, even after valObs completes, because the
        /// timer never completes.
        /// </summary>
        public static IObservable<T> PollBy<T>(this IObservable<T> valObs, TimeSpan dueTime, TimeSpan period) {
            return valObs.CombineLatest(Observable.Timer(dueTime, period), (a, b) => a);
        }

        /// <summary>
        /// Values pass only while the latest enable value is true, and nothing passes until
        /// enableObs has emitted. Values arriving while it is false are dropped, but a flip from
        /// false to true re-emits the current value. Example: val 5 with enable going false then
        /// true gives 5 at the flip.
        /// </summary>
        public static IObservable<T> FreezeBy<T>(this IObservable<T> valObs, IObservable<bool> enableObs) {
            return valObs.CombineLatest(enableObs, (a, b) => new { Val = a, Enable = b })
                .Where(v => v.Enable)
                .Select(v => v.Val);
        }

        /// <summary>
        /// The predicate is evaluated once per value as it arrives, so values dropped while it
        /// returns false are not re-emitted when it later returns true.
        /// </summary>
        public static IObservable<T> FreezeBy<T>(this IObservable<T> valObs, Func<bool> enable) {
            return valObs.Where(v => enable());
        }

        /// <summary>
        /// A true switch selects A and false selects B. An emission follows a change on any of the
        /// three streams once all have emitted, so a change on the unselected stream repeats the
        /// selected value.
        /// </summary>
        public static IObservable<T> SwitchBy<T>(this IObservable<T> valAObs, IObservable<T> valBObs, IObservable<bool> switchObs) {
            return valAObs.CombineLatest(valBObs, switchObs, (a, b, c) => c ? a : b);
        }

        /// <summary>
        /// Buffer emits a list per time span, including empty ones, which are filtered out.
        /// Example: items 1, 2, 3 inside one window give 3.
        /// </summary>
        public static IObservable<T> BufferLast<T>(this IObservable<T> val, TimeSpan time) {
            return val.Buffer(time)
                .Where(v => v.Any())
                .Select(v => v.Last());
        }

        public static IObservable<TSource> BufferUntil<TSource, TCompleted>(this IObservable<TSource> source,
            IObservable<TCompleted> completed) {
            // The source is subscribed at once into an unbounded ReplaySubject. When completed
            // first emits, Take(1) plus Switch subscribe the observer to the replay, so it
            // receives every buffered item, or the buffered error, and then the live ones. If
            // completed ends without a value, the observer just completes.
            return Observable.Create<TSource>(o =>
            {
                var replaySubject = new ReplaySubject<TSource>();
                var d1 = source.Subscribe(replaySubject);
                var d2 = completed.Take(1).Select(x => replaySubject.AsObservable()).Switch().Subscribe(o);
                return new CompositeDisposable(d1, d2);
            });
        }

        public static IObservable<TSource> Using<TSource>(this IObservable<TSource> source) where TSource : IDisposable {

            // Each arriving value disposes the one before it. The first pair carries default as
            // its previous, hence the null-conditional call, and the final value is never disposed
            // here.
            return source.PairWithPrevious()
                .Select(v => {
                    v.Item1?.Dispose();
                    return v.Item2;
                });
        }
        public static IObservable<TNew> SelectUsing<TSource, TNew>(this IObservable<TSource> source,Func<TSource, TNew> f) where TNew : IDisposable {
            // A null source value becomes default without calling f, and its arrival still
            // disposes the previously projected object.
            return source.Select(v => v != null ? f(v) : default)
                .PairWithPrevious()
                .Select(v => {
                    v.Item1?.Dispose();
                    return v.Item2;
                });
        }

        public static IObservable<(TSource previous, TSource current)> PairWithPrevious<TSource>(this IObservable<TSource> source)
        {
            // The seed (default, default) makes the first pair's previous a default value rather
            // than a real item. Example for ints 1, 2, 3: (0,1), (1,2), (2,3).
            return source.Scan(default((TSource, TSource)), (acc, current) => (acc.Item2, current));
        }

        public static IObservable<T[]> SlidingTimeWindow<T>(this IObservable<T> @this, TimeSpan buffering, IScheduler scheduler = null)
        {
            return Observable.Create<T[]>(o =>
            {
                // The list lives inside Create, so each subscriber has its own window, ordered
                // oldest first.
                var list = new LinkedList<Timestamped<T>>();
                bool Evaluate(LinkedList<Timestamped<T>> l) {
                    DateTimeOffset now;
                    // scheduler is the captured parameter. Evaluate only runs inside OnNext, after
                    // the assignment below has replaced null with Scheduler.Default.
                    now = scheduler.Now;
                    return l.First.Value.Timestamp < now.Subtract(buffering);
                }
                scheduler = scheduler ?? Scheduler.Default;
                return @this
                    .Timestamp(scheduler)
                    .Subscribe(tx => {
                        // Items are trimmed only when a new item arrives, so expiry alone never
                        // causes an emission. Example with a 2s window and items at t=0, 1, 3: at
                        // t=3 the item at 0 is older than 1 and is removed, the item at 1 is not
                        // strictly older and stays, and the output is [v1, v3].
                        list.AddLast(tx);
                        while (Evaluate(list)) {
                            list.RemoveFirst();
                        }
                        o.OnNext(list.Select(tx2 => tx2.Value).ToArray());
                    }, o.OnError, o.OnCompleted);
            });
        }

        /// <summary>
        /// Like SlidingTimeWindow, but keeps the timestamps: each item emits the items of the last
        /// <paramref name="buffering"/> (scheduler clock), oldest first, as a fresh list that always
        /// holds at least the newest item. queueSize is the initial capacity of the window queue.
        /// </summary>
        public static IObservable<IReadOnlyList<Timestamped<T>>> SlidingTimeWindow2<T>(this IObservable<T> @this, TimeSpan buffering, IScheduler scheduler = null, int queueSize = 16)
        {
            return Observable.Create<IReadOnlyList<Timestamped<T>>>(o =>
            {
                // A local variable is used here instead of reassigning the parameter, so the
                // default scheduler is chosen per subscription.
                var sch = scheduler ?? Scheduler.Default;
                // Max guards against a negative queueSize, which the Queue constructor would
                // reject.
                var queue = new Queue<Timestamped<T>>(System.Math.Max(0, queueSize));
                return @this
                    .Timestamp(sch)
                    .Subscribe(tx => {
                        queue.Enqueue(tx);
                        var oldest = sch.Now.Subtract(buffering);
                        // The cutoff is computed once per item, and the comparison is strict, so
                        // an item exactly buffering old stays. The newest item's timestamp was
                        // just taken from the same clock, so it remains.
                        while (queue.Peek().Timestamp < oldest) {
                            queue.Dequeue();
                        }
                        // ToArray copies the queue, so a list already handed out is unaffected by
                        // later dequeues.
                        o.OnNext(queue.ToArray());
                    }, o.OnError, o.OnCompleted);
            });
        }

        public static IObservable<TResult> CombineVeryLatest<TLeft, TRight, TResult>(this IObservable<TLeft> leftSource,
            IObservable<TRight> rightSource, Func<TLeft, TRight, TResult> selector) {
            // Defer gives each subscription its own l and r, the indexes of the last emitted left
            // and right items.
            return Observable.Defer(() => {
                int l = -1;
                int r = -1;
                return
                    leftSource.Select((x, i) => Tuple.Create(x, i))
                        .CombineLatest(rightSource.Select((x, i) => Tuple.Create(x, i)),
                            (x, y) => new {x, y})
                        .Where(t => t.x.Item2 != l && t.y.Item2 != r)
                        .Do(t => {
                            l = t.x.Item2;
                            r = t.y.Item2;
                        })
                        .Select(t => selector(t.x.Item1, t.y.Item1));
            });
        }

        public static IObservable<T> SampleResponsive<T>(this IObservable<T> source, TimeSpan delay,
            IScheduler scheduler = null) {
            // Publish shares one source subscription between the pipeline and the emitted values.
            return source.Publish(
                src => {
                    var sub = new Subject<T>();
                    // echo is each emitted value arriving again after delay. StartWith gives it an
                    // initial item, so the first source value passes at once.
                    var echo = sub.Delay(delay, scheduler ?? Scheduler.Default)
                            .StartWith(default(T));
                    // Through CombineVeryLatest, a new value is emitted only after both a fresh
                    // source value and the echo of the previous emission have arrived. Example
                    // with 1s delay and values at 0, 0.2, 0.5: the value at 0 goes out at once,
                    // and the value at 0.5 goes out at t=1 when the echo arrives.
                    var d = src.CombineVeryLatest(echo, (x, _) => x).Subscribe(sub);
                    // Finally disposes the inner subscription when the output subscription ends.
                    return sub.Finally(d.Dispose);
                });
        }
        /// <summary>
        /// The delay grows with the square of n: 1 gives 1s, 2 gives 4s, 3 gives 9s.
        /// </summary>
        public static readonly Func<int, TimeSpan> ExponentialBackoff =n => TimeSpan.FromSeconds(System.Math.Pow(n, 2));
        public static IObservable<T> WhereNotDefault<T>(this IObservable<T> source) {
            // Drops values equal to default(T), for example 0 for int.
            return source.Where(v => !v.Equals(default(T))).Select(v => v);
        }
        
        public static IObservable<IChangeSet<T>> WhereNotNull<T>(this IObservable<IChangeSet<T>> source) {
            // DynamicData's Filter removes null items from each change set rather than dropping
            // whole change sets.
            return source.Filter(v => v != null).Select(v => v);
        }
        
        public static IObservable<IChangeSet<TVal, TKey>> WhereNotNull<TVal, TKey>( this IObservable<IChangeSet<TVal, TKey>> source) {
            return source.Filter(v => v != null).Select(v => v);
        }



        public static IObservable<T> WhereNotNull<T>(this IObservable<T> source) {
            return source.Where(v => v != null).Select(v => v);
        }

        /// <summary>
        /// Drops empty nullables and unwraps the rest to T.
        /// </summary>
        public static IObservable<T> WhereNotNull<T>(this IObservable<T?> source) where T : struct {
            return source.Where(v => v.HasValue).Select(v => v.Value);
        }

        public static IObservable<T> WhereHasValue<T>(this IObservable<Optional<T>> source) {
            return source.Where(v => v.HasValue).Select(v => v.Value);
        }

        public static IObservable<T> ValueOr<T>(this IObservable<Optional<T>> source, T defaultValue = default) {
            // A null source yields a single defaultValue followed by completion.
            return source?.Select(x => x.HasValue ? x.Value : defaultValue) ?? Observable.Return(defaultValue);
        }
        
        public static IObservable<Optional<T>> ToOptional<T>(this IObservable<T?> source) where T : struct {
            // A null source yields a single None followed by completion.
            return source?.Select(x => x == null ? Optional<T>.None : Optional.Some(x.Value)) ??
                   Observable.Return(Optional<T>.None);
        }

        public static IObservable<Optional<T>> ToOptional<T>(this IObservable<T> source) {
            // Values for which IsDefault returns true become None.
            return source?.Select(x => x.IsDefault() ? Optional<T>.None : Optional.Some(x)) ??
                   Observable.Return(Optional<T>.None);
        }
        
        public static INonBlockingObservable<T> ObserveAsProperty<T>( this IObservable<T> sourceOfUpdates, T initialValue) {
            // latestValue will be retained until the sourceOfUpdates produces the next value.

            var latestValue = initialValue;
            // latestValue is declared outside Create, so it is shared by all subscribers. Each
            // subscriber first receives the value most recently seen by any subscription's Do,
            // then live updates. DistinctUntilChanged drops a live update equal to the replayed
            // one.
            return Observable.Create<T>(o => {
                    o.OnNext(latestValue);
                    o.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                })
                .Concat(sourceOfUpdates.Do(it => latestValue = it))
                .DistinctUntilChanged()
                .CastToNonBlocking();
        }

        public static INonBlockingObservable<T> CastToNonBlocking<T>(this IObservable<T> source)
        {
            return new NonBlockingObservableAdapter<T>(source);
        }

        public static T Latest<T>(this INonBlockingObservable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Latest relies on values delivered synchronously during Subscribe. Each delivery
            // overwrites result, so the last synchronous value wins.
            T result = default(T);
            var resultAssigned = false;

            // The empty using block disposes the subscription straight away, so later asynchronous
            // values are not awaited.
            using (source.Subscribe(first =>
            {
                result = first;
                resultAssigned = true;
            }))
            {
            }

            // Nothing delivered during Subscribe, as with a source that only emits later, ends in
            // this exception.
            if (!resultAssigned)
            {
                throw new InvalidOperationException("No value from INonBlockingObservable");
            }

            return result;
        }
        
        public static IObservable<T> SkipReentrantCalls<T>(this IObservable<T> source) {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return Observable.Create<T>(observer => {
                // The flag belongs to one subscription. Items arriving while observer.OnNext is
                // running, recursively or from another thread, are dropped rather than queued.
                // OnError and OnCompleted pass through without this check.
                var controlFlowIsInsideOnNext = 0;
                return source.Subscribe(
                    item => {
                        // Thread-safe fancy way of saying "If we've set 'controlFlowIsInsideOnNext' from 0 to 1, then execute the contents of this if-block."
                        // More info: https://msdn.microsoft.com/en-us/library/system.threading.interlocked.compareexchange.aspx
                        if (Interlocked.CompareExchange(ref controlFlowIsInsideOnNext, 1, 0) == 0) {
                            try {
                                observer.OnNext(item);
                            }
                            finally {
                                // The reset sits in finally, so an exception thrown by OnNext does
                                // not leave later items blocked.
                                Interlocked.Exchange(ref controlFlowIsInsideOnNext, 0);
                            }
                        }
                    },
                    observer.OnError,
                    observer.OnCompleted
                );
            });
        }
        
        public static IObservable<T> SkipDisposed<T>(this IObservable<T> source, RaceFreeDisposable raceFreeDisposable) {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (raceFreeDisposable == null)
                throw new ArgumentNullException(nameof(raceFreeDisposable));

            return Observable.Create<T>(observer =>
                source.Subscribe(
                    item => {
                        // Each notification, including errors and completion, is forwarded only
                        // when TryEnterClientCall returns true, and is otherwise dropped.
                        // ExitClientCall is paired with it in finally.
                        if (raceFreeDisposable.TryEnterClientCall()) {
                            try {
                                observer.OnNext(item);
                            }
                            finally {
                                raceFreeDisposable.ExitClientCall();
                            }
                        }
                    },
                    exception => {
                        if (raceFreeDisposable.TryEnterClientCall()) {
                            try {
                                observer.OnError(exception);
                            }
                            finally {
                                raceFreeDisposable.ExitClientCall();
                            }
                        }
                    },
                    () => {
                        if (raceFreeDisposable.TryEnterClientCall()) {
                            try {
                                observer.OnCompleted();
                            }
                            finally {
                                raceFreeDisposable.ExitClientCall();
                            }
                        }
                    })
            );
        }
        
        public static IObservable<T> RetryWithBackoffStrategy<T>(
            this IObservable<T> source,
            int retryCount = 3,
            Func<int, TimeSpan> strategy = null,
            Func<Exception, bool> retryOnError = null,
            IScheduler scheduler = null) {
            strategy = strategy ?? ExponentialBackoff;
            scheduler = scheduler ?? Scheduler.Default;
            if (retryOnError == null) retryOnError = e => true;

            // attempt lives outside Defer, so it is shared by every subscription to the returned
            // sequence and keeps counting across them.
            int attempt = 0;
            return Observable
                .Defer(() => {
                        // Retry re-runs Defer on each resubscription. The first attempt subscribes
                        // at once, and attempt k waits strategy(k-1). With the defaults, the
                        // second attempt waits 1s and the third waits 4s. Retry(retryCount) limits
                        // the total number of subscriptions, so 3 means at most three attempts.
                        return ((++attempt == 1)
                                ? source
                                : source.DelaySubscription(strategy(attempt - 1), scheduler))
                            .Select(item => Tuple.Create(true, item, (Exception) null))
                            .Catch<Tuple<bool, T, Exception>, Exception>(e => {
                                if (retryOnError(e)) {
                                    return Observable.Throw<Tuple<bool, T, Exception>>(e);
                                }
                                else {
                                    // An error not chosen for retry is wrapped as a value so Retry
                                    // does not see it, then SelectMany below rethrows it without
                                    // another attempt.
                                    return Observable.Return(Tuple.Create(false, default(T), e));
                                }
                            });
                    }
                ).Retry(retryCount)
                .SelectMany(t => t.Item1 ? Observable.Return(t.Item2) : Observable.Throw<T>(t.Item3));
        }        
        
        public static IObservable<T> SwitchIf<T>(this IObservable<bool> ifObs,
            Func<IObservable<T>> createObs) {
            // Every true, even a repeated one, calls createObs again and switches to the new
            // stream. A false switches to a single None, which disposes the previous stream and is
            // filtered out.
            return ifObs.Select(v =>
                    v
                        ? createObs().Select(Optional.Some)
                        : Observable.Return(Optional<T>.None))
                .Switch()
                .Where(v => v.HasValue)
                .Select(v => v.Value);
        }
        
        public static IObservable<TResult> WithLatestFromFixed<TLeft, TRight, TResult>(this IObservable<TLeft> @this,
            IObservable<TRight> other, Func<TLeft, TRight, TResult> resultSelector) {
            // Each value from other starts pairing later @this values with it, and Switch drops
            // the previous pairing. @this values arriving before other's first value are dropped.
            return @this.Publish(os => other.Select( a => os.Select(b => resultSelector(b, a))).Switch());
        }

        /// <summary>
        /// Waits until the source emits a value that meets the condition (a current value counts
        /// when the source replays it). Returns false when the timeout passes or the source
        /// completes first, so the caller goes on; cancellation throws OperationCanceledException.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> WaitForCondition<T>(this IObservable<T> @this, Func<T, bool> condition, TimeSpan timeout, CancellationToken ct = default) {
            try {
                // Select maps a match to true, and FirstOrDefaultAsync yields default false if the
                // sequence completes with no match. Timeout raises the TimeoutException caught
                // below, and ct cancels through ToTask.
                return await System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(
                    @this.Where(condition).Select(_ => true).FirstOrDefaultAsync().Timeout(timeout), ct).ConfigureAwait(false);
            }
            catch (TimeoutException) {
                return false;
            }
        }
        
    }
}
