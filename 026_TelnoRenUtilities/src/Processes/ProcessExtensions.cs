/*
 * Starts processes. StartSafe turns a null result from Process.Start into a ProcessStartException
 * whose Data holds the file name, arguments and working directory, while the string overload
 * launches through the shell without that check.
 */
using System;
using System.Diagnostics;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities.Processes;

public static class ProcessExtensions
{
	public static Process StartSafe(this ProcessStartInfo startInfo)
	{
		var process = Process.Start(startInfo);
		return process ?? throw new ProcessStartException(startInfo);
	}

	/// <summary>
	/// Shell execution lets fileName name a document or URL as well as an executable.
	/// </summary>
	public static Process Start(this string fileName, string arguments = "")
	{
		return Process.Start(
			new ProcessStartInfo
			{
				FileName = fileName,
				Arguments = arguments,
				UseShellExecute = true
			});
	}
}

internal sealed class ProcessStartException : Exception
{
	public ProcessStartException(ProcessStartInfo startInfo) : base("Unable to start process")
	{
		this.AddData(startInfo.FileName, nameof(startInfo.FileName));
		this.AddData(startInfo.Arguments, nameof(startInfo.Arguments));
		this.AddData(startInfo.WorkingDirectory, nameof(startInfo.WorkingDirectory));
	}
}
