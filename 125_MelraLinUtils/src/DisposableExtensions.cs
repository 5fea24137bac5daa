using System;
using System.Reactive.Disposables;

namespace MelraLin.Utils
{
    /// <summary>
    /// Utility extension methods for <see cref="IDisposable"/> class.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Add the <param name="disposable"/> object to the <param name="cd"/> and return the disposable itself
        /// to apply the method chain.
        /// </summary>
        /// <typeparam name="T">Disposable type</typeparam>
        /// <param name="disposable">disposable</param>
        /// <param name="cd">disposable collection</param>
        /// <returns></returns>
        public static T AddTo<T>(this T disposable, CompositeDisposable cd)
            where T : IDisposable
        {
            // Returns the same instance, so creation and registration can be written in one
            // expression.
            cd.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Add the <param name="disposable"/> object to the <param name="cd"/> and return the disposable itself
        /// to apply the method chain.
        /// </summary>
        /// <typeparam name="T">Disposable type</typeparam>
        /// <param name="cd">disposable collection</param>
        /// <param name="disposable">disposable</param>
        /// <returns></returns>
        public static T Add<T>(this CompositeDisposable cd, T disposable)
            where T : IDisposable
        {
            // Same as AddTo with the receiver reversed, so the collection can lead the chain.
            cd.Add(disposable);
            return disposable;
        }
    }
}
