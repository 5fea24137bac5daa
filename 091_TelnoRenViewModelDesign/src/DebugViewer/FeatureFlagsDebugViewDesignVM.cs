using System.Collections.ObjectModel;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// IsPresent is always true, but Flags is null. The view must handle that pairing.
/// </summary>
public sealed class FeatureFlagsDebugViewDesignVM : IFeatureFlagsDebugViewVM
{
    public ReadOnlyObservableCollection<IFeatureFlagItemDebugVM> Flags { get; }
    public bool IsPresent => true;
}
