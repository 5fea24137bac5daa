/*
 * Tracks which data-box view layouts the licence makes available, as five observable booleans that
 * start true. SubscribeFlags refreshes each from the licence with true as the fallback, so a
 * licence without these entries leaves every layout available. GetVisibilityByViewMode lets
 * callers pick the property for a ViewMode instead of naming it, and Dispose releases all five
 * once.
 */
using System;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using MotionCatalyst.Settings.Gui;
using MelraLin.Utils.Rx;

#pragma warning disable IDE0290

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class DataBoxLayoutFlagsModel : IDataBoxLayoutFlagsModel
{
    private readonly ObservableProperty<bool> _isSingleVisible = new(true);
    private readonly ObservableProperty<bool> _isDataCentricVisible = new(true);
    private readonly ObservableProperty<bool> _isDetailedVisible = new(true);
    private readonly ObservableProperty<bool> _isOverlayVisible = new(true);
    private readonly ObservableProperty<bool> _isCompareVisible = new(true);
    private bool _isDisposed;

    public IObservableProperty<bool> IsSingleAvailable => _isSingleVisible;

    public IObservableProperty<bool> IsDataCentricAvailable => _isDataCentricVisible;

    public IObservableProperty<bool> IsDetailedAvailable => _isDetailedVisible;

    public IObservableProperty<bool> IsOverlayAvailable => _isOverlayVisible;

    public IObservableProperty<bool> IsCompareAvailable => _isCompareVisible;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            // Returns before touching properties already released by Dispose.
            return;
        }

        _isSingleVisible.Value = license.Features.GetBooleanFeature(FlagDataBoxLayoutEnum.IsSingleAvailable, defaultValue: true);
        _isDataCentricVisible.Value = license.Features.GetBooleanFeature(FlagDataBoxLayoutEnum.IsDataCentricAvailable, defaultValue: true);
        _isDetailedVisible.Value = license.Features.GetBooleanFeature(FlagDataBoxLayoutEnum.IsDetailedAvailable, defaultValue: true);
        _isOverlayVisible.Value = license.Features.GetBooleanFeature(FlagDataBoxLayoutEnum.IsOverlayAvailable, defaultValue: true);
        _isCompareVisible.Value = license.Features.GetBooleanFeature(FlagDataBoxLayoutEnum.IsCompareAvailable, defaultValue: true);
    }

    /// <summary>
    /// Maps a ViewMode to its property; e.g. ViewMode.CompareView returns IsCompareAvailable,
    /// backed by _isCompareVisible. Any other value, including one added to ViewMode later, throws
    /// ArgumentOutOfRangeException, so a new mode needs a case here.
    /// </summary>
    public IObservableProperty<bool> GetVisibilityByViewMode(ViewMode viewMode) =>
        viewMode switch
        {
            ViewMode.SingleView => IsSingleAvailable,
            ViewMode.DataCentricView => IsDataCentricAvailable,
            ViewMode.CompareView => IsCompareAvailable,
            ViewMode.DetailedView => IsDetailedAvailable,
            ViewMode.OverlayView => IsOverlayAvailable,
            _ => throw new ArgumentOutOfRangeException(nameof(viewMode))
        };

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally, so a throw from one property's Dispose still marks the model
        // disposed and leaves the later properties undisposed.
        try
        {
            _isSingleVisible.Dispose();
            _isDataCentricVisible.Dispose();
            _isDetailedVisible.Dispose();
            _isOverlayVisible.Dispose();
            _isCompareVisible.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
