/*
 * Declares a club filter grouped by club type, with an overall Active flag. Each of seven types
 * has a read-only list of available IGolfClubVM entries and an ObservableCollection of selected
 * ones. Six of those types also have an IsXChecked flag; Others has none.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IClubFilterVM
    {
        bool Active { get; set; }

        bool IsDriversChecked { get; set; }

        ReadOnlyCollection<IGolfClubVM> Drivers { get; }

        ReadOnlyCollection<IGolfClubVM> Woods { get; }

        ReadOnlyCollection<IGolfClubVM> Hybrids { get; }

        ReadOnlyCollection<IGolfClubVM> Wedges { get; }

        ReadOnlyCollection<IGolfClubVM> Irons { get; }

        ReadOnlyCollection<IGolfClubVM> Putters { get; }

        ReadOnlyCollection<IGolfClubVM> Others { get; }

        /// <summary>
        /// The selected collections are ObservableCollection rather than read-only, so callers can
        /// add and remove entries and subscribers get change notifications.
        /// </summary>
        ObservableCollection<IGolfClubVM> SelectedDrivers { get; }

        ObservableCollection<IGolfClubVM> SelectedWoods { get; }

        ObservableCollection<IGolfClubVM> SelectedIrons { get; }

        ObservableCollection<IGolfClubVM> SelectedOthers { get; }

        ObservableCollection<IGolfClubVM> SelectedPutters { get; }

        ObservableCollection<IGolfClubVM> SelectedHybrids { get; }

        ObservableCollection<IGolfClubVM> SelectedWedges { get; }

        bool IsHybridsChecked { get; set; }

        bool IsWoodsChecked { get; set; }

        bool IsPuttersChecked { get; set; }

        bool IsWedgesChecked { get; set; }

        bool IsIronsChecked { get; set; }
    }
}
