using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using Serilog.Core;
using Serilog.Events;

namespace MotionCatalyst.Logging.Serilog
{
    /// <summary>
    /// Enrich log events with an upper-case log level indicator e.g. "DEBUG","INFO","WARN","ERROR","FATAL"
    /// </summary>
    public sealed class LevelShortEnricher : ILogEventEnricher
    {
        // Pre-allocated FrozenDictionary for optimal read performance
        private static readonly FrozenDictionary<LogEventLevel, LogEventProperty> CachedProperties =
            FrozenDictionary.ToFrozenDictionary(new Dictionary<LogEventLevel, LogEventProperty>
            {
                [LogEventLevel.Verbose] = new LogEventProperty("LevelShort", new ScalarValue("TRACE")),
                [LogEventLevel.Debug] = new LogEventProperty("LevelShort", new ScalarValue("DEBUG")),
                [LogEventLevel.Information] = new LogEventProperty("LevelShort", new ScalarValue("INFO")),
                [LogEventLevel.Warning] = new LogEventProperty("LevelShort", new ScalarValue("WARN")),
                [LogEventLevel.Error] = new LogEventProperty("LevelShort", new ScalarValue("ERROR")),
                [LogEventLevel.Fatal] = new LogEventProperty("LevelShort", new ScalarValue("FATAL"))
            });

        /// <summary>
        /// Adds LevelShort with "INFO" and "WARN" rather than Serilog's full names; Verbose maps to
        /// "TRACE".
        /// </summary>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Try to get cached property first (zero allocation for known levels)
            if (!CachedProperties.TryGetValue(logEvent.Level, out var cachedProperty))
            {
                // Fallback to dynamic creation for unknown levels
                cachedProperty = new LogEventProperty("LevelShort", new ScalarValue(logEvent.Level.ToString().ToUpperInvariant()));
            }

            // An existing LevelShort property on the event wins.
            logEvent.AddPropertyIfAbsent(cachedProperty);
        }
    }
}
