/*
 * Loads all data files referenced by a take into memory and pairs them with the take. Each force
 * plate entry and pressure pad entry that has a file path is loaded and corrected for the take's
 * sensor plate version. An entry that fails is dropped and recorded as a TakeDataLoadFailure with
 * its kind, reason and path, so one bad file does not stop the others. Launch monitor trajectories
 * and motion capture come from the service's TryGet methods. Everything, including the failure
 * list, is combined into TakeData and returned with the take.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Wrappers;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Wrappers;

public static class TakeWithDataExtensions
{
    public static ITakeWithData GetTakeWithData(this ITakeDataFilesService takeDataFilesService, Take take)
    {
        ArgumentNullException.ThrowIfNull(take);

        // A missing sensor plate is looked up as version 0. If the lookup gives null, every force
        // or pressure entry below throws MalformedTakeException and is recorded as Malformed,
        // while a take with neither kind of entry still loads.
        var sensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(take.Data.SensorPlate?.Version ?? 0);

        // Filled as a side effect inside the Select lambdas below; each ToList runs them eagerly,
        // so the list is complete before TakeData is built.
        var loadFailures = new List<TakeDataLoadFailure>();

        // Entries with a null or empty path are skipped silently and get no failure record.
        List<ForceDataWithId> forcePlatesData = take.Data.ForcePlates
            .Where(entity => !string.IsNullOrEmpty(entity.FilePathAbsolute))
            .Select(entity =>
            {
                try
                {
                    // The throw happens inside the try, so the MalformedTakeException handler
                    // below records it against this entry's path.
                    var versions = sensorPlateVersion?.ForcePlate
                        ?? throw new MalformedTakeException("Take contains force data, but the take sensor plate version does not define a force plate version")
                            .AddData(take.Data.SensorPlate?.Version, "take.Data.SensorPlate?.Version");

                    var forcePlateId = ForcePlateIdentifier.FromStringId(entity.ForcePlateId);

                    // A missing or unparsable id does not fail the entry; a placeholder identifier
                    // using the version's device type lets loading continue.
                    if (forcePlateId == null)
                    {
                        Log.Model.Warn("Take forceplate entry does not have ID");

                        forcePlateId = new ForcePlateIdentifier("ForcePlateIdentifier-NotSet", versions.MeasurementDeviceType);
                    }

                    var forceData = takeDataFilesService.TryGetForceData(
                        entity.FilePathAbsolute,
                        forcePlateId,
                        entity.LayoutDeviceId,
                        out var offset);

                    // The offset returned by the force data read is passed into the corrections
                    // together with the sensor plate version.
                    return takeDataFilesService.ApplyForceDataCorrections(forceData, SensorPlateVersions.GetFromVersionNumber(take.Data.SensorPlate?.Version), offset);
                }
                catch (MalformedTakeException e)
                {
                    Log.Model.Warn(e, $"Take file is malformed: {entity.FilePathAbsolute}");
                    loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.ForceData, TakeDataLoadFailureReason.Malformed, entity.FilePathAbsolute));
                    return null;
                }
                catch (FileNotFoundException e)
                {
                    Log.Model.Warn(e, $"File does not exist: {entity.FilePathAbsolute}");
                    loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.ForceData, TakeDataLoadFailureReason.FileNotFound, entity.FilePathAbsolute));
                    return null;
                }
                catch (Exception e)
                {
                    Log.Model.Error(e, $"Failed to load: {entity.FilePathAbsolute}");
                    loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.ForceData, TakeDataLoadFailureReason.Malformed, entity.FilePathAbsolute));
                    return null;
                }
            })
            .Where(data => data != null)
            .ToList()!;

        List<PressureDataWithPlateId> pressureData = take.Data.PressurePads
            .Where(entity => !string.IsNullOrEmpty(entity.FilePathAbsolute))
            .Select(entity =>
            {
                try
                {
                    var versions = sensorPlateVersion?.PressurePad
                        ?? throw new MalformedTakeException("Take contains pressure data, but the take sensor plate version does not define a pressure plate version")
                            .AddData(take.Data.SensorPlate?.Version, "take.Data.SensorPlate?.Version");

                    var pressurePadId = PressurePadIdentifier.FromStringId(entity.PressurePadId);

                    if (pressurePadId == null)
                    {
                        Log.Model.Warn("Take pressurepad entry does not have ID");

                        pressurePadId = new PressurePadIdentifier("PressurePadIdentifier-NotSet", versions.MeasurementDeviceType);
                    }

                    var pressureData = takeDataFilesService.TryGetPressureData(
                        entity.FilePathAbsolute,
                        pressurePadId,
                        versions!,
                        entity.LayoutDeviceId,
                        take.Data.IsLeftHanded);

                    // The pressure read signals failure through null Data rather than by throwing.
                    // File existence then picks the reason: a missing path gives FileNotFound,
                    // while an existing but unreadable file gives Malformed.
                    if (pressureData.Data == null)
                    {
                        var fileExists = File.Exists(entity.FilePathAbsolute);
                        if (!fileExists)
                        {
                            Log.Model.Warn($"File does not exist: {entity.FilePathAbsolute}");
                        }

                        loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.PressureData, fileExists ? TakeDataLoadFailureReason.Malformed : TakeDataLoadFailureReason.FileNotFound, entity.FilePathAbsolute));
                        return null;
                    }

                    return takeDataFilesService.ApplyPressureDataCorrections(pressureData, SensorPlateVersions.GetFromVersionNumber(take.Data.SensorPlate?.Version));
                }
                catch (MalformedTakeException e)
                {
                    Log.Model.Warn(e, $"Take file is malformed: {entity.FilePathAbsolute}");
                    loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.PressureData, TakeDataLoadFailureReason.Malformed, entity.FilePathAbsolute));
                    return null;
                }
                catch (Exception e)
                {
                    Log.Model.Error(e, $"Failed to load: {entity.FilePathAbsolute}");
                    loadFailures.Add(new TakeDataLoadFailure(TakeDataFileKind.PressureData, TakeDataLoadFailureReason.Malformed, entity.FilePathAbsolute));
                    return null;
                }

            })
            .Where(data => data != null)
            .ToList()!;

        // Stays null when the take has no launch monitor record.
        InMemoryLaunchMonitorData? launchMonitorData = null;
        if (take.Data.LaunchMonitor != null)
        {
            var ballTrajectory = takeDataFilesService.TryGetBallTrajectory(take.Data.LaunchMonitor.BallTrajectoryFilePathAbsolute);
            var clubTrajectory = takeDataFilesService.TryGetClubTrajectory(take.Data.LaunchMonitor.ClubTrajectoryFilePathAbsolute);
            launchMonitorData = new InMemoryLaunchMonitorData(take.Data.LaunchMonitor, ballTrajectory, clubTrajectory);
        }
        // Motion capture is loaded from the whole capture collection, and its failures are not
        // added to loadFailures.
        var motionCaptureData = takeDataFilesService.TryGetMotionCapture(take.Data.MotionCaptures);

        var takeData = new TakeData(forcePlatesData, pressureData, launchMonitorData, motionCaptureData, loadFailures);

        return new TakeWithData(take, takeData);
    }
}
