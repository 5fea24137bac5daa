/*
 * Holds the current sport, activity, activity order, movement variation and assessment test set as
 * observable state, and derives what the license allows. At construction and on each license
 * change, it rebuilds the licensed activities and enables the selector only when two or more are
 * licensed. It then picks the licensed sports and a default selection from the product and
 * branding pair. SetCurrentActivity and SetCurrentSport keep sport and activity consistent through
 * fallback mappings, save both to the general settings, and report new activity choices to
 * analytics. The licensed activities must be refreshed before the license override reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DynamicData;
using DynamicData.Alias;

using MelraLin.Common;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;

using TelnoRen.Utilities;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Constants;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;

using LicenseProducts = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseProducts;
using LicenseSoftwareBranding = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseSoftwareBranding;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.State;

public sealed class SportActivityModel : ISportActivityModel
{
    private readonly ObservableProperty<string> _currentTestSetName;
    private readonly ObservableProperty<SportEnum> _currentSport;
    private readonly ObservableProperty<ActivityEnum> _currentActivity;
    private readonly ObservableProperty<int?> _currentActivityOrder;
    private readonly ObservableProperty<bool> _supportsSportActivitySelector;
    private readonly ObservableProperty<MovementVariationEnum?> _currentMovementVariation;
    private readonly ISettingsModel _settingsModel;
    private readonly ILicensedProductModel _licensedProductModel;
    private readonly ILicenseService _licenseService;
    private readonly ISystemStateModel _systemStateModel;
    private readonly ICollectAnalyticsFactory _analyticsFactory;

    private bool _isDisposed;
    private readonly DisposableGroup _cds = new();
    private readonly SourceList<ActivityWithOrder> _activeActivities = new();
    private readonly SourceList<SportEnum> _licensedSports = new();
    private readonly SourceList<ActivityEnum> _licensedActivities = new();

    public SportActivityModel(
        ILicensedProductModel licensedProductModel, 
        ILicenseService licenseService,
        ISettingsModel settingsModel,
        ISystemStateModel systemStateModel,
        ICollectAnalyticsFactory analyticsFactory)
    {
        ArgumentNullException.ThrowIfNull(licensedProductModel);
        ArgumentNullException.ThrowIfNull(licenseService);
        ArgumentNullException.ThrowIfNull(settingsModel);

        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _licensedProductModel = licensedProductModel;
        _licenseService = licenseService;
        _systemStateModel = systemStateModel;
        _analyticsFactory = analyticsFactory;

        // The starting sport and activity come from the saved settings; the license update just
        // below may replace them.
        _currentSport = new ObservableProperty<SportEnum>(settingsModel.General.Sport);
        _currentTestSetName = new ObservableProperty<string>(string.Empty);
        _currentActivity = new ObservableProperty<ActivityEnum>(settingsModel.General.Activity);
        _currentActivityOrder = new ObservableProperty<int?>(null);
        _currentMovementVariation = new ObservableProperty<MovementVariationEnum?>(null);
        _supportsSportActivitySelector = new ObservableProperty<bool>(false);

        // Runs once before subscribing, so the state is valid even if no license change event ever
        // fires.
        UpdateLicensedInformation();

        _licenseService.LicenseChanged += UpdateLicensedInformation;
    }

    public IObservableProperty<string> TestSetName => _currentTestSetName;

    public IObservableList<ActivityWithOrder> ActiveActivities => _activeActivities;

    public IObservableProperty<ActivityEnum> Activity => _currentActivity;

    public IObservableProperty<int?> ActivityOrder => _currentActivityOrder;

    public IObservableProperty<MovementVariationEnum?> MovementVariation => _currentMovementVariation;

    public IObservableProperty<SportEnum> Sport => _currentSport;

    public IObservableList<SportEnum> LicensedSports => _licensedSports;

    public IObservableList<ActivityEnum> LicensedActivities => _licensedActivities;

    public IObservable<bool> SupportsSportActivitySelector => _supportsSportActivitySelector;

    /// <summary>
    /// Chooses the licensed sports and the default selection from the product and branding pair;
    /// the first matching case wins, so the specific Swing_3D case must stay above the TelnoRen
    /// catch-all.
    /// </summary>
    private void OverrideSelectedSportAndActivityFromLicense((LicenseProducts, LicenseSoftwareBranding) license)
    {
        // Only the TelnoRen catch-all uses the full list of sports.
        List<SportEnum> allSports = SportDescription.Sports.Select(s => s.Sport).ToList();
        switch (license)
        {
            case (LicenseProducts.Launch, LicenseSoftwareBranding.CYVERA):
                SetLicensedInformationForBaseball();
                return;
            case (LicenseProducts.Launch, LicenseSoftwareBranding.Softball):
                SetLicensedInformationForSoftball();
                return;
            case (LicenseProducts.TelnoRen, LicenseSoftwareBranding.Swing_3D):
                SetLicensedInformation(SportEnum.ThreeD);
                return;
            case (LicenseProducts.TelnoRen, _):
                SetLicensedInformation(allSports, SportEnum.Golf);
                return;
            // DetermineLicensedProduct returns only TelnoRen or Launch, so this branch covers
            // Launch with any branding other than CYVERA or Softball.
            default:
                SetLicensedInformation(SportEnum.BaseballSoftball);
                return;
        }
    }

    /// <summary>
    /// Returns false only when SetLicensedInformation caught an exception, and then leaves the
    /// activity alone. Otherwise it prefers at-bat when that is licensed and pitching if not, and
    /// applies this whatever the system state.
    /// </summary>
    private bool SetLicensedInformationForBaseball()
    {
        if (!SetLicensedInformation(SportEnum.Baseball))
        {
            return false;
        }

        var licensedActivityList = ValidActivitiesForLicense().ToList();
        SetCurrentActivity(licensedActivityList.Contains(ActivityEnum.AtBatBaseball) ? ActivityEnum.AtBatBaseball : ActivityEnum.PitchingBaseball);
        return true;
    }

    private bool SetLicensedInformationForSoftball()
    {
        if (!SetLicensedInformation(SportEnum.Softball))
        {
            return false;
        }

        var licensedActivityList = ValidActivitiesForLicense().ToList();
        SetCurrentActivity(licensedActivityList.Contains(ActivityEnum.AtBatSoftball) ? ActivityEnum.AtBatSoftball : ActivityEnum.PitchingSoftball);
        return true;
    }

    /// <summary>
    /// When the activity changes, its default sport is derived, and the sport changes only if it
    /// differs. SetCurrentSport then finds that the activity already matches that sport, so it does
    /// not recurse. Order and movement variation are cleared on every call, even when the activity
    /// is unchanged.
    /// </summary>
    public void SetCurrentActivity(ActivityEnum activity)
    {
        _settingsModel.General.UpdateAndSaveIfNeeded(
            v => v.Activity,
            activity);

        if (_currentActivity.Value != activity)
        {
            _currentActivity.Value = activity;
            var newSport = SportFallbackLogic.GetDefaultSportByActivity(activity);
            if (_currentSport.Value != newSport)
            {
                SetCurrentSport(newSport);
            }

            // The tracking task is not awaited; only exceptions thrown while starting it are
            // caught inside.
            _ = TrackActivitySelectionAsync(activity);
        }

        _currentActivityOrder.Value = null;
        _currentMovementVariation.Value = null;
    }

    /// <summary>
    /// Order and variation must be set after the call above, because that call clears both.
    /// </summary>
    public void SetCurrentActivity(ActivityEnum activity, int? activityOrder, MovementVariationEnum? movementVariation)
    {
        SetCurrentActivity(activity);
        _currentActivityOrder.Value = activityOrder;
        _currentMovementVariation.Value = movementVariation;
    }

    /// <summary>
    /// The analytics description falls back to the enum name when the activity has no entry in
    /// ActivityDescription.Activities.
    /// </summary>
    private Task TrackActivitySelectionAsync(ActivityEnum activity)
    {
        try
        {
            var activityName = activity.ToString();

            string activityDescription;
            if (MelraLin.MotionCatalyst.DomainModel.ActivityDescription.Activities.TryGetValue(activity, out var desc))
            {
                activityDescription = desc.Description;
            }
            else
            {
                activityDescription = activityName;
            }

            return _analyticsFactory
                .CreateForFeatureUsage()
                .CollectFeatureUsageAsync(
                    FeatureUsageCategoryEnum.Capture,
                    FeatureUsageEnum.ActivitySport,
                    FeatureUsageActionEnum.Add,
                    $"Activity: {activityName}",
                    $"Description: {activityDescription}");
        }
        catch (Exception ex)
        {
            Log.Model.Warn($"Failed to track activity selection: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The new sport is stored before the nested call. If the current activity's default sport
    /// differs from it, the sport's default activity is chosen, and that call changes the sport
    /// again only if the fallback activity maps back to a different sport.
    /// </summary>
    public void SetCurrentSport(SportEnum sport)
    {
        _settingsModel.General.UpdateAndSaveIfNeeded(
                    v => v.Sport,
                    sport);

        if (_currentSport.Value == sport)
        {
            return;
        }

        _currentSport.Value = sport;
        if (SportFallbackLogic.GetDefaultSportByActivity(_currentActivity.Value) != sport)
        {
            SetCurrentActivity(ActivityFallbackLogic.GetDefaultActivityEnumBySport(sport));
        }
    }

    public void SetAssessmentActivities(string testSetName, IEnumerable<ActivityWithOrder> activities)
    {
        _currentTestSetName.Value = testSetName;
        // Clearing and refilling inside one Edit gives subscribers a single change set instead of
        // an empty intermediate list.
        _activeActivities.Edit(sourceList =>
            {
                sourceList.Clear();
                sourceList.AddRange(activities);
            });
    }

    private bool SetLicensedInformation(SportEnum defaultSportForProduct)
    {
        var sportList = new List<SportEnum>
        {
            defaultSportForProduct
        };

        return SetLicensedInformation(sportList, defaultSportForProduct);
    }

    /// <summary>
    /// The current selection is kept when its sport is licensed and the pair is not the system
    /// default under GeneralSettingsConstants. Otherwise the product's default sport supplies a
    /// default activity, and the sport follows from that activity's fallback. Any exception yields
    /// false.
    /// </summary>
    private bool SetLicensedInformation(List<SportEnum> licensedSports, SportEnum defaultSportForProduct)
    {
        try
        {
            _licensedSports.Edit(sourceList =>
            {
                sourceList.Clear();
                sourceList.AddRange(licensedSports);
            });

            if (licensedSports.Contains(_currentSport.Value) && !GeneralSettingsConstants.IsUsingSystemDefaultSportAndActivity(_currentSport.Value, _currentActivity.Value))
            {
                return true;
            }

            var defaultActivityForSport = ActivityFallbackLogic.GetDefaultActivityEnumBySport(defaultSportForProduct);
            if (!_licensedActivities.Items.Contains(defaultActivityForSport))
            {
                Log.Model.Warn($"Default activity '{defaultActivityForSport}' for default sport for product '{defaultSportForProduct}' is not available in license. Using first licensed activity instead");
                // This relies on UpdateLicensedActivities having run first. With no licensed
                // activities, FirstOrDefault yields the enum's default value.
                defaultActivityForSport = _licensedActivities.Items.FirstOrDefault();
            }

            // While the system is running, the selection is never replaced here, so the license's
            // default is not applied until the next change when not running.
            if (_systemStateModel.SystemState != SystemStateEnum.Running)
            {
                SetCurrentActivity(defaultActivityForSport);
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    private void UpdateLicensedActivities()
    {
        // The query is lazy and is enumerated inside Edit, so it reads the license as it stands at
        // that moment.
        var validActivities = ValidActivitiesForLicense();
        _licensedActivities.Edit(sourceList =>
        {
            sourceList.Clear();
            sourceList.AddRange(validActivities);
        });
    }

    /// <summary>
    /// If ProductType includes the TelnoRen flag, TelnoRen wins over any other flags; every other
    /// value counts as Launch.
    /// </summary>
    private LicenseProducts DetermineLicensedProduct()
    {
        if (_licensedProductModel.ProductType.HasFlag(LicenseProducts.TelnoRen))
        {
            return LicenseProducts.TelnoRen;
        }

        return LicenseProducts.Launch;
    }

    private void UpdateLicensedInformation()
    {
        UpdateLicensedActivities();
        // With fewer than two licensed activities there is nothing to choose between, so the
        // selector is turned off.
        _supportsSportActivitySelector.Value = _licensedActivities.Items.Count() >= 2;
        var licenseProduct = DetermineLicensedProduct();
        OverrideSelectedSportAndActivityFromLicense(new(licenseProduct, _licensedProductModel.Branding.Value));
    }

    /// <summary>
    /// Keeps only recordable activities that also pass the license's feature check for each
    /// activity, and re-evaluates on every enumeration.
    /// </summary>
    private IEnumerable<ActivityEnum> ValidActivitiesForLicense()
    {
        return MelraLin.MotionCatalyst.DomainModel.ActivityDescription.Activities
            .Where(activity => activity.Value.Features.HasFlag(ActivityFeatureEnum.Recordable) &&
                               _licensedProductModel.Features.Activities.CheckActivityFeatureFlag(_licenseService.LicenseInformation, activity.Value.Activity))
            .Select(a => a.Value.Activity);
    }

    /// <summary>
    /// Only the assessment test set and its activities are reset; sport and activity stay as they
    /// are.
    /// </summary>
    public void Clear()
    {
        _currentTestSetName.Value = string.Empty;
        _activeActivities.Clear();
    }

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        // Lists active activities one per line, or "(none)" when the list is empty.
        sb.AppendLine($"Active Activities: {(_activeActivities.Items.Any() ? string.Join(Environment.NewLine, ActiveActivities.Items.Select(activity => activity)) : "(none)")}");
        sb.AppendLine($"Current Activity: {Activity}");

        return sb.ToString();
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cds.Dispose();
            _currentTestSetName?.Dispose();
            _currentActivity?.Dispose();
            _currentActivityOrder?.Dispose();
            _currentMovementVariation?.Dispose();
            _activeActivities?.Dispose();
            _currentSport.Dispose();
            _licensedSports.Dispose();
            _licensedActivities.Dispose();
            _supportsSportActivitySelector.Dispose();
            // Unsubscribing stops license changes from calling into lists that have already been
            // disposed.
            _licenseService.LicenseChanged -= UpdateLicensedInformation;
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
