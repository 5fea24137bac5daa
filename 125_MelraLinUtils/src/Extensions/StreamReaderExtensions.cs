/*
 * Private helpers turning a StreamReader into a lazy sequence of lines and an observable of them,
 * on the given scheduler or, when it is null, the overload without one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace MelraLin.Utils.Extensions
{
    public static class StreamReaderExtensions
    {
        private static IObservable<string> ObserveLines(this StreamReader inputStream, IScheduler scheduler)
        {
            return scheduler == null
                ? ReadLines(inputStream).ToObservable()
                : ReadLines(inputStream).ToObservable(scheduler);
        }

        private static IEnumerable<string> ReadLines(this StreamReader reader)
        {
            // The reader is never disposed here; whoever created it must close it.
            while (!reader.EndOfStream)
            {
                yield return reader.ReadLine();
            }
        }
    }
}
