using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

using MelraLin.Utils.Rx;

namespace TelnoRen.Model.FeatureFlags.Categories;

/// <summary>
/// Holds one switch per launch-monitor brand plus AreSupported, which is derived from those brand
/// switches.
/// </summary>
public sealed class LaunchMonitorFlagsModel : ILaunchMonitorFlagsModel
{
    public IObservableProperty<bool> AreSupported => _areSupported;
    public IObservableProperty<bool> IsTrackManSupported => _isTrackManSupported;
    public IObservableProperty<bool> IsGaldaRioSupported => _isGaldaRioSupported;
    public IObservableProperty<bool> IsTruGolfE6Supported => _isTruGolfE6Supported;
    public IObservableProperty<bool> IsForesightSupported => _isForesightSupported;
    public IObservableProperty<bool> IsSkyTrakSupported => _isSkyTrakSupported;
    public IObservableProperty<bool> IsBriteTixKitSupported => _isBriteTixKitSupported;

    private readonly ObservableProperty<bool> _areSupported = new(true);
    private readonly ObservableProperty<bool> _isTrackManSupported = new(true);
    private readonly ObservableProperty<bool> _isGaldaRioSupported = new(true);
    private readonly ObservableProperty<bool> _isTruGolfE6Supported = new(true);
    private readonly ObservableProperty<bool> _isForesightSupported = new(true);
    private readonly ObservableProperty<bool> _isSkyTrakSupported = new(true);
    private readonly ObservableProperty<bool> _isBriteTixKitSupported = new(true);

    private bool _isDisposed;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        // With GaldaRio or TruGolf branding, the general default is false even when the
        // LaunchMonitorSupport add-on is present. Such builds then get only their own brand by
        // default, through the lines below.
        var isLaunchMonitorSupported = license.AddonFunctions.LaunchMonitorSupport && license.Branding is not (MotionCatalystLicense.LicenseSoftwareBranding.GaldaRio or MotionCatalystLicense.LicenseSoftwareBranding.TruGolf);

        _isTrackManSupported.Value = license.Features.GetBooleanFeature(FlagLaunchMonitorEnum.TrackManSupported, isLaunchMonitorSupported);
        // For example, a GaldaRio-branded licence without the add-on and without this entry
        // still gets GaldaRio support, but TrackMan, Foresight, SkyTrak and TruGolf E6 default
        // to false.
        _isGaldaRioSupported.Value = license.Features.GetBooleanFeature(FlagLaunchMonitorEnum.GaldaRioSupported, isLaunchMonitorSupported || license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.GaldaRio);
        _isTruGolfE6Supported.Value = license.Features.GetBooleanFeature(FlagLaunchMonitorEnum.TruGolfE6Supported, isLaunchMonitorSupported || license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.TruGolf);
        _isForesightSupported.Value = license.Features.GetBooleanFeature(FlagLaunchMonitorEnum.ForesightSupported, isLaunchMonitorSupported);
        _isSkyTrakSupported.Value = license.Features.GetBooleanFeature(FlagLaunchMonitorEnum.SkyTrakSupported, isLaunchMonitorSupported);

        // This has to run after the five brand switches above, because it reads their new values.
        // It becomes false only when every brand is off. The BriteTix kit switch is left out and
        // SubscribeFlags never changes it.
        _areSupported.Value = _isTrackManSupported.Value
            || _isGaldaRioSupported.Value
            || _isTruGolfE6Supported.Value
            || _isForesightSupported.Value
            || _isSkyTrakSupported.Value;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _areSupported.Dispose();
            _isTrackManSupported.Dispose();
            _isGaldaRioSupported.Dispose();
            _isTruGolfE6Supported.Dispose();
            _isForesightSupported.Dispose();
            _isSkyTrakSupported.Dispose();
            _isBriteTixKitSupported.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
