/*
 * Declares the club list contract: AllClubs is a DynamicData observable list, and seven read-only
 * observable collections hold clubs by type.
 */
using DynamicData;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IGolfClubsVM
        : IDisposable
    {
        IObservableList<IGolfClubVM> AllClubs { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Drivers { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Woods { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Hybrids { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Wedges { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Irons { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Putters { get; }

        ReadOnlyObservableCollection<IGolfClubVM> Others { get; }

        /// <summary>
        /// Builds a menu item for a given take; shouldShow defaults to null, so callers may leave
        /// out the visibility stream.
        /// </summary>
        IDelegatedMenuItem CreateContextMenuItem(ITakeVM takeVm, IObservable<bool> shouldShow = null);
    }
}
