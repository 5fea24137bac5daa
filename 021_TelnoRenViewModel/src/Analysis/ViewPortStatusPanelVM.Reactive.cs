// Implementation part of the [Reactive] partial properties of ViewPortStatusPanelVM (what ReactiveUI.SourceGenerators would emit;
// the generator is not referenced: its output is checked in). Each setter raises PropertyChanged on change.
using System.Collections.ObjectModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

partial class ViewPortStatusPanelVM
{
    /// <summary>
    /// The private setter means only ViewPortStatusPanelVM replaces the collection. Adding or
    /// removing items inside it is reported through the collection's own CollectionChanged, not
    /// through this property.
    /// </summary>
    public partial ReadOnlyObservableCollection<IActivityDescriptionVM> Activities { get => field; private set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowActivitySelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Showing the activity selector and enabling it are separate flags. The selector can be
    /// visible yet disabled.
    /// </summary>
    public partial bool ActivitySelectorIsEnabled { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool ShowRating { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool StatusVisible { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Strings compare by value here, so assigning text equal to the current text raises no
    /// notification.
    /// </summary>
    public partial string InfoText { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string StudentName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string ClubName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Unlike Activities, every remaining property has a public setter, so code outside this class
    /// drives them.
    /// </summary>
    public partial bool ShowClubSelector { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial string SportName { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    public partial bool IsInPlaybackMode { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
    /// <summary>
    /// Like the other flags, this one defaults to false until it is set.
    /// </summary>
    public partial bool IsTakeNullOrReadOnly { get => field; set => this.RaiseAndSetIfChanged(ref field, value); }
}
