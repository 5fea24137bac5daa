using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// A session in the explorer: its takes, what is selected and whether it is shown.
/// </summary>
public interface ISessionVM: IDragSource, IDisposable
{
    /// <summary>
    /// User has selected this session
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// All takes in the session
    /// </summary>
    IObservableList<IExplorerTakeVM> Takes { get; }
    
    /// <summary>
    /// Filtered takes do not change often but they do change so
    /// make this read only to stop some bad sets..
    /// </summary>
    ReadOnlyObservableCollection<IExplorerTakeVM> FilteredTakes { get; }
    
    /// <summary>
    /// Null when no take in the session has focus.
    /// </summary>
    IExplorerTakeVM? FocusedTake { get; set; }
    
    /// <summary>
    /// All takes that are selected
    /// </summary>
    IEnumerable<IExplorerTakeVM> GetSelectedTakes();

    /// <summary>
    /// Should equal the count of GetSelectedTakes; HasSelectedTakes is true when it is above zero.
    /// </summary>
    int SelectedCount { get; }
	
    bool HasSelectedTakes { get; }

    ICommand SelectAllTakesInSessionCommand { get; }

    ICommand ClearSessionSelectionCommand { get; }

    string SessionModeString { get; }

    string SessionDateString { get; }

    string SessionTimeString { get; }

    /// <summary>
    /// Counts all takes, hidden ones included.
    /// </summary>
    public int TakesCount { get; }

    bool IsVisible { get; }

    bool IsExpanded { get; set; }

    ICommand HandleLibraryTakeDoubleClick { get; }

    /// <summary>
    /// A session has a student id or a group id; the other is null.
    /// </summary>
    int? StudentSessionId { get; }
    
    int? GroupSessionId { get; }
    
    DateTime Date { get; }

    /// <summary>
    /// Changes Takes; FilteredTakes follows from the filters.
    /// </summary>
    void Add(IExplorerTakeVM explorerTakeVM);

    void Remove(IExplorerTakeVM explorerTakeVM);

    ITakeNotifications TakeNotifications { get; }

}
