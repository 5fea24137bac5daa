/*
 * A live input that can be started, where each start call returns an IDisposable handle.
 */
using System;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisLiveSource
{
	IDisposable Start();

	IDisposable TryStart();
}
