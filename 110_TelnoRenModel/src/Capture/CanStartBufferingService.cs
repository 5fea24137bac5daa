/*
 * Checks the capture setup before buffering starts. It requires at least one enabled source that
 * is not a photo gate, then checks the enabled sources against the active sensor plate layout and
 * the hardware feature flags. It then runs one of two checks chosen by the activity. For throwing,
 * an enabled and connected force plate starts a review of the active student's center of mass and
 * foot length. For any other activity, an unlicensed launch monitor source turns launch monitor
 * support off in hardware settings. Both checks report to the user by sending a dialog message on
 * the default messenger instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaZa.LightingControl;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using UnitsNet;
using Length = UnitsNet.Length;

namespace TelnoRen.Model.Capture
{
    public sealed class CanStartBufferingService : ICanStartBufferingService
    {
        /// <summary>
        /// Reminder threshold: it is compared against the whole days since the student's latest
        /// session.
        /// </summary>
        private const int ComWarningNumberOfDays = 7;
        /// <summary>
        /// Foot length reported to the user when the student has none; with imperial units 26 cm is
        /// shown as 10.24".
        /// </summary>
        private const double DefaultFootLengthCm = 26d;

        private IFeatureFlagsModel _featureFlagsModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly ISportActivityModel _sportActivityModel;
        private readonly IDbRepository _repository;
        private readonly ISettingsModel _settingsModel;
        private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;

        public CanStartBufferingService(ISettingsModel settingsModel, IDbRepository dbRepository, IActiveStudentService activeStudentService,
            ISportActivityModel sportActivityModel, IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel, IFeatureFlagsModel featureFlagsModel)
        {
            _featureFlagsModel = featureFlagsModel;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
            _repository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _activeSensorPlateLayoutModel = activeSensorPlateLayoutModel ?? throw new ArgumentNullException(nameof(activeSensorPlateLayoutModel));
        }

        /// <summary>
        /// Disabled sources do not count, so a setup whose only enabled sources are photo gates
        /// throws NoDataSources.
        /// </summary>
        public void PreBufferingCheck(IReadOnlyList<ICaptureModelSource> captureSourcesItems)
        {
            if (captureSourcesItems.Where(source => source.IsEnabled)!.Where(v => v.DeviceType != DeviceType.PhotoGate).Count() == 0)
            {
                throw new CaptureModelExceptionType(CaptureModelExceptionTypeEnum.NoDataSources, null);
            }

            // Stays null when no layout is active, so the layout validation below runs without a
            // plate version.
            ISensorPlateVersionWithDeviceLayout sensorPlateVersionWithDeviceLayout = null;
            if (_activeSensorPlateLayoutModel.ActiveLayout.Latest() != null)
            {
                try
                {
                    sensorPlateVersionWithDeviceLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();
                }
                catch (ObjectDisposedException)
                {
                    // If the live layout has been disposed, the whole check ends here, skipping
                    // the layout validation and both activity checks.
                    return;
                }
            }
            CaptureSetupValidationHelper.ValidateDeviceLayoutAgainstSources(captureSourcesItems, sensorPlateVersionWithDeviceLayout ,_featureFlagsModel.Hardware.AreSensorPlatesSupported.Value, _featureFlagsModel.Hardware .IsDualPressurePlateSupported.Value);

            // The activity picks exactly one of the two follow-up checks below.
            var shouldCheckForceDepth = _sportActivityModel.Activity.Value == ActivityEnum.Throwing;

            if (shouldCheckForceDepth)
            {
                // Only a force plate that is both enabled and connected calls for the student data
                // check.
                if (captureSourcesItems.Any(captureSource
                        => captureSource is CaptureModelSourceForcePlate forcePlate && captureSource.IsEnabled && forcePlate.IsConnected))
                {
                    // Not awaited: the check completes after this method has returned and reports
                    // only through a dialog message, so buffering never waits on it.
                    CheckStudentCoMAndFootLength();
                }
            }
            else
            {
                // Matches only while launch monitor support is enabled in hardware settings;
                // IsLicensed is true for receivers that do not report a license state.
                if (captureSourcesItems.Any(captureSource => captureSource is CaptureModelSourceLaunchMonitor launch && !launch.IsLicensed
                        && _settingsModel.Hardware.LaunchMonitor.IsEnabled))
                {
                    _settingsModel.Hardware.UpdateAndSaveIfNeeded(v => v.LaunchMonitor.IsEnabled, false);
                    var msgToSend = new TelnoRenDialogMessage("Error",
                        "Your SkyTrak unit does not have a valid GIP/PIP subscription. In order to use the TelnoRen software " +
                        "together with your SkyTrak unit, you must purchase a GIP/PIP subscription at skytrakgolf.com", MessageBoxButton.OK,TelnoRenDialogsEnum.SkyTrakNoLicense);

                    Messenger.Default.Send(msgToSend);
                }
            }
        }

        /// <summary>
        /// Builds a single message from up to three notes and sends it only if at least one
        /// applies. The staleness note needs both an old session and a stored center of mass, and
        /// the missing-value note covers the opposite case, so at most one of those two appears.
        /// </summary>
        private async void CheckStudentCoMAndFootLength()
        {
            string msgText = string.Empty;
            var sessionDate = await _repository.DoReadOnlyAsync(db => db.GetLatestSessionDateForStudent(_activeStudentService.ActiveStudent.id));
            // Example: a latest session 8 days ago gives Days = 8, which is above 7, so the note
            // is added; exactly 7 days adds nothing.
            if ((DateTime.Now - sessionDate).Days > ComWarningNumberOfDays)
            {
                if (_activeStudentService.ActiveStudent.CenterOfMassZMm.HasValue)
                {
                    var com = Length.FromMillimeters(_activeStudentService.ActiveStudent.CenterOfMassZMm.Value);
                    // Example: 1000 mm is shown as "100 cm." in metric or as 39.37" otherwise,
                    // with at most two decimals.
                    string convertedValue = _settingsModel.General.Units == UnitSystemType.Metric ? com.Centimeters.ToString("0.##") + " cm." : com.Inches.ToString("0.##") + " \"";
                    msgText += $"It’s been a over week since you last did a take with this user, please verify that Center of Mass is correct.\n\n" +
                               $"Current Center of Mass is {convertedValue ?? "0"}\n\n";
                }
            }

            if (!_activeStudentService.ActiveStudent.CenterOfMassZMm.HasValue)
            {
                msgText += $"Center of Mass is not set, default value 0 will be used.\n";
            }

            // A foot length of zero is treated as not set.
            if (_activeStudentService.ActiveStudent.FootLengthMm == 0)
            {
                msgText += $"Foot length not set, default value {GetDefaultFootlength()} will be used.\n";
            }

            // When no note applied, no dialog is sent.
            if (!msgText.IsEmpty())
            {
                msgText += "\n Change info by editing student in the main menu.";
                var msgToSend = new TelnoRenDialogMessage("Please verify student info", msgText, MessageBoxButton.OK, TelnoRenDialogsEnum.CheckComAndFootLength);

                Messenger.Default.Send(msgToSend);
            }
        }

        private string GetDefaultFootlength()
        {
            // Any unit system other than metric shows inches; the inch text has no space before
            // the unit mark.
            return _settingsModel.General.Units != UnitSystemType.Metric ? Length.FromCentimeters(DefaultFootLengthCm).Inches.ToString("0.##") + "\"" : Length.FromCentimeters(DefaultFootLengthCm).Centimeters.ToString("0.##") + " cm";
        }
    }
}
