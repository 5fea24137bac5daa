/*
 * Exception for a process that ended with a failing exit code. It carries the exit code, the start
 * details and the standard error lines collected while the process ran. The message is the last
 * non-blank error line, and the joined error text is built lazily from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;

namespace TelnoRen.Utilities.ProcessHelpers.RxProcessExtensions
{
    [Serializable]
    public class ProcessErrorException : Exception
    {
        private List<string> _stdErr;
        private Lazy<string> _stdErrFormatted;

        /// <summary>
        /// The message is the last line that is not null or whitespace: for lines ["warn", "fatal",
        /// ""] it is "fatal". When no such line exists, the message argument is null.
        /// </summary>
        public ProcessErrorException([CanBeNull] System.Diagnostics.Process process,int exitCode, [NotNull] List<string> stdErr) : base(stdErr.LastOrDefault(v=>!string.IsNullOrWhiteSpace(v)!))
        {
            StdErr = stdErr ?? throw new ArgumentNullException(nameof(stdErr));
            ExitCode = exitCode;
            FileName = process?.StartInfo.FileName ?? throw new ArgumentNullException(nameof(process));
            Arguments = process.StartInfo.Arguments;
            WorkingDirectory = process.StartInfo.WorkingDirectory;

            this.AddVar(()=>StdErrFormatted);
            this.AddVar(()=>ExitCode);
            this.AddVar(()=>FileName);
            this.AddVar(()=>Arguments);
            this.AddVar(()=>WorkingDirectory);
        }

        /// <summary>
        /// Used when the caller supplies the message; the error list starts empty, so
        /// StdErrFormatted is an empty string.
        /// </summary>
        public ProcessErrorException(string message, System.Diagnostics.Process process,int exitCode) :base(message)
        {
            StdErr = new List<string>();
            ExitCode = exitCode;
            FileName = process?.StartInfo.FileName ?? throw new ArgumentNullException(nameof(process));
            Arguments = process.StartInfo.Arguments;
            WorkingDirectory = process.StartInfo.WorkingDirectory;

            this.AddVar(()=>StdErrFormatted);
            this.AddVar(()=>ExitCode);
            this.AddVar(()=>FileName);
            this.AddVar(()=>Arguments);
            this.AddVar(()=>WorkingDirectory);
        }
        public string Arguments { get; private set; }
        public int ExitCode { get; private set; }
        public string FileName { get; private set; }
        [NotNull]
        public List<string> StdErr
        {
            get => _stdErr;
            // Each assignment replaces the lazy join, so the formatted text always matches the
            // current list. The join runs on the first read of StdErrFormatted, so lines added to
            // the same list before then are included; ["a", "b"] becomes "a\nb".
            private set
            {
                _stdErr = value;
                _stdErrFormatted = new Lazy<string>(() => string.Join("\n",StdErr));
            }
        }
        public string StdErrFormatted => _stdErrFormatted.Value;
        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// The working directory is left out of this text, and each field sits on its own line
        /// under a "Process failed" header.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Process failed\n");
            sb.Append("FileName: ");
            sb.Append(FileName);
            sb.Append("\n");
            sb.Append("Arguments: ");
            sb.Append(Arguments);
            sb.Append("\n");
            sb.Append("Exit code: ");
            sb.Append(ExitCode);
            sb.Append("\n");
            sb.Append("StdErr: ");
            sb.Append(StdErrFormatted);
            sb.Append("\n");
            return sb.ToString();
        }
    }
}
