/*
 * Reads, writes and deletes camera view calibrations in one of two stores. Overloads without a
 * station id use the calibration held on each video source in the video capture settings.
 * Overloads taking a station id go through the station calibration settings, keyed by source
 * identifier and station. Each mutating method saves its store after changing it, and both update
 * paths convert progress entries through ToCalibration.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.Model.Collect.Video;
public sealed class VisualizationCalibrationSerializationService : IVisualizationCalibrationSerializationService
{
    private readonly VideoCaptureSettings _videoCaptureSettings;
    private readonly StationCalibrationSettings _stationCalibrationSettings;

    public VisualizationCalibrationSerializationService(VideoCaptureSettings videoCaptureSettings, StationCalibrationSettings stationCalibrationSettings)
    {
        // Both settings objects are required; a null one throws before any field is set.
        ArgumentNullException.ThrowIfNull(videoCaptureSettings);
        ArgumentNullException.ThrowIfNull(stationCalibrationSettings);

        _videoCaptureSettings       = videoCaptureSettings;
        _stationCalibrationSettings = stationCalibrationSettings;
    }

    /// <summary>
    /// Does nothing, and saves nothing, when no video source has the view's source identifier.
    /// Otherwise it clears that source's calibration and saves.
    /// </summary>
    public void DeleteCalibration(DataVisualViewIdentifier identifier)
    {
        var videoSource = _videoCaptureSettings.AllVideoSources().ToList().FirstOrDefault(f => f.Identifier == identifier.VideoSourceIdentifier);
        if (videoSource == null)
        {
            return;
        }

        videoSource.ViewCalibration = null;
        _videoCaptureSettings.Save();
    }

    public void DeleteCalibration(DataVisualViewIdentifier identifier, Guid stationId)
    {
        _stationCalibrationSettings.RemoveCalibration(identifier.VideoSourceIdentifier, stationId);
        _stationCalibrationSettings.Save();
    }

    public ViewCalibration? GetCalibrationForCamera(string identifier)
    {
        return _videoCaptureSettings.AllVideoSources().FirstOrDefault(f => f.Identifier == identifier)?.ViewCalibration;
    }

    public ViewCalibration? GetCalibrationForCamera(string identifier, Guid stationId)
    {
        return _stationCalibrationSettings.GetCalibration(identifier, stationId);
    }

    /// <summary>
    /// Sources are looked up in a list fetched once before the loop. Progress entries with no
    /// matching source are skipped, and a later entry for the same source overwrites an earlier
    /// one. The settings are saved even when nothing matched.
    /// </summary>
    public void UpdateCalibration(List<ViewCalibrationProgress> calibrationProgress)
    {
        var sources = _videoCaptureSettings.AllVideoSources().ToList();
        foreach (var calibration in calibrationProgress)
        {
            var source = sources.FirstOrDefault(f => f.Identifier == calibration.Identifier.VideoSourceIdentifier);
            if (source != null)
            {
                source.ViewCalibration = ToCalibration(calibration);
            }
        }

        _videoCaptureSettings.Save();
    }

    public void UpdateCalibration(List<ViewCalibrationProgress> calibrationProgress, Guid stationId)
    {
        foreach (var p in calibrationProgress)
        {
            _stationCalibrationSettings.SetCalibration(p.Identifier.VideoSourceIdentifier, stationId, ToCalibration(p));
        }

        _stationCalibrationSettings.Save();
    }

    /// <summary>
    /// Every converted calibration is marked calibrated, whatever the progress entry holds.
    /// </summary>
    private static ViewCalibration ToCalibration(ViewCalibrationProgress progress)
    {
        return new ViewCalibration
               {
                   IsCalibrated  = true,
                   Points        = progress.Points,
                   Origin        = progress.Origin,
                   LastUpdate    = progress.LastUpdate,
                   VideoRotation = progress.VideoRotation,
               };
    }
}
