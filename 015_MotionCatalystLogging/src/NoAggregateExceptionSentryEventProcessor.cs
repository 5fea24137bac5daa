/*
 * A Sentry event processor that drops the AggregateException entry when an event holds exactly two
 * exceptions and one of them is that wrapper. It returns every event and never discards one.
 */
using System;
using System.Linq;
using Sentry;
using Sentry.Extensibility;

namespace MotionCatalyst.Logging
{
    public sealed class NoAggregateExceptionSentryEventProcessor : ISentryEventProcessor
    {
        /*
         * * * * * * * * * * * * * * * * * * * *
         *
         * Public Methods
         *
         * * * * * * * * * * * * * * * * * * * *
         */
        
        public SentryEvent? Process(SentryEvent @event)
        {
            // When the exception list is null, the count is null rather than 2, so the event
            // passes through untouched.
            if (@event.SentryExceptions?.Count() == 2)
            {
                if (@event.SentryExceptions.Any(e => e.Type == typeof(AggregateException).FullName))
                {
                    // If both entries are AggregateException, both are filtered out and the list
                    // ends up empty.
                    @event.SentryExceptions = @event.SentryExceptions.Where(e => e.Type != typeof(AggregateException).FullName).ToList();
                }
            }

            return @event;
        }
    }
}
