/*
 * Holds a live list of warning texts and whether they can be dismissed.
 */
using System;
using DynamicData;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryWarningsStack: IDisposable
{
	IObservableList<string> Warnings { get; }

	IObservable<bool> CanDismiss { get; }
}
