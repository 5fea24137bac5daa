using JetBrains.Annotations;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Interfaces.Messages
{
    /// <summary>
    /// Can be used to show a "Please wait...-modal-dialog". If the OnCancel-action is set, it get's called as soon as the dialog get's closed through the cancel-button. 
    /// </summary>
    [PublicAPI]
    public sealed record ShowPleaseWaitDialogMessage
    {
        public readonly string DialogHeader;
        private readonly Action? _onCancel;
        public readonly string MessageTitle;
        public readonly string Message;

        /// <summary>
        /// EventHandlers can subscribe to this event to closes the dialog
        /// </summary>
        public event Action? CloseDialogRequested;
        
        /// <param name="messageTitle"></param>
        /// <param name="message"></param>
        /// <param name="dialogHeader">Set this to a more custom header for the modal window</param>
        /// <param name="onCancel">An action to be called when cancel was pressed</param>
        public ShowPleaseWaitDialogMessage(string messageTitle, string message, string dialogHeader = "Please wait...", Action? onCancel = null)
        {
            MessageTitle = messageTitle;
            Message = message;
            DialogHeader = dialogHeader;
            _onCancel = onCancel;
        }
        
        /// <summary>
        /// Handlers run synchronously on the caller's thread. With no subscribers the dialog stays
        /// open and only a warning is logged.
        /// </summary>
        public void CloseDialog() => RaiseCloseDialogRequested();

        private void RaiseCloseDialogRequested()
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null invoke.
            var handler = CloseDialogRequested;
            if (handler != null)
            {
                Log.General.Debug("Raising event.");
                handler.Invoke();
            }
            else
            {
                Log.General.Warn("No event handlers.");
            }
        }

        /// <summary>
        /// Does nothing when no cancel action was passed to the constructor.
        /// </summary>
        public void OnCancel() => _onCancel?.Invoke();
    }
}
