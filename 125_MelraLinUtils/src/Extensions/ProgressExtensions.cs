/*
 * Wraps an IProgress so each report is converted by a function and then forwarded; a null target
 * yields null, so optional progress passes straight through.
 */
using System;

namespace MelraLin.Utils.Extensions
{

    public static class ProgressExtensions
    {
        public static Progress<TOut> CreateTransformProgress<TIn, TOut>(
            this IProgress<TIn> progress,
            Func<TOut, TIn> transformFunc
        )
        {
            // The new Progress posts its callback to the context captured at construction.
            return progress == null ? null : new Progress<TOut>(v => progress.Report(transformFunc(v)));
        }
        public static Progress<T> CreateTransformProgress<T>(
            this IProgress<T> progress,
            Func<T, T> transformFunc
        )
        {
            return progress == null ? null : new Progress<T>(v => progress.Report(transformFunc(v)));
        }
    }

}
