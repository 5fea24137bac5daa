/*
 * Mirrors the model's highlighted-feature settings as a read-only list of view models on the UI
 * dispatcher, and forwards register and hide requests to the model. Data flows one way: each model
 * item is projected into a new HighlightFeatureVM. The UI therefore reflects edits only through
 * the model's change sets, not by mutating those view models.
 */
using System.Collections.ObjectModel;
using DynamicData;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.Model.Interfaces.Settings;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings;

public class NotificationSettingsVM : ReactiveObject, INotificationSettingsVM
{
    private readonly INotificationSettingsModel _notificationSettingsModel;

    private readonly ReadOnlyObservableCollection<IHighlightFeatureVM> _highlightedFeatures;

    private readonly DisposableGroup _cds = new();

    public NotificationSettingsVM(INotificationSettingsModel notificationSettingsModel, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(notificationSettingsModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        _notificationSettingsModel = notificationSettingsModel;

        // Bind follows ObserveOn, so the bound collection is modified on the UI dispatcher. The
        // subscription is held in _cds.
        _notificationSettingsModel.HighlightedFeatures.Connect()
            .Transform(TransformHighlightFeature)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _highlightedFeatures)
            .SubCatchLog()
            .AddTo(_cds);
    }

    private static IHighlightFeatureVM TransformHighlightFeature(HighlightFeatureSetting i) =>
        new HighlightFeatureVM { Group = i.Group, Subject = i.Subject, Hidden = i.Hidden, };

    public ReadOnlyObservableCollection<IHighlightFeatureVM> HighlightedFeatures => _highlightedFeatures;

    /// <summary>
    /// A null subject is passed to the model unchanged, and any existing entry is left to the model
    /// to detect.
    /// </summary>
    public void RegisterHighlightFeature(string group, string subject = null)
    {
        _notificationSettingsModel.AddHighlightFeatureIfNotExists(group, subject);
    }

    /// <summary>
    /// The list shows the new hidden state only after the model emits a change set, which rebuilds
    /// that item.
    /// </summary>
    public void HideHighlightedFeature(string group, string subject = null)
    {
        _notificationSettingsModel.HideHighlightFeature(group, subject);
    }
}
