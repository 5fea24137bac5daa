/*
 * Exposes a set of branding visibility flags and a beta-label flag for a menu view, each one a
 * ReactiveUI output property with a false initial value. Single-brand flags mirror the observables
 * of the branding flags model one to one. The co-branding and main-branding flags are derived by
 * combining several of those observables. The beta label comes from the license service: the
 * current remote check response first, then each RemoteVerificationChanged event. All helpers
 * subscribe in the constructor and are torn down in Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core.Api.v2.Types;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Menu;

namespace TelnoRen.ViewModel.Menu;

public class BrandingVM : ReactiveObject, IBrandingVM, IDisposable

{

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showMainBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showCoBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showSkiJumpBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showBaseballBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showSoftballBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showEvrorixBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showGaldaRioBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showBriteTixBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showHomeEditionBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showForesightBrandingProp;

    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showBetaLabelProp;

    /// <summary>
    /// Disposal group that holds the beta-label helper, so that it is also released when the group
    /// is disposed.
    /// </summary>
    private readonly TelnoRen.Utilities.DisposableGroup _cds = new TelnoRen.Utilities.DisposableGroup();

    private readonly ILicenseService _licenseService;
    private bool _isDisposed;


    public BrandingVM(IBrandingFlagsModel branding, ILicenseService licenseService)
    {
        _licenseService = licenseService;
        // Each ToProperty call passes false as the initial value and as deferSubscription, so the
        // source is subscribed at once and the property reads false until the source first emits.
        _showForesightBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.ForeSight, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowForesightBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showSkiJumpBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.SkiJump, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowSkiJumpBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showBaseballBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.Baseball, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowBaseballBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showSoftballBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.Softball, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowSoftballBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showEvrorixBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.Evrorix, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowEvrorixBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showGaldaRioBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.GaldaRio, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowGaldaRioBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showBriteTixBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.BriteTix, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowBriteTixBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        _showHomeEditionBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(branding.HomeEdition, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowHomeEditionBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        // True when any of the four distributor brands is on, for example Evrorix true and the
        // rest false gives true. CombineLatest emits only after all four sources have emitted at
        // least once.
        var coBrandingObservable = System.Reactive.Linq.Observable.CombineLatest<bool, bool, bool, bool, bool>(branding.Evrorix,branding.GaldaRio,branding.BriteTix,branding.ForeSight, (System.Func<bool, bool, bool, bool, bool>)((bool evrorix, bool galdaRio, bool briteTix, bool foresight) =>  evrorix || galdaRio || briteTix || foresight));
        _showCoBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(coBrandingObservable, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowCoBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        // Main branding shows only when there is no co-branding and neither Baseball nor Softball
        // is on. With Evrorix on, co-branding is true, so this is false. It stays at the initial
        // false until all three inputs have emitted.
        _showMainBrandingProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(System.Reactive.Linq.Observable.CombineLatest<bool, bool, bool, bool>(coBrandingObservable,branding.Baseball,branding.Softball, (System.Func<bool, bool, bool, bool>)((bool distributor, bool baseball, bool softball) =>  distributor == false && baseball == false && softball == false)), this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowMainBranding), false, (System.Reactive.Concurrency.IScheduler)null);
        // FromEvent attaches a handler to RemoteVerificationChanged on subscription and detaches
        // it when the subscription is disposed. StartWith seeds the stream with the current
        // RemoteCheckResponse, so the label reflects it without waiting for an event.
        // DistinctUntilChanged passes only actual changes on, so repeated identical results do not
        // raise change notifications.
        var isBetaObservable = System.Reactive.Linq.Observable.DistinctUntilChanged<bool>((IObservable<bool>)System.Reactive.Linq.Observable.Select<TelnoRen.Licensing.Core.Api.v2.Dto.Response, bool>(
            System.Reactive.Linq.Observable.StartWith<TelnoRen.Licensing.Core.Api.v2.Dto.Response>(System.Reactive.Linq.Observable.FromEvent<TelnoRen.Licensing.Core.Api.v2.Dto.Response>((Action<Action<TelnoRen.Licensing.Core.Api.v2.Dto.Response>>) (h =>
            {
                _licenseService.RemoteVerificationChanged += h;
            }), (Action<Action<TelnoRen.Licensing.Core.Api.v2.Dto.Response>>) (h =>
            {
                _licenseService.RemoteVerificationChanged -= h;
            })), new TelnoRen.Licensing.Core.Api.v2.Dto.Response[1]
            {
                _licenseService.RemoteCheckResponse
            }), (Func<TelnoRen.Licensing.Core.Api.v2.Dto.Response, bool>)
            (response =>
            {
                // A null response, for example one that has not been received yet, counts as not
                // beta.
                if (response == null)
                    return false;
                // A missing Versions or Current gives a null ReleaseType. GetValueOrDefault then
                // compares the enum's default value against Beta.
                ReleaseType? releaseType = response.Versions?.Current?.ReleaseType;
                return releaseType.GetValueOrDefault() == ReleaseType.Beta;
            })));
        _showBetaLabelProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<BrandingVM, bool>(isBetaObservable, this, (System.Linq.Expressions.Expression<System.Func<BrandingVM, bool>>)(vm => vm.ShowBetaLabel), false, (System.Reactive.Concurrency.IScheduler)null);
        // The beta helper also goes into the group, because it is backed by an event subscription
        // on the license service.
        _cds.Add((IDisposable)_showBetaLabelProp);
    }

    public bool ShowMainBranding => _showMainBrandingProp.Value;


    public bool ShowCoBranding =>  _showCoBrandingProp.Value;


    public bool ShowHomeEditionBranding => _showHomeEditionBrandingProp.Value;


    public bool ShowSkiJumpBranding => _showSkiJumpBrandingProp.Value;


    public bool ShowBaseballBranding => _showBaseballBrandingProp.Value;


    public bool ShowSoftballBranding => _showSoftballBrandingProp.Value;


    public bool ShowBriteTixBranding => _showBriteTixBrandingProp.Value;


    public bool ShowEvrorixBranding => _showEvrorixBrandingProp.Value;


    public bool ShowGaldaRioBranding => _showGaldaRioBrandingProp.Value;


    public bool ShowForesightBranding => _showForesightBrandingProp.Value;


    /// <summary>
    /// Null-conditional read: a missing helper reads as false rather than throwing.
    /// </summary>
    public bool ShowBetaLabel => _showBetaLabelProp?.Value ?? false;

    public void Dispose()
    {
        // Makes a repeated Dispose a no-op.
        if (_isDisposed) return;

        try
        {
            _showMainBrandingProp.Dispose();
            _showCoBrandingProp.Dispose();
            _showSkiJumpBrandingProp.Dispose();
            _showBaseballBrandingProp.Dispose();
            _showSoftballBrandingProp.Dispose();
            _showEvrorixBrandingProp.Dispose();
            _showGaldaRioBrandingProp.Dispose();
            _showBriteTixBrandingProp.Dispose();
            _showHomeEditionBrandingProp.Dispose();
            _showForesightBrandingProp.Dispose();
            _showBetaLabelProp?.Dispose();

            _cds?.Dispose();
        }
        finally
        {
            // Set in finally, so the object counts as disposed even if one of the Dispose calls
            // throws; a later call will not retry the rest.
            _isDisposed = true;
        }
    }
}
