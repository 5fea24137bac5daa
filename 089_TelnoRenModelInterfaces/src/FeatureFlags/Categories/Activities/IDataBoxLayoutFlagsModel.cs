/*
 * Holds one observable availability flag per data box layout, set up from a license through
 * SubscribeFlags; GetVisibilityByViewMode picks the flag for a given view mode.
 */
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

public interface IDataBoxLayoutFlagsModel : IFlagsModel, IDisposable
{
    IObservableProperty<bool> IsSingleAvailable { get; }
    IObservableProperty<bool> IsDataCentricAvailable { get; }
    IObservableProperty<bool> IsDetailedAvailable { get; }
    IObservableProperty<bool> IsOverlayAvailable { get; }
    IObservableProperty<bool> IsCompareAvailable { get; }

    IObservableProperty<bool> GetVisibilityByViewMode(ViewMode viewMode);
}
