/*
 * Shows the data-sharing consent as enabled with only the stop-sharing option offered; IsAccepted
 * starts false and ProductName starts empty.
 */
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DataSharing;

namespace TelnoRen.ViewModel.Design.DataSharing;

public sealed class DataSharingConsentDesignVM : IDataSharingConsentVM
{
    public bool IsEnabled => true;

    public bool IsAccepted { get; set; }
    public bool ShowNoThankYouOption => false;

    public bool ShowConsentOption => false;

    public bool ShowStopSharingOption => true;

    public ICommand ConsentCommand
    {
        // Each read of either command property builds a new ReactiveCommand with an empty action,
        // so two bindings never share one instance.
        get { return ReactiveCommand.Create(() => { }); }
    }

    public ICommand DeclineCommand
    {
        get { return ReactiveCommand.Create(() => { }); }
    }

    public string ProductName { get; set; } = string.Empty;

    public event EventHandler<EventArgs>? OnConsent;
    public event EventHandler<EventArgs>? OnDecline;
}
