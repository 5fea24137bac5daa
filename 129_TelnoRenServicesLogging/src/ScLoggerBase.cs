/*
 * Builds log-line prefixes from caller details: it takes the bare file name from a caller path and
 * joins it with the method name, an optional line number and the message. Each AddPrefix overload
 * shapes the same pattern for a different kind of message. The compiled regex is built once per
 * instance and shared by every overload.
 */
using System;

namespace TelnoRen.Services.Logging
{
    using System.Text.RegularExpressions;

    public class ScLoggerBase
    {
        private readonly Regex _fileNameRegex;
        
        protected ScLoggerBase()
        {
            // Splits a backslash-separated path into folder, file and extension; paths using only
            // forward slashes do not match.
            _fileNameRegex = new Regex(@"(?<Path>^.+\\)(?<File>[^\\]+)\.(?<Extension>\w+)$", RegexOptions.Compiled);
        }
        
        protected string AddPrefix(string message, string methodName, string callerFilePath)
        {
            var fileName = GetFileNameFromFilePath(callerFilePath);
            
            // Only the exact text ".ctor()" drops the method part, giving for example "Foo():
            // started".
            if (methodName == ".ctor()") return fileName + "(): " + message;
            
            return fileName + "." + methodName + "(): " + message;
        }
        
        protected string AddPrefix(FormattableString message, string methodName, string callerFilePath)
        {
            // With no caller details, the message is formatted with the current culture and
            // returned without a prefix.
            if (methodName == null && callerFilePath == null) return message.ToString();
            
            var fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;

            if (methodName == ".ctor" || methodName == null)
            {
                // A null fileName concatenates as empty, so a null path with method ".ctor" yields
                // "(): text".
                return fileName + "(): " + message;
            }

            return fileName + "." + methodName + "(): " + message;
        }
        
        protected string AddPrefix(string methodName, string callerFilePath)
        {
            var fileName = GetFileNameFromFilePath(callerFilePath);
            
            if (methodName == ".ctor()")
            {
                return fileName + "():";
            }

            return fileName + "." + methodName + "():";
        }

        protected string AddPrefix(
            StringIfNotFormattableStringAdapter message,
            string methodName,
            string callerFilePath,
            int lineNumber)
        {
            var fileName = GetFileNameFromFilePath(callerFilePath);
            return $"{fileName}:L{lineNumber}.{methodName}(): {message.String}";
        }
        
        protected string AddPrefix(
            FormattableString message,
            string methodName,
            string callerFilePath,
            int lineNumber)
        {
            var fileName = GetFileNameFromFilePath(callerFilePath);
            // The arguments are formatted with the current culture.
            return $"{fileName}:L{lineNumber}.{methodName}(): {string.Format(message.Format, message.GetArguments())}";
        }

        protected string AddPrefix(StringIfNotFormattableStringAdapter message, string methodName, string callerFilePath)
        {
            if (methodName == null && callerFilePath == null) return message.ToString();

            var fileName = callerFilePath != null ? GetFileNameFromFilePath(callerFilePath) : null;

            if (methodName == ".ctor" || methodName == null)
            {
                return fileName + $"(): " + message.String;
            }

            return fileName + $".{methodName}(): " + message.String;
        }

        private string GetFileNameFromFilePath(string callerFilePath)
        {
            // Split also returns the named group captures in group order, so "C:\src\Foo.cs" gives
            // "", "C:\src\", "Foo", "cs", "" and index 2 is "Foo". A path that does not match
            // comes back as one element, so the result is empty.
            var matches = _fileNameRegex.Split(callerFilePath);
            if (matches.Length >= 2)
            {
                return matches[2];
            }

            return String.Empty;
        }
    }
}
