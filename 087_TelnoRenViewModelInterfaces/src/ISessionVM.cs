/*
 * Represents a library session: all its takes, the subset that passes filtering, the focused take,
 * selection counts and display strings. Drags can start from it, and Add and Remove change its
 * takes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WPF.DragDrop;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISessionVM : IDragSource, IDisposable
    {
        bool IsSelected { get; set; }

        /// <summary>
        /// Takes holds every take, while FilteredTakes is a read-only collection for binding that
        /// shows the filtered subset.
        /// </summary>
        IObservableList<IExplorerTakeVM> Takes { get; }

        ReadOnlyObservableCollection<IExplorerTakeVM> FilteredTakes { get; }

        IExplorerTakeVM FocusedTake { get; set; }

        /// <summary>
        /// Returns a sequence rather than a list; SelectedCount and HasSelectedTakes give the count
        /// without enumerating it.
        /// </summary>
        System.Collections.Generic.IEnumerable<IExplorerTakeVM> GetSelectedTakes();

        int SelectedCount { get; }

        bool HasSelectedTakes { get; }

        /// <summary>Select all takes that are in this session only</summary>
        ICommand SelectAllTakesInSessionCommand { get; }

        /// <summary>Clear selection for all takes in this session only</summary>
        ICommand ClearSessionSelectionCommand { get; }

        string SessionModeString { get; }
        string SessionDateString { get; }
        string SessionTimeString { get; }
        int TakesCount { get; }
        bool IsVisible { get; }
        bool IsExpanded { get; set; }
        ICommand HandleLibraryTakeDoubleClick { get; }
        /// <summary>
        /// Both ids are nullable.
        /// </summary>
        int? StudentSessionId { get; }
        int? GroupSessionId { get; }
        DateTime Date { get; }
        /// <summary>
        /// Add and Remove take the explorer take view-model itself.
        /// </summary>
        void Add(IExplorerTakeVM explorerTakeVM);
        void Remove(IExplorerTakeVM explorerTakeVM);
    }
}
