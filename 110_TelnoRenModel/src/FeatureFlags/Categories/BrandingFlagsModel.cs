/*
 * Exposes nine branding and edition switches as observable booleans, all starting false, and
 * refreshes them from a licence in SubscribeFlags. Six of them (GaldaRio, BriteTix, Evrorix,
 * Baseball, Softball, SkiJump) fall back to a comparison with the licence's Branding value, while
 * ForeSight, HomeEdition and PromoteMcInSC pass no fallback. Dispose releases every property once
 * and marks the model disposed, after which SubscribeFlags does nothing.
 */
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using MelraLin.Utils.Rx;

#pragma warning disable IDE0290

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class BrandingFlagsModel : IBrandingFlagsModel
{
    private readonly ObservableProperty<bool> _foreSight = new(false);
    private readonly ObservableProperty<bool> _galdaRio = new(false);
    private readonly ObservableProperty<bool> _briteTix = new(false);
    private readonly ObservableProperty<bool> _evrorix = new(false);
    private readonly ObservableProperty<bool> _baseball = new(false);
    private readonly ObservableProperty<bool> _softball = new(false);
    private readonly ObservableProperty<bool> _skiJump = new(false);
    private readonly ObservableProperty<bool> _homeEdition = new(false);
    private readonly ObservableProperty<bool> _promoteMcInSC = new(false);
    private bool _isDisposed;

    public IObservableProperty<bool> ForeSight => _foreSight;
    public IObservableProperty<bool> GaldaRio => _galdaRio;
    public IObservableProperty<bool> BriteTix => _briteTix;
    public IObservableProperty<bool> Evrorix => _evrorix;
    public IObservableProperty<bool> Baseball => _baseball;
    public IObservableProperty<bool> Softball => _softball;
    public IObservableProperty<bool> SkiJump => _skiJump;
    public IObservableProperty<bool> HomeEdition => _homeEdition;
    public IObservableProperty<bool> PromoteMCInSC => _promoteMcInSC;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        // Guards against writing to properties that Dispose has already released.
        if (_isDisposed)
        {
            return;
        }

        // No fallback argument here, so the result without an explicit switch depends on the
        // default of GetBooleanFeature rather than on the branding.
        _foreSight.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.ForeSight);
        // When the licence has no explicit switch, the flag follows the licence's branding field
        // instead; e.g. Branding == GaldaRio with no GaldaRio switch gives true. An explicit switch
        // still wins over the branding.
        _galdaRio.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.GaldaRio, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.GaldaRio);
        // BriteTix through SkiJump follow the same rule as GaldaRio; for example, with Branding ==
        // SkiJump and no explicit switches, only _skiJump becomes true among these six.
        _briteTix.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.BriteTix, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.BriteTix);
        _evrorix.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.Evrorix, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Evrorix);
        _baseball.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.Baseball, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Baseball);
        _softball.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.Softball, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.Softball);
        _skiJump.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.SkiJump, license.Branding == MotionCatalystLicense.LicenseSoftwareBranding.SkiJump);
        _homeEdition.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.HomeEdition);
        _promoteMcInSC.Value = license.Features.GetBooleanFeature(FlagBrandingEnum.PromoteMcInSC);
    }

    /// <summary>
    /// Repeated calls return at once; the flag is set in finally, so a throw from one property's
    /// Dispose still leaves the model marked disposed and skips the remaining properties.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _foreSight.Dispose();
            _galdaRio.Dispose();
            _briteTix.Dispose();
            _evrorix.Dispose();
            _baseball.Dispose();
            _softball.Dispose();
            _skiJump.Dispose();
            _homeEdition.Dispose();
            _promoteMcInSC.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
