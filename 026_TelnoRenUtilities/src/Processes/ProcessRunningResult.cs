using System.Diagnostics;

namespace TelnoRen.Utilities.Processes;

/// <summary>
/// Whether a process was found running, and the process found (null when none was found or when
/// the finder does not hand it on).
/// </summary>
public sealed class ProcessRunningResult
{
	public ProcessRunningResult(bool isRunning, Process process = null)
	{
		IsRunning = isRunning;
		Process = process;
	}

	public bool IsRunning { get; }

	public Process Process { get; }
}
