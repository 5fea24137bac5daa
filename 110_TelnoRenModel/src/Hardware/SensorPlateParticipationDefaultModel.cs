using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using System;

namespace TelnoRen.Model.Hardware;

/// <summary>
/// Defaults the station's sensor plate <see cref="SensorPlateParticipation"/> when a sensor plate version is
/// configured, so that using a sensor plate brings its data into calculation unless the user chose otherwise.
///
/// The user's own choice is preserved, both as the choice itself (the default is never applied over it) and by
/// a record kept in settings once the user has changed the value.
/// </summary>
public sealed class SensorPlateParticipationDefaultModel : IDisposable
{
   private readonly IStationModel _stationModel;
   private readonly StationSettings _stationSettings;

   private readonly DisposableGroup _cds = new();
   private SensorPlateParticipation? _lastKnownParticipation;
   private bool _applyingPlateDerivedDefault;
   private bool _isDisposed;

   public SensorPlateParticipationDefaultModel(
      IStationModel stationModel,
      ISensorPlateVersionModel sensorPlateVersionModel,
      StationSettings stationSettings)
   {
      _stationModel = stationModel ?? throw new ArgumentNullException(nameof(stationModel));
      ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
      _stationSettings = stationSettings ?? throw new ArgumentNullException(nameof(stationSettings));

      // Participation is subscribed first so its initial value is already known before a version
      // change can apply the default.
      _cds.Add(_stationModel.SensorPlateParticipation.SubCatchLog(OnParticipationChanged));
      _cds.Add(sensorPlateVersionModel.SelectedSensorPlateVersion.SubCatchLog(OnSensorPlateVersionChanged));
   }

   public void Dispose()
   {
      // A second Dispose does nothing; _isDisposed is set even if disposing the subscriptions
      // throws.
      if (_isDisposed)
         return;

      try
      {
         _cds.Dispose();
      }
      finally
      {
         _isDisposed = true;
      }
   }

   /// <summary>
   /// Changes of the participation value. The first value and a value equal to the last one known are not
   /// user intent. A value that differs from the last one known is user intent; a value that some code other
   /// than this type wrote counts as user intent too, erring toward preserving the user's settings.
   /// </summary>
   private void OnParticipationChanged(SensorPlateParticipation participation)
   {
      bool firstLoad = _lastKnownParticipation is null;

      // Nullable comparison: while _lastKnownParticipation is null this is false, so firstLoad
      // alone covers the first value.
      bool unchangedValueReapplied = _lastKnownParticipation == participation;

      // Updated before the early return so that the default written by this type also becomes the
      // last known value, and an identical later push is not taken as user intent.
      _lastKnownParticipation = participation;

      if (_applyingPlateDerivedDefault || firstLoad || unchangedValueReapplied)
         return;

      // Only a value that differs from the last known one reaches here; the log runs only when the
      // flag actually changed, so repeated user changes log once.
      if (_stationSettings.UpdateAndSaveIfNeeded(x => x.SensorPlateParticipationChosenByUser, true))
      {
         Log.Model.Info($"Sensor plate participation {participation} recorded as the user's choice; the plate-derived default no longer applies");
      }
   }

   /// <summary>
   /// Defaults the participation when a sensor plate version is configured, but only where the user has not
   /// recorded a choice and has not chosen the absent value themselves.
   /// </summary>
   private void OnSensorPlateVersionChanged(ISensorPlateVersion version)
   {
      if (version is null) // not yet resolved
         return;

      if (_stationSettings.SensorPlateParticipationChosenByUser) // the user's own setting governs
         return;

      // An absent setting is kept as the user's own choice even when the flag was never recorded.
      if (_stationSettings.SensorPlateParticipation == SensorPlateParticipationSetting.Absent) // deliberate
         return;

      Log.Model.Info($"Enabling sensor plate participation: sensor plate version {version.Version} is configured and the user has not chosen a participation value");

      // Set before the write so OnParticipationChanged, if the observable pushes synchronously,
      // skips this plate-derived value instead of recording it as the user's choice; the finally
      // clears it even when the write throws.
      _applyingPlateDerivedDefault = true;

      try
      {
         _stationModel.SetSensorPlateParticipation(SensorPlateParticipation.SensorPlateRollOverFull);
      }
      finally
      {
         _applyingPlateDerivedDefault = false;
      }
   }
}
