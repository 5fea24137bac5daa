/*
 * Exposes highlighted features as a read-only collection, so changes go through
 * RegisterHighlightFeature and HideHighlightedFeature, both keyed by a group and an optional
 * subject.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface INotificationSettingsVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    ReadOnlyObservableCollection<IHighlightFeatureVM> HighlightedFeatures { get; }

    void RegisterHighlightFeature(string group, string? subject = null);
    void HideHighlightedFeature(string group, string? subject = null);
}
