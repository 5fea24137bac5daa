/*
 * Tracks calibration of a view port's data visuals: Initialize seeds it with a view port, a system
 * state and existing progress, then automatic or manual calibration starts, progress points are
 * added per visual, and Finish ends the run. Status, save readiness, last update time and the
 * progress lists for view ports A and B are published as observables.
 */
using System;
using System.Collections.Generic;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

public interface ICalibrationModel : IDisposable
{
    public int ClicksNeededForCalibration { get; }
    IObservable<CalibrationStatusEnum> CalibrationStatus { get; }
    IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortA { get; }
    IObservableList<ViewCalibrationProgress> CalibrationProgressViewPortB { get; }
    IObservable<bool> CanSave { get; }
    IObservable<bool> IsSetUp { get; }
    IObservable<DateTime> LastUpdate { get; }
    IObservable<bool> CalibrationChangedSinceCapture { get; }
    void Initialize(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort, MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum state, IEnumerable<ViewCalibrationProgress> calibration);
    void StartAutomaticCalibration();
    void StartManualCalibration();
    void Finish();
    void ResetProgress();
    void Delete(DataVisualViewIdentifier identifier);
    /// <summary>
    /// Each update carries a point together with its origin for the identified visual.
    /// </summary>
    void UpdateProgress(DataVisualViewIdentifier identifier, PointF point, PointF origin);
}
