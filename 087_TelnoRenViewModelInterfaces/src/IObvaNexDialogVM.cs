/*
 * Bundles the explorer, inbox and current-login view models for one dialog.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IObvaNexDialogVM
    {
        IObvaNexExplorerVM ExplorerVM { get; }

        IObvaNexInboxVM InboxVM { get; }

        IObvaNexCurrentLoginVM CurrentLoginVM { get; set; }
    }
}
