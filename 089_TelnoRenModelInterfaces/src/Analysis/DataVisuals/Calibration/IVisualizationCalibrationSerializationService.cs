/*
 * Stores and loads view calibrations keyed by a visual or camera identifier, and each operation
 * has an overload that also takes a station id.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

public interface IVisualizationCalibrationSerializationService
{
	void DeleteCalibration(DataVisualViewIdentifier identifier);

	void DeleteCalibration(DataVisualViewIdentifier identifier, Guid stationId);

	/// <summary>
	/// Cameras are looked up by a plain string identifier, not by a DataVisualViewIdentifier.
	/// </summary>
	ViewCalibration GetCalibrationForCamera(string identifier);

	ViewCalibration GetCalibrationForCamera(string identifier, Guid stationId);

	void UpdateCalibration(List<ViewCalibrationProgress> updatedCalibrations);

	void UpdateCalibration(List<ViewCalibrationProgress> updatedCalibrations, Guid stationId);
}
