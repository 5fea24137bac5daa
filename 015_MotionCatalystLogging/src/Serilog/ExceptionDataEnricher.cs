using System;
using System.Text;
using Serilog.Core;
using Serilog.Events;

namespace MotionCatalyst.Logging.Serilog
{
    /// <summary>
    /// Serilog log event enricher to capture Exception.Data dictionary items, which otherwise will not be logged.
    /// </summary>
    public sealed class ExceptionDataEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Copies Exception.Data entries into separate properties and into one text block for
        /// output templates.
        /// </summary>
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var data = logEvent.Exception?.Data;
            var dataContent = new StringBuilder();

            if (data != null && data.Count > 0)
            {
                foreach (var key in data.Keys)
                {
                    // Null keys are skipped because they cannot form a property name.
                    if (key == null) continue;

                    var value = data[key];
                    // Property creation can throw for an odd key or value; the entry still goes
                    // into the text block.
                    try
                    {
                        var property = propertyFactory.CreateProperty($"ExceptionData_{key}", value);
                        // AddPropertyIfAbsent keeps the first value when two keys render to the
                        // same name.
                        logEvent.AddPropertyIfAbsent(property);
                    }
                    catch
                    {
                        // If property creation fails, continue with exception data text
                    }

                    dataContent.Append($"\n  {key}: {value ?? "<null>"}");
                }
            }

            // Always add the ExceptionData property for console output, even when empty
            var exData = propertyFactory.CreateProperty("ExceptionData", dataContent.ToString());
            // Added even when empty, so templates that use {ExceptionData} never show the raw
            // placeholder.
            logEvent.AddPropertyIfAbsent(exData);
        }
    }
}
