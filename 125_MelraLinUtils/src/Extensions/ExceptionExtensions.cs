/*
 * Attaches named values to an exception's Data dictionary and renders exceptions as text. The
 * AddData and AddVar overloads return the same exception, so calls can be chained, for example
 * inside a throw expression. ExceptionToString gives a single flat string. GetExceptionSummary
 * builds four sections, each from a recursive helper that walks InnerException to its end first,
 * so every section lists the innermost exception first and the outermost last.
 */
namespace MelraLin.Utils.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Text;

    public static class ExceptionExtensions
    {
        public static Exception AddData(this Exception exception, IEnumerable<KV> data)
        {
            foreach (KV entry in data)
            {
                // Data.Add throws ArgumentException on a key that is already present, so adding
                // the same name twice, here or through the other overloads, fails.
                exception.Data.Add(entry.Key, entry.Value);
            }
            return exception;
        }

        public static Exception AddData(this Exception exception, params KV[] data)
        {
            foreach (KV entry in data)
            {
                exception.Data.Add(entry.Key, entry.Value);
            }
            return exception;
        }

        public static Exception AddData(this Exception exception, string name, string value)
        {
            exception.Data.Add(name, value);
            return exception;
        }

        public static Exception AddVar<T>(this Exception exception, Expression<Func<T>> variable, string value = null)
        {
            // Only when no value is supplied is the expression tree compiled and run to read the
            // variable's current value; a null result is stored as null rather than as text.
            if (value == null)
            {
                T valueAsObj = variable.Compile().Invoke();
                value = valueAsObj == null ? null : valueAsObj.ToString();
            }
            return exception.AddData(new KV(variable.GetMemberName(), value));
        }

        public static string ExceptionToString(
            this Exception ex,
            Action<StringBuilder> customFieldsFormatterAction)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Output starts as "TypeName: Message". The caller's formatter may then append custom
            // fields, followed by each Data entry, the inner exception's text with an end marker,
            // and finally the stack trace.
            stringBuilder.AppendFormat("{0}: {1}", ex.GetType().Name, ex.Message);
            if (customFieldsFormatterAction != null)
            {
                customFieldsFormatterAction(stringBuilder);
            }
            foreach (DictionaryEntry dictionaryEntry in ex.Data)
            {
                stringBuilder.AppendFormat(" Data[{0}] = {1}", dictionaryEntry.Key, dictionaryEntry.Value);
            }
            if (ex.InnerException != null)
            {
                // Formatting the inner exception uses its ToString, which includes its own message
                // and stack trace.
                stringBuilder.AppendFormat(" ---> {0}", ex.InnerException);
                stringBuilder.AppendFormat(
                    "{0}   --- End of inner exception stack trace ---{0}",
                    Environment.NewLine);
            }
            // StackTrace is null for an exception that was never thrown, and appending null adds
            // nothing.
            stringBuilder.Append(ex.StackTrace);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sections appear in the order classes, messages, data, stack traces, separated by blank
        /// lines. Example: an ArgumentException wrapping an IOException lists System.IO.IOException
        /// above System.ArgumentException.
        /// </summary>
        public static string GetExceptionSummary(this Exception exception)
        {
            StringBuilder exceptionBuilder = new StringBuilder();

            exceptionBuilder.AppendLine("Exception classes:   ");
            exceptionBuilder.Append(exception.GetExceptionTypeStack());
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("Exception messages: ");
            exceptionBuilder.Append(exception.GetExceptionMessageStack());
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("Data:");
            exceptionBuilder.Append(exception.GetExceptionDataStack());
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("");
            exceptionBuilder.AppendLine("Stack Traces:");
            exceptionBuilder.Append(exception.GetExceptionCallStack());
            return exceptionBuilder.ToString();
        }

        private static string GetExceptionCallStack(this Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();
                // Recursing first puts the innermost trace at the top, with a "--- Next Call
                // Stack:" line before the trace of each enclosing exception.
                exceptionMessage.AppendLine(e.InnerException.GetExceptionCallStack());
                exceptionMessage.AppendLine("--- Next Call Stack:");
                exceptionMessage.AppendLine(e.StackTrace);
                return exceptionMessage.ToString();
            }
            return e.StackTrace;
        }

        private static string GetExceptionDataStack(this Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();
                exceptionMessage.AppendLine(e.InnerException.GetExceptionDataStack());
                // The separator appears only between levels, and each entry is written on its own
                // line, indented by three spaces, as "key = value".
                exceptionMessage.AppendLine("--- Next Data Stack:");
                foreach (DictionaryEntry dictionaryEntry in e.Data)
                    exceptionMessage.AppendLine("   " + dictionaryEntry.Key + " = " + dictionaryEntry.Value);
                return exceptionMessage.ToString();
            }
            StringBuilder exceptionMessage1 = new StringBuilder();
            foreach (DictionaryEntry dictionaryEntry in e.Data)
                exceptionMessage1.AppendLine("   " + dictionaryEntry.Key + " = " + dictionaryEntry.Value);
            return exceptionMessage1.ToString();
        }

        public static string GetExceptionMessageStack(this Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();
                exceptionMessage.AppendLine(e.InnerException.GetExceptionMessageStack());
                exceptionMessage.AppendLine("   " + e.Message);
                return exceptionMessage.ToString();
            }
            return "   " + e.Message;
        }

        private static string GetExceptionTypeStack(this Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();
                exceptionMessage.AppendLine(e.InnerException.GetExceptionTypeStack());
                // GetType() is written through Type.ToString, which gives the namespace-qualified
                // name.
                exceptionMessage.AppendLine("   " + e.GetType());
                return exceptionMessage.ToString();
            }
            return "   " + e.GetType();
        }
    }
}
