using System.Reactive.Disposables;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Interfaces.Gui;

/// <summary>
/// Provides a restored <see cref="DataBoxType"/> for every databox slot of a view port.
/// </summary>
public interface IPreferredDataBoxLayoutForViewPort
{
    /// <summary>
    /// Emits the restored preferences for one databox slot, addressed by its index within the view
    /// port.
    /// </summary>
    IObservable<DataBoxPrefsForSlot> GetDataboxLayoutForSlot(int dataBoxSlotIndex);
}
