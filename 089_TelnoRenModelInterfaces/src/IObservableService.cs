/*
 * Base contract exposing a stream of values.
 */
using System;

namespace TelnoRen.Model.Interfaces {
    /// <summary>
    /// The attribute makes direct use raise a compiler warning. The out parameter lets a service of
    /// a derived type stand in for a base type.
    /// </summary>
    [Obsolete("Do not use directly, extend with other interfaces")]
    public interface IObservableService<out TObservableType> {
        IObservable<TObservableType> Observable { get; }
    }
}
