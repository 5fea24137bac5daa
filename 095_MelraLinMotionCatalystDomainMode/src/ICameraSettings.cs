/*
 * Contracts for an observable key-value store, whose inserts complete with a Unit signal, and for
 * objects that validate themselves.
 */
using MelraLin.Utils.Types;
using System.Reactive;

namespace MelraLin.MotionCatalyst.DomainModel;

public interface IKeyValueStore
{
    IObservable<T> GetObject<T>(string key);
    IObservable<T> GetObjectOrDefault<T>(string key, T defaultValue = default);
    IObservable<Unit> InsertObject<T>(string key, T value);
}

public interface IValidate
{
    void Validate();
}
