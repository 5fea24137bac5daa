/*
 * Guards one disposable resource with the client-call counting of RaceFreeDisposable. Usage scopes
 * enter a client call when created and exit it when disposed, so disposing the guard is deferred
 * until the last call exits. The constructor chosen decides the cleanup: the resource itself, a
 * given callback, or the composite followed by the resource.
 */
using System;
using System.Reactive.Disposables;

namespace MelraLin.Utils.Rx
{
    /// <summary>
    /// This class is based on the contents of this paper:
    ///   http://www.introtorx.com/content/v1.0.10621.0/20_DelayedAndPeriodicScheduling.html#DelayedAndPeriodicScheduling
    ///   http://www.introtorx.com/content/v1.0.10621.0/04_StateManagement.html#SubscriptionStateManagement
    /// </summary>
    public class RaceFreeDisposableTyped<TProtectedResource> : RaceFreeDisposable where TProtectedResource : class,IDisposable
    {
        #region Resource Handling

        private readonly TProtectedResource _resource;

        #endregion

        #region  Constructors

        /// <summary>
        /// The base's protected constructor binds cleanup to HandleDisposeBySubclasses, so
        /// disposing this guard disposes the resource.
        /// </summary>
        public RaceFreeDisposableTyped(TProtectedResource resource) {
            if ( resource == null )
                throw new ArgumentNullException( "resource" );
            _resource = resource;
        }
        /// <summary>
        /// Here cleanup is only the given callback, and this class does not dispose the resource
        /// unless the callback does so.
        /// </summary>
        public RaceFreeDisposableTyped(TProtectedResource resource, Action disposeClientResources) : base( disposeClientResources ) {
            if ( resource == null )
                throw new ArgumentNullException( "resource" );
            _resource = resource;
        }

        public RaceFreeDisposableTyped(TProtectedResource resource, CompositeDisposable compositeDisposable) : base( compositeDisposable ) {
            if ( resource == null )
                throw new ArgumentNullException( "resource" );
            _resource = resource;
        }

        #endregion

        #region Public Functions

        public ResourceUsageScope<TProtectedResource> UseTyped() {
            // The scope enters the call itself and throws InvalidOperationException once Dispose
            // has begun.
            return new ResourceUsageScope<TProtectedResource>( this, _resource, true );
        }

        public ResourceUsageScope<TProtectedResource> TryUseTyped() {
            // The call is entered here so that failure can return null, and the scope is told not
            // to enter a second time.
            if ( !TryEnterClientCall() )
                return null;

            return new ResourceUsageScope<TProtectedResource>( this, _resource, false );
        }

        #endregion

        #region Proxying Support

        protected override void HandleDisposeBySubclasses() {
            _resource.Dispose();
        }

        #endregion

        #region Introspection

        [Obsolete( "When clients retrieve and use a resource using this method, the resource can be disposed of while the clients are using it. If possible, use Use-methods" +
                   " instead. When not using Use-methods and using GetResourceUnsafe(), call TryEnterClientCall() before GetResourceUnsafe(), then call ExitClientCall() when you are" +
                   " done" )]
        public TProtectedResource GetResourceUnsafe() {
            if ( DisposedClientResources )
                throw new ObjectDisposedException( "The underlying resource was disposed" );

            return _resource;
        }

        #endregion

        #region Tracking

        public TProtectedResource StopTrackingTyped() {
            // The resource is read first, so an already disposed resource throws
            // ObjectDisposedException. StopTracking then sets the disposed flag, so a later
            // Dispose skips cleanup.
            var result = GetResourceUnsafe();
            StopTracking();

            return result;
        }

        #endregion
    }
}
