/*
 * Activity picker that offers sport, general and all activities as read-only observable lists,
 * filtered by a search text and a favorites flag. It keeps separate selections for the chosen
 * activity, the list entry, the sport list and the general list. NextViewCommand sits beside the
 * NextViewRequested event for moving on. It also tracks the help toggle, the activity it applies
 * to, and whether the switch drop-down is open; disposable.
 */
using ReactiveUI;

using Splat;

using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ISelectActivityVM : IReactiveObject, IEnableLogger, IDisposable
{
    ReadOnlyObservableCollection<ISelectActivityItemVM> SportActivities { get; }
    ReadOnlyObservableCollection<ISelectActivityItemVM> GeneralActivities { get; }
    ReadOnlyObservableCollection<ISelectActivityItemVM> AllActivities { get; }

    ISelectActivityItemVM SelectedActivity { get; set; }

    ISelectActivityItemVM SelectedActivityInList { get; set; }

    string SearchText { get; set; }

    event Action NextViewRequested;

    ICommand NextViewCommand { get; }

    bool FilterFavorite { get; set; }

    ISelectActivityItemVM SelectedSportActivity { get; set; }

    ISelectActivityItemVM SelectedGeneralActivity { get; set; }

    bool HasSportAssociated { get; set; }

    bool HelpButtonCheckedStatus { get; set; }

    ISelectActivityItemVM HelpActivityToggled{ get; set; }

    bool IsSwitchActivityDropDownOpen { get; set; }
}
