using System;
using System.Linq;
using Sentry;
using Sentry.Extensibility;

namespace TelnoRen.Services.Logging
{
    /// <inheritdoc />
    /// <summary>
    ///     Keeps <see cref="T:System.AggregateException" /> out of Sentry.
    ///     This processor allows us to keep aggregate exceptions in our code - to allow us to discover them easier,
    ///     but makes Sentry leave them out - as it is a bit redundant and we don't want it to be duplicated.
    /// </summary>
    public class NoAggregateExceptionSentryEventProcessor : ISentryEventProcessor
    {
        /// <summary>
        /// Only an event with exactly two exceptions is touched, taken as the aggregate plus its
        /// single inner exception; with three or more the aggregate stays so no inner exception is
        /// lost.
        /// </summary>
        public SentryEvent Process(SentryEvent @event)
        {
            if (@event.SentryExceptions.Count() == 2)
            {
                if (@event.SentryExceptions.Any(e => e.Type == typeof(AggregateException).FullName))
                {
                    @event.SentryExceptions = @event.SentryExceptions
                        .Where(e => e.Type != typeof(AggregateException).FullName).ToList();
                }
            }

            // The same event is returned, never null, so no event is ever discarded here.
            return @event;
        }
    }
}
