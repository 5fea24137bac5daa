/*
 * Checks that a capture setup is valid before buffering starts, and warns the user through dialog
 * messages. PreBufferingCheck first runs the shared core check: there must be at least one enabled
 * non-camera source, the active station must pass the eligibility policy, and the device layout is
 * validated against the sources. It then branches on the activity. For golf with a connected,
 * enabled force plate, it starts an unawaited student-info check. For any other activity, an
 * unlicensed launch monitor with launch monitor hardware enabled has that setting turned off and
 * an error dialog sent. CheckCaptureSetup runs only the core check, and hard failures reach
 * callers as exceptions.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Model.Analysis.Live;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Capture;

public sealed class CanStartBufferingService : ICanStartBufferingService
{
    private IFeatureFlagsModel _featureFlagsModel;

    private IStationModel _stationModel;

    private readonly IActiveStudentService _activeStudentService;

    private readonly ISportActivityModel _sportActivityModel;

    private readonly IUnitOfWork _unitOfWork;

    private readonly ISettingsModel _settingsModel;

    private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;

    private readonly ICaptureEligibilityPolicy _captureEligibilityPolicy;

    /// <summary>
    /// Every dependency except the feature flags and station models is null-checked and throws
    /// ArgumentNullException.
    /// </summary>
    public CanStartBufferingService(ISettingsModel settingsModel, IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ISportActivityModel sportActivityModel, IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel, IFeatureFlagsModel featureFlagsModel, IStationModel stationModel, ICaptureEligibilityPolicy captureEligibilityPolicy)
    {
        _featureFlagsModel = featureFlagsModel;
        _stationModel = stationModel;
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException("activeStudentService");
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException("sportActivityModel");
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException("unitOfWork");
        _settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
        _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException("activeSensorPlateLayoutModel");
        _captureEligibilityPolicy = captureEligibilityPolicy ?? throw new ArgumentNullException(nameof(captureEligibilityPolicy));
    }

    public void PreBufferingCheck(IReadOnlyList<ICaptureModelSource> captureSourcesItems)
    {
        // A false result means the layout model was disposed, so the check ends silently;
        // validation failures have already been thrown out of the core check.
        if (!CheckCaptureSetupCore(captureSourcesItems))
        {
            return;
        }

        if (_sportActivityModel.Activity.Value == ActivityEnum.SportGolf)
        {
            if (captureSourcesItems.Any((ICaptureModelSource captureSource) => captureSource is CaptureModelSourceForcePlate captureModelSourceForcePlate && captureSource.IsEnabled && captureModelSourceForcePlate.IsConnected))
            {
                // The call is async void and is not awaited, so this method returns before any
                // student dialog is shown.
                CheckStudentCoMAndFootLength();
            }

            // The golf path always returns here, so the launch monitor licence check below only
            // runs for other activities.
            return;
        }

        if (captureSourcesItems.Any((ICaptureModelSource captureSource) => captureSource is CaptureModelSourceLaunchMonitor captureModelSourceLaunchMonitor && !captureModelSourceLaunchMonitor.IsLicensed && _settingsModel.Hardware.LaunchMonitor.IsEnabled))
        {
            // The same setting is one input of the launch monitor source's IsEnabled combination,
            // so that source also reads as disabled.
            _settingsModel.Hardware.UpdateAndSaveIfNeeded((HardwareSettings v) => v.LaunchMonitor.IsEnabled, newValue: false);
            TelnoRenDialogMessage message = new TelnoRenDialogMessage("Error", "Your SkyTrak unit does not have a valid GIP/PIP subscription. In order to use the TelnoRen software together with your SkyTrak unit, you must purchase a GIP/PIP subscription at skytrakgolf.com", MessageBoxButton.OK, TelnoRenDialogsEnum.LaunchMonitorLicenseDialog);
            // Only a dialog message is sent here, with no exception, so the caller carries on with
            // buffering.
            Messenger.Default.Send(message);
        }
    }

    public void CheckCaptureSetup(IReadOnlyList<ICaptureModelSource> captureSourcesItems)
    {
        CheckCaptureSetupCore(captureSourcesItems);
    }

    /// <summary>
    /// Returns true after all validation passes and false only when the layout model was disposed;
    /// every other failure is thrown.
    /// </summary>
    private bool CheckCaptureSetupCore(IReadOnlyList<ICaptureModelSource> captureSourcesItems)
    {
        // Enabled sources are counted excluding cameras: one enabled camera plus a disabled force
        // plate gives 0 and throws.
        if (captureSourcesItems.Where((ICaptureModelSource source) => source.IsEnabled).Count((ICaptureModelSource v) => v.DeviceType != DeviceType.Camera) == 0)
        {
            throw new CaptureModelExceptionType(CaptureModelExceptionTypeEnum.NoCaptureSourceEnabled);
        }

        // Stays null when there is no active layout, and the validator receives it as null.
        ISensorPlateVersionWithDeviceLayout dlayout = null;
        try
        {
            if (_activeSensorPlateLayoutModel.ActiveLayout.Latest() != null)
            {
                dlayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();
            }
        }
        catch (ObjectDisposedException)
        {
            return false;
        }

        // Eligibility runs before layout validation, so an eligibility failure is the exception
        // the caller sees.
        CheckCaptureEligibility();
        CaptureSetupValidationHelper.ValidateDeviceLayoutAgainstSources(captureSourcesItems, dlayout, _featureFlagsModel.Hardware.AreSensorPlatesSupported.Value, _featureFlagsModel.Hardware.IsDualPressurePlateSupported.Value, _stationModel.SensorPlateParticipation.Latest());
        return true;
    }

    public void CheckCaptureEligibility()
    {
        // Take(1).Wait() blocks until StationStates emits once and then picks the first active
        // state; with no active state, no eligibility check runs.
        StationState? value = _stationModel.StationStates.Take(1).Wait().FirstOrDefault((StationState s) => s.IsActive);
        if (value != null)
        {
            CaptureEligibilityResult captureEligibilityResult;
            try
            {
                captureEligibilityResult = _captureEligibilityPolicy.Evaluate(value);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, (StringIfNotFormattableStringAdapter)"CaptureEligibilityPolicy.Evaluate() threw — blocking capture (fail-closed)");
                throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.CheckFailed, CaptureBlockReasonExplainer.CheckFailed);
            }

            if (!captureEligibilityResult.IsEligible)
            {
                // The block reasons are logged comma-joined, and the exception carries them
                // explained for the user.
                Log.Model.Warn($"Capture blocked by eligibility policy: {string.Join(", ", captureEligibilityResult.BlockReasons)}");
                throw new CaptureSetupValidationException(LiveAnalysisFailureEnum.CheckFailed, CaptureBlockReasonExplainer.DescribeAll(captureEligibilityResult.BlockReasons));
            }
        }
    }

    /// <summary>
    /// Collects up to three warnings into one text and sends a single dialog only when the text is
    /// not empty.
    /// </summary>
    private async void CheckStudentCoMAndFootLength()
    {
        string text = string.Empty;
        DateTime lastDate;
        try
        {
            lastDate = await _unitOfWork.DoReadOnlyAsync((IScDbContext db) => db.GetLatestSessionDateForStudent(_activeStudentService.ActiveStudent.Id));
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, (StringIfNotFormattableStringAdapter)"Reading the latest session date for the student failed");
            return;
        }
        // TimeSpan.Days counts whole days: 7 days 20 hours gives 7 and no warning, while 8 days
        // gives a warning.
        if ((DateTime.Now - lastDate).Days > 7)
        {
            CenterOfMass? centerOfMass = _activeStudentService.ActiveStudent.CenterOfMass;
            if (centerOfMass != null && centerOfMass.Z.HasValue)
            {
                UnitsNet.Length value = _activeStudentService.ActiveStudent.CenterOfMass.Z.Value;
                // Formatted in the user's unit system with up to two decimals, for example "95
                // cm." or "37.4 \"".
                string centerOfMassText = ((_settingsModel.General.Units == UnitSystemType.Metric) ? (value.Centimeters.ToString("0.##") + " cm.") : (value.Inches.ToString("0.##") + " \""));
                text = text + "It’s been a over week since you last did a take with this user, please verify that Center of Mass is correct.\n\nCurrent Center of Mass is " + centerOfMassText + "\n\n";
            }
        }

        CenterOfMass? centerOfMass2 = _activeStudentService.ActiveStudent.CenterOfMass;
        // A null CenterOfMass adds no message; only a center of mass without a Z value does.
        if (centerOfMass2 != null && !centerOfMass2.Z.HasValue)
        {
            text += "Center of Mass is not set, default value 0 will be used.\n";
        }

        // With a zero tolerance, Equals matches only a foot length of exactly zero.
        if (_activeStudentService.ActiveStudent.FootLength.Equals(UnitsNet.Length.Zero, UnitsNet.Length.Zero))
        {
            text = text + "Foot length not set, default value " + GetDefaultFootlength() + " will be used.\n";
        }

        if (!text.IsEmpty())
        {
            text += "\n Change info by editing student in the main menu.";
            TelnoRenDialogMessage message = new TelnoRenDialogMessage("Please verify student info", text, MessageBoxButton.OK, TelnoRenDialogsEnum.CheckStudentDialog);
            Messenger.Default.Send(message);
        }
    }

    /// <summary>
    /// Formats a fixed 26 cm for display; in imperial units 26 / 2.54 = 10.236 inches, which gives
    /// "10.24\"".
    /// </summary>
    private string GetDefaultFootlength()
    {
        if (_settingsModel.General.Units == UnitSystemType.Metric)
        {
            return UnitsNet.Length.FromCentimeters(26.0).Centimeters.ToString("0.##") + " cm";
        }

        return UnitsNet.Length.FromCentimeters(26.0).Inches.ToString("0.##") + "\"";
    }
}
