/*
 * Groups the analyses of one take behind one ICancelable object: angular momentum, phase stance,
 * bookmarks, stance, center of pressure, golf swing, initial center of mass, metrics, weight,
 * PelviRa, vertical velocity and torque, plus the data view they read and the creation time.
 */
using System;
using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface ITakeAnalysis : ICancelable
{
    IAngularMomentumAnalysis AngularMomentum { get; }
    IPhaseStanceAnalysisPlayback PhaseStance { get; }
    IBookmarksModel Bookmarks { get; }
	IStanceAnalysisPlayback Stance { get; }
    ICenterOfPressureAnalysis CenterOfPressure { get; }
    DateTimeOffset Created { get; }
    ITakeDataView DataView { get; }
    IGolfSwingAnalysis GolfSwing { get; }
    IInitialCenterOffMassAnalysis InitialCenterOfMass { get; }
    /// <summary>
    /// Metrics and PelviRa are settable, so they can be replaced after construction.
    /// </summary>
    IMetricsModel Metrics { get; set; }
    IPersonWeightAnalysis PersonWeight { get; }
	/// <summary>
	/// Like Metrics, this has a setter, so the instance can be swapped after the take analysis
	/// exists, and any holder of the earlier reference keeps the old object.
	/// </summary>
	IPelviRaAnalysis PelviRa { get; set; }
    int TakeId { get; }
    MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum TakeType { get; }
    IVerticalVelocityAnalysis VerticalVelocity { get; }

	ITorquePersonZAnalysis TorquePersonZAnalysis { get; }
    IFrontalPlaneTorqueView FrontalPlaneTorqueView { get; }
}
