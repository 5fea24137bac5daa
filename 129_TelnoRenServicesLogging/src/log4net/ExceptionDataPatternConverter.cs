using log4net.Core;
using log4net.Layout.Pattern;

namespace TelnoRen.Services.Logging.log4net
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes one "Data[key]=value" line per entry in the logged exception's Data dictionary.
    /// </summary>
    public sealed class ExceptionDataPatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            if (loggingEvent.ExceptionObject == null)
            {
                // there is no point in going any further if we don't have an exception but somehow ended up here
                return;
            }

            var dictionary = loggingEvent.ExceptionObject.Data;

            foreach (var key in dictionary.Keys)
            {
                // Keys appear in the dictionary's own order, each on its own line.
                writer.Write("Data[{0}]={1}" + Environment.NewLine, key, dictionary[key]);
            }
        }
    }
}
