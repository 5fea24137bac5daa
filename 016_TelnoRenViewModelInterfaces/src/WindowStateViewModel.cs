/*
 * Plain data holders for window state changes. A result pairs a completion flag with the resulting
 * WindowStateInfo and optional error details, all kept in public mutable fields.
 */
using System.Windows;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public class WindowStateChangeResult
    {
        public WindowStateInfo CurrentState;
        public bool Completed;
        public string TechnicalErrorMessage;
        public string FriendlyErrorMessage;
        public System.Exception ErrorException;

        /// <summary>
        /// The optional messages default to empty strings and the exception to null, so a
        /// successful result needs only the flag and the state.
        /// </summary>
        public WindowStateChangeResult(bool completed, WindowStateInfo currentState, string friendlyErrorMessage = "", string technicalErrorMessage = "", System.Exception errorException = null)
        {
            ErrorException = errorException;
            FriendlyErrorMessage = friendlyErrorMessage;
            TechnicalErrorMessage = technicalErrorMessage;
            Completed = completed;
            CurrentState = currentState;
        }
    }
    public sealed class WindowStateInfo
    {
        public bool IsOpen;
        public WindowState OpenState;

        /// <summary>
        /// The parameterless form leaves IsOpen false and OpenState at WindowState.Normal, the
        /// enum's zero value.
        /// </summary>
        public WindowStateInfo() { }

        public WindowStateInfo(bool isOpen, WindowState openState)
        {
            IsOpen = isOpen;
            OpenState = openState;
        }
    }
}
