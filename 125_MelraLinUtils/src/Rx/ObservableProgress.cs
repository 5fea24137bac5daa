using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MelraLin.Utils.Attributes;

namespace MelraLin.Utils.Rx {
    //
    // You can use the ObservableProgress<T> instead of IProgress<T>
    // to apply Rx operators like Sample before passing it to observing method instead of handling throttling directly.
    //

    /// <inheritdoc />
    /// An IProgress{T} implementation that's observable.
    public sealed class ObservableProgress<T> : IObservable<T>, IDisposableProgress<T> {
        private readonly ISubject<T> _subject;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableProgress`1" /> class over a new <see cref="Subject{T}" />.
        /// </summary>
        public ObservableProgress() : this( new Subject<T> () ) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableProgress`1" /> class.
        /// </summary>
        public ObservableProgress(ISubject<T> subject) {
            // The subject is not null-checked. Report, Subscribe and Dispose all go through it.
            _subject = subject;
        }

        /// <summary>
        /// Creates an instance to be used to report progress on UI suitable for high-rate update of the handler progress which will get throttled
        /// </summary>
        public static IDisposableProgress<T> CreateForUi(TimeSpan sampleTimeSpan, Action<T> handler) {
            // This captures the context of the calling thread. If there is none, a plain
            // SynchronizationContext posts to the thread pool instead of a UI thread.
            var uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

            var progress     = new ObservableProgress<T> ( new Subject<T> () );
            // Sample emits at most the latest value per period. For example, 1000 reports in one
            // second with a 100 ms period reach the handler about 10 times.
            var subscription = progress.Sample( sampleTimeSpan ).ObserveOn( uiContext ).Subscribe( handler );
            return new ObservableProgressWithSubscription( progress, subscription );
        }

        /// <summary>
        /// Creates an instance to be used to report progress on UI suitable for high-rate update of the handler progress which will get throttled
        /// </summary>
        public static IDisposableProgress<T> CreateForUi(TimeSpan sampleTimeSpan, Action<T> handler, IScheduler scheduler) {
            var uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

            var progress     = new ObservableProgress<T> ( new Subject<T> () );
            var subscription = progress.Sample( sampleTimeSpan, scheduler ).ObserveOn( uiContext ).Subscribe( handler );
            return new ObservableProgressWithSubscription( progress, subscription );
        }

        public static IDisposableProgress<T> CreateForUi(Action<T> handler) {
            // The default sampling period is 100 ms.
            return CreateForUi( TimeSpan.FromMilliseconds( 100 ), handler );
        }

        public static IDisposableProgress<T> CreateForUi(Action<T> handler, IScheduler scheduler) {
            return CreateForUi( TimeSpan.FromMilliseconds( 100 ), handler, scheduler );
        }

        #region IDisposable

        public void Dispose() {
            // OnCompleted runs before Dispose so subscribers see completion. Reports made after
            // this are not delivered.
            _subject.OnCompleted();
            (_subject as IDisposable)?.Dispose();
        }

        #endregion

        #region IProgress

        void IProgress<T>.Report(T value) {
            _subject.OnNext( value );
        }

        #endregion

        #region IObservable

        IDisposable IObservable<T>.Subscribe(IObserver<T> observer) {
            return _subject.Subscribe( observer );
        }

        #endregion

        private sealed class ObservableProgressWithSubscription : IDisposableProgress<T> {
            private readonly IDisposableProgress<T> _progress;
            private readonly IDisposable            _subscription;

            public ObservableProgressWithSubscription(ObservableProgress<T> progress, IDisposable subscription) {
                _progress     = progress;
                _subscription = subscription;
            }

            #region IDisposable

            /// <summary>
            /// The subscription is detached first, then the subject is completed, so the handler
            /// receives no completion or trailing value.
            /// </summary>
            public void Dispose() {
                _subscription.Dispose();
                _progress.Dispose();
            }

            #endregion

            #region IProgress

            public void Report(T value) {
                _progress.Report( value );
            }

            #endregion
        }
    }
}
