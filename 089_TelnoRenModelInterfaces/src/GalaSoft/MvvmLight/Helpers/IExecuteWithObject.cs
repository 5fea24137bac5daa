namespace GalaSoft.MvvmLight.Helpers
{
    /// <summary>
    /// A non generic interface used to identify a generic type without knowing the generic type.
    /// This emulates type variance.
    /// </summary>
    public interface IExecuteWithObject
    {
        /// <summary>
        /// The target of the WeakAction.
        /// </summary>
        object Target { get; }

        /// <summary>
        /// Executes an action.
        /// </summary>
        /// <param name="parameter">A parameter to be passed to the action.</param>
        /// <remarks>In MVVM Light Messaging, this message is used by the MessengerInstance to send messages.</remarks>
        void ExecuteWithObject(object parameter);

        /// <summary>
        /// Mark the WeakAction as 'dead'.
        /// </summary>
        /// <remarks>In MVVM Light Messaging, this message is used by the Cleanup methods in the MessengerInstance to flag WeakActions for deletion.</remarks>
        void MarkForDeletion();
    }
}
