using System;
using System.Threading;

namespace MelraLin.Utils
{
    /// <summary>
    /// A Random for each thread, seeded from a shared generator, so concurrent callers never share
    /// one instance.
    /// </summary>
    public static class ThreadSafeRandom
    {
        private static readonly Random Seeds = new Random();

        private static readonly ThreadLocal<Random> Local = new ThreadLocal<Random>(() =>
        {
            int seed;
            lock (Seeds)
            {
                seed = Seeds.Next();
            }
            return new Random(seed);
        });

        public static Random Random => Local.Value;
    }
}
