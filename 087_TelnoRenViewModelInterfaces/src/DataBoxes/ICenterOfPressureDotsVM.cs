/*
 * Gives the dots view its per-foot data and a flag for showing them.
 */
using ReactiveUI;

using Splat;

namespace TelnoRen.ViewModel.Interfaces.DataBoxes;

public interface ICenterOfPressureDotsVM : IReactiveObject, IEnableLogger
{
    ICopPerFootData Data { get; }
    bool ShowCopPerFoot { get; }
}
