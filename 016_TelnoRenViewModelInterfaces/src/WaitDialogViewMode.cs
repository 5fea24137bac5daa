/*
 * Chooses which of two wait dialog views is shown: Status or Summary.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public enum WaitDialogViewMode
    {
        Status,
        Summary
    }
}
