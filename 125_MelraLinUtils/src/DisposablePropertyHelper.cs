using System;

namespace MelraLin.Utils
{
    /// <summary>
    /// A utility to assign new instance of <see cref="IDisposable"/>
    /// to a model property and dispose the old instance.
    /// </summary>
    public static class DisposablePropertyHelper
    {
        /// <summary>
        /// Assigns new value to the specific property and dispose the old value.
        /// </summary>
        /// <remarks>
        /// In WPF or other GUI platform, you should dispose the old value after
        /// the new value has been assigned to any control. Otherwise this may cause
        /// an exception because a GUI framework library may try to render an already
        /// disposed model.
        /// </remarks>
        /// <typeparam name="TProperty">Disposable type.</typeparam>
        /// <param name="backingField">Property storage in your model.</param>
        /// <param name="newValue">New value.</param>
        /// <param name="notifyPropertyChanged">A method to notify property changed if any.</param>
        public static void Assign<TProperty>(ref TProperty backingField,
                                             TProperty newValue,
                                             Action notifyPropertyChanged = default)
            where TProperty : IDisposable
        {
            var oldValue = backingField;
            // The field is set before notifying, so handlers reading the property already see the
            // new value.
            backingField = newValue;
            notifyPropertyChanged?.Invoke();
            // Disposal comes last so bound controls have switched to the new value before the old
            // one is torn down; a null old value is skipped.
            if (!ReferenceEquals(oldValue, newValue))
                oldValue?.Dispose();
        }
    }
}
