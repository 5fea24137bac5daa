/*
 * Passes a DynamicData change-set stream through unchanged and, as a side effect in Do, invokes
 * the callback with the current item and key for each Add or Update change. Callbacks run only
 * while the stream returned by Run is subscribed, once per subscription.
 */
using DynamicData;
using System;
using System.Reactive.Linq;

namespace TelnoRen.Model.Analysis
{
	internal sealed class OnBeingAdded<TObject, TKey>
	{
		private readonly Action<TObject, TKey> _callback;
		private readonly IObservable<IChangeSet<TObject, TKey>> _source;

		public OnBeingAdded( IObservable<IChangeSet<TObject, TKey>> source, Action<TObject, TKey> callback ) {
			this._source = source ?? throw new ArgumentNullException( nameof(source) );
			this._callback = callback ?? throw new ArgumentNullException( nameof(callback) );
		}

		public IObservable<IChangeSet<TObject, TKey>> Run() {
			return this._source.Do( this.RegisterForAddition );
		}

		/// <summary>
		/// Remove, Refresh and Moved changes are ignored.
		/// </summary>
		private void RegisterForAddition( IChangeSet<TObject, TKey> changes ) {
			foreach ( var change in changes ) {
				switch ( change.Reason ) {
					case ChangeReason.Add:
						this._callback.Invoke( change.Current, change.Key );
						break;
					case ChangeReason.Update:
						this._callback.Invoke( change.Current, change.Key );
						break;
				}
			}
		}
	}
}
