/*
 * Filters a gap wrapper property stream so subscribers only receive wrappers whose IsLoaded flag
 * is true.
 */
using System.Reactive.Linq;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Analysis.SensorPlate;

public static class SensorPlateLayoutExtensions
{
	public static IObservable<GapWrapper> WhereIsLoaded(this IObservableProperty<GapWrapper> observable)
	{
		return observable.Where(w => w.IsLoaded);
	}
}
