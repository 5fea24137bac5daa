namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// View model interface for  message dialog
    /// </summary>
    public interface IMessageDialogVM
    {
        /// <summary>
        /// The header title
        /// </summary>
        string Header { get; }

        /// <summary>
        /// The text to display.
        /// </summary>
        string Text { get; }

    }
}
