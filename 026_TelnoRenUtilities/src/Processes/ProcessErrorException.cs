/*
 * Describes a failed external process run by capturing the exit code, the process's file name,
 * arguments and working directory, and the collected standard error lines. It exposes these as
 * properties, copies them into Exception.Data, and prints them in ToString. The first constructor
 * uses the last non-blank stderr line as the message; the second takes an explicit message and
 * starts with empty stderr.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities.Processes;

[Serializable]
public class ProcessErrorException : Exception
{
	private List<string> _stdErr;
	private Lazy<string> _stdErrFormatted;

	public ProcessErrorException(Process process, int exitCode, List<string> stdErr) : base(
		stdErr.LastOrDefault(v => !string.IsNullOrWhiteSpace(v)))
	{
		// StdErr must be assigned before the AddData calls, because its setter creates the lazy
		// value that StdErrFormatted reads.
		StdErr = stdErr ?? throw new ArgumentNullException(nameof(stdErr));
		ExitCode = exitCode;
		FileName = process?.StartInfo.FileName;
		Arguments = process.StartInfo.Arguments;
		WorkingDirectory = process.StartInfo.WorkingDirectory;
		this.AddData(StdErrFormatted, nameof(StdErrFormatted));
		this.AddData(ExitCode, nameof(ExitCode));
		this.AddData(FileName, nameof(FileName));
		this.AddData(Arguments, nameof(Arguments));
		this.AddData(WorkingDirectory, nameof(WorkingDirectory));
	}

	public ProcessErrorException(string message, Process process, int exitCode) : base(message)
	{
		StdErr = new List<string>();
		ExitCode = exitCode;
		FileName = process?.StartInfo.FileName ?? throw new ArgumentNullException(nameof(process));
		Arguments = process.StartInfo.Arguments;
		WorkingDirectory = process.StartInfo.WorkingDirectory;
		this.AddData(StdErrFormatted, nameof(StdErrFormatted));
		this.AddData(ExitCode, nameof(ExitCode));
		this.AddData(FileName, nameof(FileName));
		this.AddData(Arguments, nameof(Arguments));
		this.AddData(WorkingDirectory, nameof(WorkingDirectory));
	}

	public string Arguments { get; private set; }

	public int ExitCode { get; private set; }

	public string FileName { get; private set; }

	public List<string> StdErr
	{
		get => _stdErr;
		private set
		{
			_stdErr = value;
			// Recreated on every assignment, so a new list gets its own newline-joined text, which
			// is built on first read.
			_stdErrFormatted = new Lazy<string>(() => string.Join("\n", StdErr));
		}
	}

	public string StdErrFormatted => _stdErrFormatted.Value;

	public string WorkingDirectory { get; private set; }

	/// <summary>
	/// Produces a multi-line report; WorkingDirectory is kept in Data but not printed here.
	/// </summary>
	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();
		sb.Append("Process failed\n");
		sb.Append("FileName: ");
		sb.Append(FileName);
		sb.Append('\n');
		sb.Append("Arguments: ");
		sb.Append(Arguments);
		sb.Append('\n');
		sb.Append("Exit code: ");
		sb.Append(ExitCode);
		sb.Append('\n');
		sb.Append("StdErr: ");
		sb.Append(StdErrFormatted);
		sb.Append('\n');
		return sb.ToString();
	}
}
