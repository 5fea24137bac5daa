using System;
using System.Globalization;

namespace TelnoRen.Services.Logging
{
    /// <summary>
    /// The composite-format calls of the older logger interface (log4net style): the message is
    /// built with string.Format when arguments are given; without arguments the text is logged as
    /// it is, so braces in it (an exception text, say) do no harm.
    /// </summary>
    public static class ISCLoggerFormatExtensions
    {
        public static void DebugFormat(this ISCLogger logger, string format, params object[] args)
        {
            logger.Debug(Format(format, args));
        }

        public static void InfoFormat(this ISCLogger logger, string format, params object[] args)
        {
            logger.Info(Format(format, args));
        }

        public static void WarnFormat(this ISCLogger logger, string format, params object[] args)
        {
            logger.Warn(Format(format, args));
        }

        public static void ErrorFormat(this ISCLogger logger, string format, params object[] args)
        {
            logger.Error(Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
