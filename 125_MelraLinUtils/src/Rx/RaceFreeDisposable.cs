using System;
using System.Reactive.Disposables;
using System.Threading;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// This class is based on the contents of this paper:
    ///   http://www.introtorx.com/content/v1.0.10621.0/20_DelayedAndPeriodicScheduling.html#DelayedAndPeriodicScheduling
    ///   http://www.introtorx.com/content/v1.0.10621.0/04_StateManagement.html#SubscriptionStateManagement
    /// </summary>
    public class RaceFreeDisposable : IDisposable {
        #region Readonly & Static Fields

        private readonly Action _disposeClientResources;
        private readonly CompositeDisposable _compositeDisposable;

        #endregion

        #region  Constructors

        //
        // The dispose callback that takes care of disposing of the protected resource is mandatory
        //
        public RaceFreeDisposable(Action disposeClientResources) {
            if ( disposeClientResources == null )
                throw new ArgumentNullException( nameof( disposeClientResources ) );

            _disposeClientResources = disposeClientResources;
        }

        public RaceFreeDisposable(CompositeDisposable compositeDisposable) {
            if ( compositeDisposable == null )
                throw new ArgumentNullException( nameof( compositeDisposable ) );

            _compositeDisposable    = compositeDisposable;
            _disposeClientResources = HandleDisposeBySubclasses;
        }

        public RaceFreeDisposable(CompositeDisposable compositeDisposable, Action disposeClientResources) {
            if ( compositeDisposable == null )
                throw new ArgumentNullException( nameof( compositeDisposable ) );
            if ( disposeClientResources == null )
                throw new ArgumentNullException( nameof( disposeClientResources ) );

            _compositeDisposable    = compositeDisposable;
            _disposeClientResources = disposeClientResources;
        }

        /// <summary>
        /// this constructor is intended for subclasses who want to use the HandleDisposeBySubclasses() method to implement
        /// the disposing logic. In this case, they don't need to supply a callback.
        /// </summary>
        protected RaceFreeDisposable() {
            _disposeClientResources = HandleDisposeBySubclasses;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The flag makes the cleanup run at most once, even if Dispose and the last ExitClientCall
        /// race to get here.
        /// </summary>
        private void DisposeClientResources() {
            if ( _disposeClientResources == null && _compositeDisposable == null )
                return;

            if ( Interlocked.CompareExchange( ref _disposedClientResources, 1, 0 ) == 0 )
                // using CompareAndSwap semantics, this method body gets executed at most once
            {
                // The composite is disposed before the callback runs. For the composite-only
                // constructor, the callback is HandleDisposeBySubclasses.
                _compositeDisposable?.Dispose();
                _disposeClientResources?.Invoke();
            }
        }

        #endregion

        #region Disposal Control & Tracking

        /// <summary>
        /// Each of these is 0 or 1, except the call counter. All reads go through Interlocked so
        /// that they see the latest value across threads.
        /// </summary>
        private int _everEnteredDispose; // set on the first call to Dispose()
        private int _disposedClientResources; // set by the call to DisposeClientResources() implementation
        private int _deferredDisposalScheduled; // !!! scaffolding
        private int _numOfClientCallsExecuting; // updates to this field are synchronized with atomic Increments/Decrements

        #endregion

        #region Private Functions

        /// <summary>
        /// The resource is disposed first, and the scheduled flag is cleared afterwards. A caller
        /// that sees the flag still set can only reach the once-only guard.
        /// </summary>
        private void CompleteDeferredScheduledDisposal() {
            DisposeClientResources();
            Interlocked.Exchange( ref _deferredDisposalScheduled, 0 );
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Only the first Dispose does any work. If calls are in flight, disposal is deferred to
        /// the last ExitClientCall.
        /// </summary>
        public void Dispose() {
            if ( Interlocked.CompareExchange( ref _everEnteredDispose, 1, 0 ) == 1 ) // set if dispose called for the 1-st time
                return;

            if ( Interlocked.CompareExchange( ref _numOfClientCallsExecuting, 0, 0 ) > 0 ) {
                // Set the flag before re-checking the counter. A client that exits between the
                // first check and this store would otherwise miss the flag, and disposal would
                // never happen.
                Interlocked.Exchange( ref _deferredDisposalScheduled, 1 ); // required for tracking

                // The counter may have dropped to zero while the flag was being set, so finish
                // here. The once-only guard absorbs a parallel finish from ExitClientCall.
                if ( Interlocked.CompareExchange( ref _numOfClientCallsExecuting, 0, 0 ) == 0 )
                    CompleteDeferredScheduledDisposal();
            } else
                DisposeClientResources();
        }

        #endregion

        #region Client Call Guard Support

        //
        // IMPORTANT NOTE: this method is most useful when the clients are Task<T> based
        // if the underlying platform uses native OS resources (including work items, timers,etc), it could be best to exit early
        // and fail the client request (or post an array of such requests) and start the task again
        // on the subsequent successful conversion (explained higher)
        //

        public bool TryEnterClientCall() {
            // Increment before checking the dispose flag. A concurrent Dispose then either sees
            // this call and defers, or this call sees the flag and backs out.
            Interlocked.Increment( ref _numOfClientCallsExecuting );

            if ( Interlocked.CompareExchange( ref _everEnteredDispose, 0, 0 ) == 1 ) {
                // Backing out goes through ExitClientCall, so a deferral triggered by this
                // short-lived increment still completes.
                ExitClientCall();
                return false;
            }

            return true;
        }

        // this is best terminated inside try{}finally{}

        public void ExitClientCall() {
            Interlocked.Decrement( ref _numOfClientCallsExecuting );

            // The last exiting client finishes a deferred disposal. More than one thread may get
            // here, and DisposeClientResources runs its body once.
            if ( Interlocked.CompareExchange( ref _deferredDisposalScheduled, 0, 0 ) == 1 && Interlocked.CompareExchange( ref _numOfClientCallsExecuting, 0, 0 ) == 0 )
                CompleteDeferredScheduledDisposal();
        }

        //
        // convenience version with the scoping of using
        //
        public IDisposable Use() {
            if ( !TryEnterClientCall() )
                throw new InvalidOperationException( "Accessing a potentially disposed resource" );

            // Disposing the returned scope calls ExitClientCall once per scope.
            return new DisposableAction( ExitClientCall );
        }

        public bool TryUse(out IDisposable useScope) {
            useScope = null;

            if ( !TryEnterClientCall() ) return false;
            useScope = new DisposableAction( ExitClientCall );
            return true;
        }

        #endregion

        #region Tracking

        /// <summary>
        /// The reads are not atomic as a group, so the tuple is a rough snapshot for diagnostics
        /// only.
        /// </summary>
        public (int everEnteredDispose, int disposedClientResources, int numberOfClientCallsExecuting) DebugDumpState() {
            return (_everEnteredDispose, _disposedClientResources, _numOfClientCallsExecuting);
        }

        public bool EverEnteredDispose => _everEnteredDispose != 0;
        public bool DisposedClientResources => _disposedClientResources != 0;

        protected virtual void HandleDisposeBySubclasses() { }

        /// <summary>
        /// Claims the once-only cleanup flag, so later disposal never runs the cleanup. Throws if
        /// cleanup already ran or tracking already stopped.
        /// </summary>
        public void StopTracking() {
            if ( Interlocked.CompareExchange( ref _disposedClientResources, 1, 0 ) == 1 )
                throw new InvalidOperationException( "Cannot stop tracking this resource as it is already disposed" );
        }

        #endregion Tracking
    }
}
