/*
 * Holds one feature flag's name, type and value as plain settable properties; setting them raises
 * no change notification.
 */
using ReactiveUI;
using TelnoRen.Licensing.Core.Api.Enum;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class FeatureFlagItemDebugVM : ReactiveObject, IFeatureFlagItemDebugVM
{
    public string Name { get; set; }
    public FeatureTypeEnum Type { get; set; }
    public string Value { get; set; }
}
