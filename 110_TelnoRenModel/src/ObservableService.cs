/*
 * Exposes an observable sequence through IObservableService. A null observable throws
 * ArgumentNullException at construction.
 */
using System;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model
{
	public class ObservableService<TObservableType> : IObservableService<TObservableType>
	{
		public ObservableService(IObservable<TObservableType> observable)
		{
			Observable = observable ?? throw new ArgumentNullException();
		}

		public IObservable<TObservableType> Observable { get; }
	}
}
