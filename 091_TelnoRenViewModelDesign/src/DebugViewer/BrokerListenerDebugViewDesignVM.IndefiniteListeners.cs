/*
 * Supplies fixed data for the broker listener debug view at design time, with an empty listener
 * list and no working listen command.
 */
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed partial class BrokerListenerDebugViewDesignVM : IBrokerListenerDebugViewVM
{
    public ICommand ListenCommand { get; }

    /// <summary>
    /// The wrapped inner collection is created inline and no reference to it is kept, so this list
    /// stays empty for the object's lifetime.
    /// </summary>
    public ReadOnlyObservableCollection<IndefiniteBrokerListenerVM> IndefiniteListeners { get; } = new( new ObservableCollection<IndefiniteBrokerListenerVM>() );

    public string ListenTopic { get; set; }
}
