/*
 * Read-only list of flag rows, with an IsPresent flag beside it.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IFeatureFlagsDebugViewVM
{
    ReadOnlyObservableCollection<IFeatureFlagItemDebugVM> Flags { get; }
    bool IsPresent { get; }
}
