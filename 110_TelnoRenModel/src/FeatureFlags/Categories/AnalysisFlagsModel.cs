/*
 * Holds three analysis feature switches as observable boolean properties and refreshes them from a
 * licence. SubscribeFlags overwrites each value from the licence's feature list, so subscribers to
 * the read-only properties see the new values; once Dispose has run, SubscribeFlags returns
 * without touching the released properties.
 */
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using MelraLin.Utils.Rx;
using System.Threading;

#pragma warning disable IDE0290

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class AnalysisFlagsModel : IAnalysisFlagsModel
{
    /// <summary>
    /// Starts true, matching the fallback passed in SubscribeFlags, so force vectors stay on both
    /// before any licence arrives and when the licence has no entry for them.
    /// </summary>
    private readonly ObservableProperty<bool> _isForceVectorsEnabled = new(true);
    private readonly ObservableProperty<bool> _isMotionCaptureEnabled = new(false);
    private readonly ObservableProperty<bool> _isShaftFittingPelviRaEnabled = new(false);
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public IObservableProperty<bool> IsForceVectorsEnabled => _isForceVectorsEnabled;

    public IObservableProperty<bool> IsMotionCaptureEnabled => _isMotionCaptureEnabled;

    public IObservableProperty<bool> IsShaftFittingPelviRaEnabled => _isShaftFittingPelviRaEnabled;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        _isForceVectorsEnabled.Value = license.Features.GetBooleanFeature(FlagAnalysisEnum.IsForceVectorsEnabled, defaultValue: true);
        _isMotionCaptureEnabled.Value = license.Features.GetBooleanFeature(FlagAnalysisEnum.IsMotionCaptureEnabled);
        _isShaftFittingPelviRaEnabled.Value = license.Features.GetBooleanFeature(FlagAnalysisEnum.IsShaftFittingPelviRaEnabled);
    }

    public void Dispose()
    {
        using var _ = _syncRoot.EnterScope();

        try
        {
            if (_isDisposed)
            {
                return;
            }

            _isForceVectorsEnabled.Dispose();
            _isMotionCaptureEnabled.Dispose();
            _isShaftFittingPelviRaEnabled.Dispose();
        }
        finally
        {
            // Set in finally so that even if one property's Dispose throws, later calls return
            // early instead of disposing again.
            _isDisposed = true;
        }
    }
}
