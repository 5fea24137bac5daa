using log4net.Core;
using log4net.Layout.Pattern;

namespace MotionCatalyst.Logging.log4net;

/// <summary>
/// Custom pattern converter for Log4Net that renders exception data entries.
/// Outputs each data key-value pair as "Data[Key]=Value" format on separate lines.
/// </summary>
public sealed class ExceptionDataPatternConverter : PatternLayoutConverter
{
  protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
  {
    // Events without an exception produce no output.
    if (loggingEvent.ExceptionObject is null)
    {
      return;
    }

    var exceptionData = loggingEvent.ExceptionObject.Data;
    foreach (var key in exceptionData.Keys)
    {
      // Keys come out in the dictionary's own enumeration order; a null value renders as empty
      // text.
      writer.Write("Data[{0}]={1}" + Environment.NewLine, key, exceptionData[key]);
    }
  }
}
