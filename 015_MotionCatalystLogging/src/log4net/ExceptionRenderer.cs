/*
 * Writes an exception and its chain of inner exceptions as plain text for log4net. RenderObject
 * walks the InnerException links, counting depth from 0. For each exception it calls
 * RenderException, which prints the type, message, Data entries, source, target site and stack
 * trace.
 */
using System.Collections;
using System.Diagnostics;
using System.Text;
using log4net.ObjectRenderer;
using log4net.Util;

namespace MotionCatalyst.Logging.log4net;

/// <summary>
/// Renders exceptions with detailed information for Log4Net appenders.
/// Handles aggregate exceptions and attempts to demystify exception stacks.
/// </summary>
public class ExceptionRenderer : IObjectRenderer
{
  public ExceptionRenderer()
  {
  }
  
  public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
  {
    // Such values are written as their formatted text rather than rendered as exceptions.
    if (obj is SystemStringFormat)
    {
      writer.Write(obj.ToString());
      // finish
      return;
    }
    Exception? ex = obj as Exception;
    int level = 0;
    // Non-exception objects leave ex null and write nothing.
    while (ex != null)
    {
      // The aggregate itself is not printed; each of its inner exceptions is printed at the
      // current level.
      if (ex is AggregateException aggregateException)
      {
        foreach (Exception innerEx in aggregateException.InnerExceptions)
        {
          RenderException(level, innerEx, writer);
        }
      }
      else
      {
        RenderException(level, ex, writer);
      }
      ex = ex.InnerException;
      level++;
    }
  }

  private void RenderException(int level, Exception ex, TextWriter writer)
  {
    try
    {
      // If this throws, the exception is rendered as it was given.
      ex = ex.Demystify();
    }
    catch (NotImplementedException)
    {
    }
    catch (Exception)
    {
      //We are not worried about errors thrown for reflecting problems.
    }
    
    // Level 0 gets the top header; deeper levels are set off by "---" and show their depth.
    if (level == 0)
    {
      writer.WriteLine("Exception: {0}", ex.GetType().FullName);
    }
    else
    {
      writer.WriteLine("---");
      writer.WriteLine("InnerException({0}): {1}", level, ex.GetType().FullName);
    }
    writer.WriteLine("Message: {0}", ex.Message);
    // Add Exception.Data dictionary entries if any
    if (ex.Data.Count > 0)
    {
      var dataBuilder = new StringBuilder();
      foreach (DictionaryEntry entry in ex.Data)
      {
        dataBuilder.AppendLine($"Data[{entry.Key}] = {entry.Value}");
      }
      writer.Write(dataBuilder.ToString());
    }
    writer.WriteLine("Source: {0}", ex.Source);
    writer.WriteLine("TargetSite: {0}", ex.TargetSite);
    writer.WriteLine("StackTrace:\n{0}", ex.StackTrace);
  }
}
