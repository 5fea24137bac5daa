namespace MelraLin.Utils
{
    /// <summary>
    /// When the dependent of a DependentCompositeDisposable is disposed, relative to its other
    /// members.
    /// </summary>
    public enum DisposeOrder
    {
        BeforeDisposables,
        AfterDisposables,

        /// <summary>
        /// The dependent is disposed first, then the disposables: the same order as
        /// BeforeDisposables.
        /// </summary>
        AfterDependent = BeforeDisposables,

        /// <summary>
        /// Disposal runs against the order of dependency, so the dependent goes before what it
        /// rests on: the same order as BeforeDisposables.
        /// </summary>
        ReverseDependency = BeforeDisposables,
    }
}
