/*
 * Declares the application's database context as one typed entity set per domain entity, each an
 * ICustomDbSet that layers add, update, remove, upsert and detached lookups over LINQ querying. It
 * extends IDbContext, so changes made through these sets are committed with the inherited
 * SaveChanges or SaveChangesAsync. The seeder and every unit-of-work callback receive this
 * interface and reach the tables only through these properties.
 */
#region Directives

using MelraLin.MotionCatalyst.Contexts.Interfaces.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Activities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.TestSets;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

#endregion

namespace MelraLin.MotionCatalyst.Contexts.Interfaces;

public interface IScDbContext : IDbContext
{
	#region Variables

	/// <summary>
	/// Each set is get-only, so callers query and change rows through the returned ICustomDbSet but
	/// cannot replace the set itself.
	/// </summary>
	ICustomDbSet<ActivityFavorite> ActivityFavorites { get; }

	ICustomDbSet<Club> Clubs { get; }

	ICustomDbSet<Take> Takes { get; }

	ICustomDbSet<Bookmark> Bookmarks { get; }

	ICustomDbSet<Student> Students { get; }

	ICustomDbSet<Instructor> Instructors { get; }

	ICustomDbSet<Lesson> Lessons { get; }

	ICustomDbSet<TakeCollect> TakeCollects { get; }

	ICustomDbSet<VideoClip> VideoClips { get; }

	ICustomDbSet<SessionGroup> SessionGroups { get; }

	ICustomDbSet<SessionStudent> SessionStudents { get; }

	ICustomDbSet<StudentGroup> StudentGroups { get; }

	ICustomDbSet<StrokeData> StrokesData { get; }

	/// <summary>
	/// The property shares its name with the ForceData entity type it holds, so inside implementing
	/// classes the bare name resolves to the property.
	/// </summary>
	ICustomDbSet<ForceData> ForceData { get; }

	ICustomDbSet<HardwareData> HardwareData { get; }

	ICustomDbSet<PressureData> PressureData { get; }

	ICustomDbSet<MotionCapture> MotionCaptures { get; }

	ICustomDbSet<SensorPlateData> SensorPlateData { get; }

	ICustomDbSet<LaunchMonitorData> LaunchMonitorData { get; }

	ICustomDbSet<TestSet> TestSets { get; }

	ICustomDbSet<ForceVectorCalibration> ForceVectorCalibrations { get; }

	ICustomDbSet<DataVisualsCalibrationHistory> DataVisualsCalibrationHistories { get; }

	ICustomDbSet<ShaftFitting> ShaftsFitting { get; }
	ICustomDbSet<LensIntrinsicsCorrection> LensIntrinsicsCorrections { get; }

	/// <summary>
	/// Typed like TakeCollects above, so both property names expose TakeCollect entities through an
	/// ICustomDbSet&lt;TakeCollect&gt;.
	/// </summary>
	ICustomDbSet<TakeCollect> TakesCollects { get; }

	ICustomDbSet<TakeStats> TakesStats { get; }

	#endregion
}
