/*
 * Represents one client's use of a resource guarded by RaceFreeDisposableTyped. While the scope is
 * alive the guard counts a call in progress. Disposing the scope exits that call once and makes
 * Resource throw afterwards.
 */
using System;

namespace MelraLin.Utils.Rx
{
    /// <summary>
    /// Check SafeProtectedResource for example usage
    /// </summary>
    public class ResourceUsageScope<TProtectedResource> : IDisposable where TProtectedResource : class, IDisposable
    {
        #region Readonly & Static Fields

        private readonly RaceFreeDisposableTyped<TProtectedResource> _raceFreeDisposable;
        private readonly TProtectedResource _resource;

        #endregion

        #region Raw data: not for direct use by clients unless they understand what they are doing.

        private bool _isDisposed;

        #endregion

        #region Public Properties

        public TProtectedResource Resource {
            get {
                if ( _isDisposed )
                    throw new InvalidOperationException( "This usage scope was disposed" );

                return _resource;
            }
        }

        #endregion

        #region  Constructors

        /// <summary>
        /// With enterClientCall false, the caller must already have entered the client call, as
        /// TryUseTyped does; otherwise Dispose would exit a call that was never entered.
        /// </summary>
        public ResourceUsageScope(RaceFreeDisposableTyped<TProtectedResource> raceFreeDisposable, TProtectedResource resource, bool enterClientCall) {
            if ( raceFreeDisposable == null )
                throw new ArgumentNullException( "raceFreeDisposable" );
            if ( resource == null )
                throw new ArgumentNullException( "resource" );

            _raceFreeDisposable = raceFreeDisposable;
            _resource           = resource;

            // A failed TryEnterClientCall has already undone its own increment, so throwing here
            // leaves the count balanced.
            if ( enterClientCall && !_raceFreeDisposable.TryEnterClientCall() )
                throw new InvalidOperationException( "Accessing a potentially disposed resource" );
        }

        #endregion

        #region IDisposable

        public void Dispose() {
            if ( _isDisposed )
                return;

            _isDisposed = true;

            _raceFreeDisposable.ExitClientCall();
        }

        #endregion
    }
}
