/*
 * Holds an observable list of highlighted-feature settings, with methods that add a feature if it
 * is missing or hide one, each identified by group and subject.
 */
using DynamicData;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Settings;

public interface INotificationSettingsModel
{
    IObservableList<HighlightFeatureSetting> HighlightedFeatures { get; }
    void AddHighlightFeatureIfNotExists(string group, string subject);
    void HideHighlightFeature(string group, string subject);
}
