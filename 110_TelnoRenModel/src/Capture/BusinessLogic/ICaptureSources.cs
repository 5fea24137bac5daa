/*
 * Exposes an observable list of capture sources; CloseHardwareExecutor defaults to doing nothing.
 */
using System;
using DynamicData;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.BusinessLogic;

public interface ICaptureSources : IDisposable
{
	IObservableList<ICaptureModelSource> Sources { get; }

	void CloseHardwareExecutor()
	{
	}
}
