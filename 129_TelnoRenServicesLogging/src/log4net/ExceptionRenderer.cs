/*
 * Renders an exception and its chain of inner exceptions to text for log4net, writing the type,
 * message, Data entries, source, target site and stack trace of each. RenderObject walks the
 * InnerException chain and tracks the depth. RenderException writes the block for a single
 * exception.
 */
namespace TelnoRen.Services.Logging.log4net
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using global::log4net.ObjectRenderer;
    using global::log4net.Util;

    public class ExceptionRenderer : IObjectRenderer
    {
        public ExceptionRenderer()
        {
        }

        public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
        {
            // log4net formatted-message objects are written as their text rather than treated as
            // exceptions.
            if (obj is SystemStringFormat)
            {
                writer.Write(obj.ToString());
                return;
            }

            // Any other non-exception object leaves ex null, so nothing is written.
            var ex = obj as Exception;
            var level = 0;
            while (ex != null)
            {
                // The AggregateException's own block is not written; each of its inner exceptions
                // is written at the current depth instead, and the walk then continues through
                // InnerException.
                var aggregate = ex as AggregateException;
                if (aggregate != null)
                {
                    // Could be an array or could just be one
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        RenderException(level, inner, writer);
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
                // Demystify rewrites the stack trace into a more readable form; if it throws
                // NotImplementedException, the unmodified exception is used.
                ex = ex.Demystify();
            }
            catch (NotImplementedException)
            {
            }

            // Depth 0 gets the "Exception:" header, while deeper exceptions get a "---" separator
            // and their depth, for example "InnerException(1): ...".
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

            foreach (DictionaryEntry pair in ex.Data)
            {
                writer.WriteLine("Data[{0}] = {1}", pair.Key, pair.Value);
            }

            writer.WriteLine("Source: {0}", ex.Source);
            writer.WriteLine("TargetSite: {0}", ex.TargetSite);
            writer.WriteLine("StackTrace:\n{0}", ex.StackTrace);
        }
    }
}
