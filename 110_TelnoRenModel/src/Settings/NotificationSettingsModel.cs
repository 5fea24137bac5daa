/*
 * Keeps the persisted list of highlighted features and an observable copy of it in step. The
 * constructor drops null entries and entries without a group from the settings list, then copies
 * the rest into the observable list; that pruning is not saved here. Adding and hiding run under
 * one lock, change the settings list first, save, and only then update the observable list, so if
 * saving throws, subscribers never see the change.
 */
using System.Diagnostics.CodeAnalysis;
using DynamicData;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.Model.Settings;

public sealed class NotificationSettingsModel : INotificationSettingsModel
{
    public NotificationSettingsModel (NotificationSettings notificationSettings)
    {
        _notificationSettings = notificationSettings;

        // Later lookups call Group.Equals directly, so entries with no group must be gone before
        // any add or hide runs.
        notificationSettings.HighlightedFeatures.RemoveAll(x => x?.Group == null);

        _highlightedFeatures.AddRange(notificationSettings.HighlightedFeatures);
    }

    public DynamicData.IObservableList<HighlightFeatureSetting> HighlightedFeatures
    {
        get
        {
            return _highlightedFeatures;
        }
    }

    public void AddHighlightFeatureIfNotExists(string group, string subject)
    {
        ArgumentNullException.ThrowIfNull(group);

        if (string.IsNullOrWhiteSpace(subject))
            return;

        using (_syncRoot.EnterScope())
        {
            // Group and subject match ignoring case, so adding "Export"/"Csv" when "export"/"CSV"
            // exists does nothing; a hidden match also counts, so a hidden feature is never
            // re-added as visible.
            if (_notificationSettings.HighlightedFeatures.Any(x => x.Group.Equals(group, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Subject) && x.Subject.Equals(subject, StringComparison.OrdinalIgnoreCase)))
                return;

            var setting = new HighlightFeatureSetting() { Group = group, Subject = subject, Hidden = false };

            _notificationSettings.HighlightedFeatures.Add(setting);
            _notificationSettings.Save();

            _highlightedFeatures.Add(setting);
        }
    }

    public void HideHighlightFeature(string group, string subject)
    {
        ArgumentNullException.ThrowIfNull(group);

        if (string.IsNullOrWhiteSpace(subject))
            return;

        using (_syncRoot.EnterScope())
        { 
            var existing = _notificationSettings.HighlightedFeatures.FirstOrDefault(x => x.Group.Equals(group, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Subject) && x.Subject.Equals(subject, StringComparison.OrdinalIgnoreCase));
            if (existing is null)
                return;

            // The observable list holds this same instance, so setting Hidden alone raises no list
            // change; the Replace below swaps in a new object so subscribers get a notification.
            existing.Hidden = true;

            _notificationSettings.Save();

            _highlightedFeatures.Edit(edit =>
            {
                var edited = edit.FirstOrDefault(x => x.Group.Equals(group, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Subject) && x.Subject.Equals(subject, StringComparison.OrdinalIgnoreCase));
                if (edited is null)
                    return;

                edit.Replace(edited,new()
                {
                    Group = edited.Group,
                    Subject = edited.Subject,
                    Hidden = true,
                });
            });
        }
    }

    readonly NotificationSettings _notificationSettings;
    readonly DynamicData.SourceList<HighlightFeatureSetting> _highlightedFeatures = new();
    readonly System.Threading.Lock _syncRoot = new();
}
