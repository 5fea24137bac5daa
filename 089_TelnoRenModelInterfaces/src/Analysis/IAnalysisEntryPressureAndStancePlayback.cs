/*
 * Playback form of the pressure-and-stance entry for one take, adding a settable view port,
 * bookmarks and optional phase stance results.
 */
using System;
using System.Reactive.Disposables;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.Stance;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryPressureAndStancePlayback : IAnalysisEntryPressureAndStanceBase, IAnalysisEntryPlayback
{
	int TakeId { get; }

	MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort ViewPort { get; set; }

	IObservable<BookmarkList> Bookmarks { get; }

	IObservable<Optional<IPhaseStanceAnalysisResult>> PhaseStanceResults { get; }

	/// <summary>
	/// Takes the gap between sensor plates as a plain double with no unit type.
	/// </summary>
	void UpdateSensorPlateGap(double gap);
}
