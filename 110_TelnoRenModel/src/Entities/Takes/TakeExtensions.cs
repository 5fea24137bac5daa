using System.Collections.Immutable;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.Utils.Types.Extensions;
using Microsoft.EntityFrameworkCore;
using MoreLinq;
using MotionCatalyst.Logging;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Activities;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Persistence.DB;


using UnitsNet;

using Session = MelraLin.DomainModel.Session;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.Entities.Takes;

public static class TakeExtensions
{
	public static Take AddNewTakeAndCreateStudentAndSessionIfNotFound(
		this IScDbContext context,
		int instructorId,
		Take take,
		int userLimitCount,
		FileInfo? filePath = null)
	{
		if(take.Session == null)
			throw new ArgumentNullException("Session");

		if(take.Session.Student == null)
			throw new ArgumentNullException("Student");

		// Students are matched by first name, last name and ReadOnly flag, and null names are
		// treated as empty. The quota check runs only when a new student would be created.
		var student = context.TryGetStudentByName(take.Session.Student.FirstName ?? "", take.Session.Student.LastName ?? "", take.Session.Student.ReadOnly);
		if(student == null)
		{
			// check to see if we are about to exceed the student quota
			context.CheckIfUserLimitReached(take, filePath, userLimitCount);

			context.AddStudentToInstructor(instructorId, take.Session.Student);
			student = take.Session.Student;
		}
		else
		{
			take.Session.Student = student;
		}

		// A session is reused only when it has exactly the same Date, not just the same day, for
		// the same student.
		var session = context.SessionStudents.FirstOrDefault(s => s.Date == take.Session.Date && s.Student.Id == student.Id);
		if(session == null)
		{
			context.AddSessionToStudent(student.Id, take.Session);
		}
		else
		{
			take.Session = session;
		}

		// now check to see if the take already exists
		var takes = context.Takes.Where(t => t.Date == take.Date).ToList();

		// we have to do it this way as EF doesn't appear to be doing a currently comparison
		var takeVideoName = take.Data.Videos.FirstOrDefault()?.Name;
		// The duplicate match is done in memory over takes with the same Date. A stored take with
		// no videos counts as a duplicate when the incoming take also has no video name.
		// Otherwise, both takes need a first video with the same name.
		var existingTake = takes.FirstOrDefault(t =>
		{
			if(t.Data.Videos.Count == 0)
			{
				// if the database record has no video data and we are trying to import a file without a video then
				// not enough info (allow if same start timestamp)
				if(take.Data.Videos.Count == 0 || takeVideoName == null)
				{
					// ReSharper disable once EntityFramework.UnsupportedServerSideFunctionCall
					return true;
				}
			}

			return t.Data.Videos.Count > 0 && !string.IsNullOrEmpty(takeVideoName) && t.Data.Videos.First().Name == takeVideoName;
		});


		if(existingTake != null)
		{
			throw new DatabaseWorkerException("Skipped (already imported)", filePath);
		}

		// add the new take
		context.AddNewTakeToStudentSession(take.Session.Id, take);

		return take;
	}


	/// <summary>
	/// Adds a take to the session.  If it doesn't exist
	/// </summary>
	/// <param name="context"></param>
	/// <param name="sessionId">the session can be either type student session or group</param>
	/// <param name="take"></param>
	/// <returns></returns>
	public static Take AddNewTakeToStudentSession(this IScDbContext context, int sessionId, Take take)
	{
		// Invalid input makes this method return the take unchanged without saving, so callers
		// cannot tell that nothing was stored.
		if(sessionId <= 0)
		{
			return take;
		}

		if(take == null)
		{
			return take;
		}

		if(!context.SessionStudents.Any(s => s.Id == sessionId))
		{
			return take;
		}

		// Check if a local entity with the same Id is already tracked
		if(take.Id > 0)
		{
			// If another instance with the same Id is already tracked, that instance is returned
			// instead. Attaching a second instance with the same key would throw.
			var trackedTake = context.Takes.Local.FirstOrDefault(x => x.Id == take.Id && !ReferenceEquals(x, take));
			if(trackedTake != null)
			{
				// Already tracking an entity with this Id, so skip!
				Log.Model.Warn("Already added.");
				return trackedTake;
			}
		}

		Log.Model.Debug($"AddNewTakeToStudentSession: Processing take [{take.Id}] with {take.Bookmarks?.Count ?? 0} bookmarks");

		// DON'T set the Session navigation property - causes issues with detached entities
		// Just set the foreign key directly
		take.Session = null;
		// Only the foreign key is set. A detached Session graph would otherwise be attached or
		// re-inserted along with the take.
		take.SessionId = sessionId;

		// Fix take associations (SaveChanges will handle attach/add based on entity state)
		FixTakeAssociationsBeforeSave(context, take);

		Log.Model.Debug($"AddNewTakeToStudentSession: After FixTakeAssociationsBeforeSave, take has {take.Bookmarks?.Count ?? 0} bookmarks");

		// Only add if not already tracked
		if(context.Entry(take).State == EntityState.Detached)
		{
			// A positive Id means the row exists, so Attach tracks it without an INSERT. Unsaved
			// takes are added.
			if(take.Id > 0)
			{
				// For detached entities, use Attach instead of Add
				context.Takes.Attach(take);
			}
			else
			{
				context.Takes.Add(take);
			}
		}

		// This runs after Attach/Add because adding the take can bring bookmarks into the tracker
		// that are not in the navigation collection. Running it earlier would miss those bookmarks
		// before SaveChanges.
		DeduplicateTrackedBookmarksForTake(context, take, "AddNewTakeToStudentSession(post-attach)");

		context.SaveChanges();

		Log.Model.Debug($"AddNewTakeToStudentSession: Added take [{take.Id}] to student session [{sessionId}].");

		return take;
	}

	public static void AssociateTakeWithGroupSession(this IScDbContext context, int groupSessionId, int takeId)
	{
		if(groupSessionId <= 0)
		{
			return;
		}

		if(takeId <= 0)
		{
			return;
		}

		var groupSession = context.SessionGroups.Find(groupSessionId);
		if(groupSession == null)
		{
			return;
		}

		// If the take is already a member, nothing is saved.
		if(groupSession.Takes.Any(t => t.Id == takeId))
		{
			return;
		}

		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		take.GroupSessionId = groupSessionId;
		groupSession.Takes.Add(take);

		context.Takes.UpdateAndSaveChanges(take);

		Log.Model.Debug($"Added take [{takeId}] to group session [{groupSessionId}].");
	}

	/// <summary>
	/// Container/grid overloads pass a tracked <see cref="SessionGroup"/> from <c>context.SessionGroups.Find</c>. Those entities are not loaded with
	/// <c>SessionGroup.Takes</c>, so <c>groupSession.Takes.Add(take)</c> can mark the group <see cref="EntityState.Added"/> retroactively and SaveChanges
	/// erroneously INSERTs a duplicate <c>SessionGroups</c> row while the PK insert still fails. Mutating the take here also guarantees bookmarks snapshot with the correct <c>GroupSessionId</c>.
	/// </summary>
	public static void AssociateTakeWithGroupSession(this IScDbContext context, SessionGroup groupSession, Take take)
	{
		ArgumentNullException.ThrowIfNull(groupSession);
		ArgumentNullException.ThrowIfNull(take);

		// Membership is checked by Id. A take that has not been saved yet (Id 0) would match any
		// other unsaved take already in the group.
		if(groupSession.Takes.Any(t => t.Id == take.Id))
		{
			return;
		}

		take.GroupSessionId = groupSession.Id;
		groupSession.Takes.Add(take);

		Log.Model.Debug($"Associated take [{take.Id}] with group session entity.");
	}

	public static void DeleteTakesFromGroup(this IScDbContext context, int groupId)
	{
		var takeIds = context.Takes.Where(t => t.GroupSession != null && t.GroupSession.StudentGroup.Id == groupId).Select(t => t.Id).ToList();
		context.DeleteTakes(takeIds);
	}

	public static void DeleteTake(this IScDbContext context, int takeId, bool deleteFiles = true)
	{
		if(takeId <= 0)
		{
			return;
		}

		var take = context.Takes.Find(takeId);

		if(take == null)
		{
			Log.Model.Warn(
				$"Take not found with id [{takeId}]."
			);

			return;
		}

		// include all related info for the delete
		// this is not a very elegant solution, but the lazy loading doesn't seem to be working, so we'll do it manually
		_ = take.Bookmarks.Count;
		_ = take.Stats;
		_ = take.Collect;
		_ = take.ShaftFitting;
		_ = take.DataVisualsCalibrationHistories.Count;

		if(take.Data != null)
		{
			_ = take.Data.Videos.Count;
			foreach(var videoClip in take.Data.Videos)
			{
				_ = videoClip.ForceVectorCalibration?.Points.Count;
				if(videoClip.LensIntrinsicsCorrection != null)
				{
					_ = videoClip.LensIntrinsicsCorrection.CameraMatrix.Count;
					_ = videoClip.LensIntrinsicsCorrection.DistortionCoefficients.Count;
				}
			}

			_ = take.Data.ForcePlates.Count;
			_ = take.Data.PressurePads.Count;
			_ = take.Data.MotionCaptures.Count;
			_ = take.Data.SensorPlate;

			if(take.Data.LaunchMonitor != null)
			{
				_ = take.Data.LaunchMonitor.StrokeData;
				_ = take.Data.LaunchMonitor.StrokeConditions;
			}
		}

		// The take is taken out of both session collections before Remove, so tracked parents do
		// not keep a reference to a deleted entity.
		take.Session?.Takes.Remove(take);

		take.GroupSession?.Takes.Remove(take);

		context.Takes.Remove(take);

		context.SaveChanges();
	}

	public static void DeleteTakes(this IScDbContext context, IEnumerable<int> takeIds)
	{
		foreach(var takeId in takeIds)
		{
			context.DeleteTake(takeId);
		}
	}

	public static Take? GetTake(this IScDbContext context, int takeId)
	{
		if(takeId <= 0)
		{
			return null;
		}

		return context.Takes.Find(takeId);
	}

	public static Take[] GetAllTakes(this IScDbContext context)
	{
		return context.Takes.ToArray();
	}

	public static TakeResult? GetTakeResult(this IScDbContext context, int takeId)
	{
		if(takeId <= 0)
		{
			return null;
		}

		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return null;
		}

		// For older data, the student session may not be associated with the take, so we need to set it here
		var session = take.Session;
		if(session == null && take.SessionId > 0)
		{
			session = context.SessionStudents.Find(take.SessionId.Value);
		}

		if(session == null)
		{
			throw new Exception("Data inconsistency, take not associated with a student session.");
		}

		if(session.Student == null)
		{
			throw new Exception("Data inconsistency, take not associated with a student.");
		}

		// get the stroke data
		var strokeData = take.Data.LaunchMonitor?.StrokeData;
		var launchData = strokeData?.LaunchData;
		var landingFlatImpact = strokeData?.LandingFlatImpact;

		var videoClips = take.Data.Videos?.ToList();

		var groupSessionId = take.GroupSessionId ?? take.GroupSession?.Id;

		// create take result
		return BuildTakeResult(
			context,
			take,
			session,
			groupSessionId,
			GetOwnClub(context, take),
			session.Student.FullName ?? "",
			take.IsLeftHanded,
			videoClips,
			launchData,
			landingFlatImpact);
	}

	/// <summary>
	/// Iterates sequentially with no EF materialized-list tier: each batch runs its own query as the caller advances the enumerator (e.g. log heartbeat between takes).
	/// </summary>
	public static IEnumerable<Take> GetTakesById(this IScDbContext context, IList<int>? takeIds)
	{
		if(takeIds is not null)
		{
			if(!takeIds.Any())
			{
				yield break;
			}

			// Process in batches to reduce memory footprint
			const int batchSize = 200;
			foreach(var batch in takeIds.Batch(batchSize))
			{
				var ids = batch.ToList();
				var takes = context.Takes
						.Where(t => ids.Contains(t.Id))
						.ToList();

				foreach(var take in takes)
				{
					yield return take;
				}
			}
		}
	}

	public static int GetTakesCount(this IScDbContext context)
	{
		return context.Takes.Count();
	}

	public static int GetTakesCountForSession(this IScDbContext context, ISession session)
	{
		if(session is SessionStudent ss)
		{
			return context.Takes.Count(t => t.Session != null && t.Session.Id == ss.Id);
		}

		if(session is SessionGroup sg)
		{
			return context.Takes.Count(t => t.GroupSession != null && t.GroupSession.Id == sg.Id);
		}

		throw new InvalidOperationException($"{nameof(GetTakesCountForSession)}: session={session}");
	}

	public static Take? GetTakeWithVideoAndData(this IScDbContext context, int takeId)
	{
		if(takeId <= 0)
		{
			return null;
		}

		var takes = context.Takes
								.AsNoTracking()
								.Include(i => i.Club)
								.Include(i => i.Session)
								.ThenInclude(i => i.Student)
								.Include(i => i.Data)
								.ThenInclude(i => i.Videos)
								.ThenInclude(i => i.LensIntrinsicsCorrection)
								.Include(i => i.Data)
								.ThenInclude(i => i.Videos)
								.ThenInclude(i => i.ForceVectorCalibration)
								.ThenInclude(i => i.Points)
								.Include(i => i.Data)
								.ThenInclude(i => i.SensorPlate)
								.Include(i => i.Data)
								.ThenInclude(i => i.ForcePlates)
								.Include(i => i.Data)
								.ThenInclude(i => i.PressurePads)
								.Include(i => i.Data)
								.ThenInclude(i => i.MotionCaptures)
								.Include(i => i.Data)
								.ThenInclude(i => i.LaunchMonitor)
								.ThenInclude(i => i!.StrokeData)
								.AsSplitQuery()
								.FirstOrDefault(t => t.Id == takeId);

		if(takes == null)
		{
			return null;
		}


		// The navigation is rebuilt sorted by Time, so callers get the bookmarks in chronological
		// order.
		var bookmarks = takes.Bookmarks.OrderBy(v => v.Time).ToList();
		takes.SetBookmarks(new(bookmarks));

		return takes;
	}

	public static void SaveTake(this IScDbContext context, Take take)
	{
		if(take == null)
		{
			return;
		}

		Log.Model.Debug("Saving take.");

		// Fix bookmark associations before saving
		FixTakeAssociationsBeforeSave(context, take);

		context.Takes.UpdateAndSaveChanges(take);
	}

	public static void SaveTake(this IScDbContext context, int takeId, Action<Take> updateFunc)
	{
		if(takeId <= 0)
		{
			return;
		}

		if(updateFunc == null)
		{
			return;
		}

		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		updateFunc(take);
		context.SaveTake(take);
	}

	public static void SaveTakeColumns(this IScDbContext context, int takeId, Action<Take> updateFunc)
	{
		ArgumentNullException.ThrowIfNull(updateFunc);

		if(takeId <= 0)
		{
			return;
		}

		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		// Only the tracked changes are saved. Associations are not repaired, unlike SaveTake.
		updateFunc(take);

		context.SaveChanges();
	}

	public static void SaveVideoToDatabase(this IScDbContext context, int studentId, Take take)
	{
		if(studentId <= 0)
		{
			return;
		}

		if(take == null)
		{
			return;
		}

		// validations
		var student = context.Students.Find(studentId);
		if(student == null)
		{
			return;
		}

		// now look to see if we have the session, if not create a new one for the student
		var takeSession = take.Session;
		// Sessions are matched by calendar day only. If the take has no session, a new Unknown
		// session is created on each call.
		var session = takeSession == null ? null : student.Sessions.FirstOrDefault(s => s.Date.Date.Equals(takeSession.Date.Date));
		if(session == null)
		{
			session = context.CreateSessionForStudent(student.Id, Session.SessionTypeEnum.Unknown, null, takeSession?.Date);
		}

		var studentLevel = session;

		// now add the new clip
		context.AddNewTakeToStudentSession(studentLevel.Id, take);
	}

	public static void UpdateSportForTake(this IScDbContext context, int takeId, SportEnum sport)
	{
		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		// if the sport has not changed then no need to do anything
		if(take.SportID == sport)
		{
			return;
		}

		// remove all bookmarks
		foreach(var bookmark in take.Bookmarks.ToList())
		{
			context.Bookmarks.Remove(bookmark);
		}

		take.Bookmarks.Clear();
		context.Takes.UpdateAndSaveChanges(take);

		// add presets
		foreach(var bookmark in BookmarkPresets.GetPresetForSport(sport).GetDefaultBookmarks(TimeSpanExtensions.s(3)))
		{
			take.Bookmarks.Add(bookmark);
		}

		take.SportID = sport;

		context.SaveTake(take);
	}

	public static void UpdateUserWeightForTake(this IScDbContext context, int takeId, Mass weight)
	{
		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		// no need to do anything
		if(take.UserWeight.HasValue)
		{
			// Weights within 1 gram of the stored value count as unchanged and are not saved.
			if(Math.Abs((take.UserWeight.Value - weight).Kilograms) < 0.001)
			{
				return;
			}
		}

		take.UserWeight = weight;

		context.SaveTake(take);
	}

	public static void UpdateCommentForTake(this IScDbContext context, int takeId, string comment)
	{
		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return;
		}

		take.Comment = comment;
		context.SaveTake(take);
	}

	private static void CheckIfUserLimitReached(this IScDbContext context, Take take, FileInfo? filePath, int userLimitCount)
	{
		// if the data is in demo mode we don't need to check the quota
		if(take.Session?.Student == null || take.Session.Student.ReadOnly)
		{
			return;
		}

		// ReSharper disable once EntityFramework.UnsupportedServerSideFunctionCall
		var numberOfStudents = context.Students.Count(s => !s.ReadOnly);
		if(numberOfStudents < userLimitCount)
		{
			return;
		}

		throw new DatabaseWorkerException("Skipped (user limit reached)", filePath);
	}

	/// <summary>
	/// Repairs navigations and tracker state before a save. A dangling ClubId is cleared, a new
	/// club is reused by type and name or inserted, and every child's back-reference is pointed at
	/// its parent.
	/// </summary>
	private static void FixTakeAssociationsBeforeSave(IScDbContext context, Take take)
	{
		if(take.Club == null && take.ClubId != null)
		{
			var existingClub = context.TryGetClub(take.ClubId.Value);
			if(existingClub == null)
			{
				take.ClubId = null;
			}
		}

		// A club with Id 0 is unsaved. Reusing an existing club with the same type and name avoids
		// inserting a duplicate row. Otherwise the club is inserted and saved at once, so it has
		// an Id before the take is saved.
		if(take.Club?.Id == 0)
		{
			var existingClub = context.TryGetClub(take.Club.Type, take.Club.Name);
			if(existingClub != null)
			{
				take.Club = existingClub;
			}
			else
			{
				context.Clubs.AddAndSaveChanges(take.Club);
			}
		}

		// A club instance that has an Id but is not tracked is replaced by the tracked or database
		// copy. If that copy is gone, ClubId is cleared so the save does not reference a missing
		// row.
		if(take.Club != null && take.Club.Id > 0)
		{
			var clubEntry = context.Entry(take.Club);
			if(clubEntry != null && clubEntry.State == EntityState.Detached)
			{
				var existingClub = context.TryGetClub(take.Club.Id);
				take.Club = existingClub;
				if(existingClub == null)
				{
					take.ClubId = null;
				}
			}
		}

		DeduplicateBookmarks(context, take, nameof(FixTakeAssociationsBeforeSave));

		// Fix ShaftFitting association
		if(take.ShaftFitting != null)
		{
			// A TakeId of 0 means the fitting has not been linked to a take yet, so the navigation
			// is set and EF fills the key. An existing fitting is left untouched.
			if(take.ShaftFitting.TakeId == 0)
			{
				// This is a new ShaftFitting, set the navigation property
				take.ShaftFitting.Take = take;
			}
		}

		var hardwareData = take.Data;
		if(hardwareData == null)
		{
			return;
		}

		// Set the backup relationship (FK)
		hardwareData.Take = take;

		// Fix VideoClip associations
		if(hardwareData.Videos != null)
		{
			foreach(var videoClip in hardwareData.Videos)
			{
				videoClip.HardwareData = hardwareData;

				// Fix ForceVectorCalibration associations
				if(videoClip.ForceVectorCalibration != null)
				{
					videoClip.ForceVectorCalibration.VideoClip = videoClip;

					// Fix ForceVectorCalibrationPoint associations
					foreach(var point in videoClip.ForceVectorCalibration.Points)
					{
						point.Calibration = videoClip.ForceVectorCalibration;
					}
				}

				// Fix LensIntrinsicsCorrection associations
				if(videoClip.LensIntrinsicsCorrection != null)
				{
					var lic = videoClip.LensIntrinsicsCorrection;
					lic.VideoClip = videoClip;

					// Explicitly ensure the LensIntrinsicsCorrection entity is properly handled
					// This fixes the foreign key constraint error by ensuring the parent entity exists
					if(lic.Id > 0)
					{
						var licEntry = context.Entry(lic);
						if(licEntry != null && licEntry.State == EntityState.Detached)
						{
							// If it's detached but has an Id, attach it as a regular entity (not Added state)
							context.LensIntrinsicsCorrections.Attach(lic);
						}
					}

					// Fix LensIntrinsicsCorrectionCameraMatrix associations
					foreach(var matrix in lic.CameraMatrix)
					{
						matrix.LensIntrinsicsCorrection = lic;
						if(matrix.Id > 0)
						{
							var matrixEntry = context.Entry(matrix);
							if(matrixEntry != null && matrixEntry.State == EntityState.Detached)
							{
								// Existing matrix and coefficient rows are marked Unchanged so
								// that saving the graph does not insert them again.
								matrixEntry.State = EntityState.Unchanged;
							}
						}
					}

					// Fix LensIntrinsicsCorrectionDistortionCoefficients associations
					foreach(var coefficient in lic.DistortionCoefficients)
					{
						coefficient.LensIntrinsicsCorrection = lic;
						if(coefficient.Id > 0)
						{
							var coefficientEntry = context.Entry(coefficient);
							if(coefficientEntry != null && coefficientEntry.State == EntityState.Detached)
							{
								coefficientEntry.State = EntityState.Unchanged;
							}
						}
					}
				}
			}
		}

		// Fix ForceData associations - now handled via HardwareData collection navigation
		if(hardwareData.ForcePlates != null)
		{
			foreach(var forceData in hardwareData.ForcePlates)
			{
				forceData.HardwareData = hardwareData;
			}
		}

		// Fix PressureData associations - now handled via HardwareData collection navigation
		if(hardwareData.PressurePads != null)
		{
			foreach(var pressureData in hardwareData.PressurePads)
			{
				pressureData.HardwareData = hardwareData;
			}
		}

		// Fix MotionCaptureData associations - now handled via HardwareData collection navigation
		if(hardwareData.MotionCaptures != null)
		{
			foreach(var motionCapture in hardwareData.MotionCaptures)
			{
				motionCapture.HardwareData = hardwareData;
			}
		}

		// Fix LaunchMonitorData associations
		FixLaunchMonitorDataAssociationsBeforeSave(hardwareData);
	}

	private static void FixLaunchMonitorDataAssociationsBeforeSave(HardwareData hardwareData)
	{
		var launchMonitorData = hardwareData.LaunchMonitor;
		if(launchMonitorData == null)
		{
			return;
		}

		// Set the backup relationship
		launchMonitorData.HardwareData = hardwareData;

		// Fix StrokeConditions associations
		if(launchMonitorData.StrokeConditions != null)
		{
			launchMonitorData.StrokeConditions.LaunchMonitorData = launchMonitorData;
		}

		// Fix StrokeData associations
		if(launchMonitorData.StrokeData != null)
		{
			launchMonitorData.StrokeData.LaunchMonitorData = launchMonitorData;
		}
	}

	/// <summary>
	/// Keeps the first bookmark seen for each TypeID and removes the later ones from the take. It
	/// also points every kept bookmark's Take back at this take, so a bookmark brought in from
	/// elsewhere is re-owned before saving.
	/// </summary>
	private static void DeduplicateBookmarks(IScDbContext context, Take take, string logContext)
	{
		if(take.Bookmarks == null)
		{
			return;
		}

		Log.Model.Trace($"{logContext}: Take [{take.Id}] has {take.Bookmarks.Count} bookmarks before processing");

		var seen = new Dictionary<Guid, Bookmark>();
		var duplicates = new List<Bookmark>();

		foreach(var bookmark in take.Bookmarks)
		{
			Log.Model.Trace($"  Bookmark: TypeID={bookmark.TypeID}, Name={bookmark.Name}, Id={bookmark.Id}");
			bookmark.Take = take;
			if(!seen.TryAdd(bookmark.TypeID, bookmark))
			{
				duplicates.Add(bookmark);
			}
		}

		if(duplicates.Count > 0)
		{
			Log.Model.Warn($"{logContext}: Found {duplicates.Count} duplicate bookmarks in collection");
			foreach(var bookmark in duplicates)
			{
				RemoveDuplicateBookmark(context, take, bookmark, logContext);
			}
		}

		Log.Model.Trace($"{logContext}: Take [{take.Id}] has {take.Bookmarks.Count} bookmarks after processing");
	}

	/// <summary>
	/// EF adds bookmarks to <see cref="IScDbContext.Bookmarks" /> when the parent <see cref="Take" /> is added, even though the navigation may already contain the same instances.
	/// The provider then inserts duplicates of <see cref="Bookmark.TypeID" /> for the same materialized take, violating <c>(GroupSessionId, TakeId)</c> on retransfer.
	/// </summary>
	private static void DeduplicateTrackedBookmarksForTake(IScDbContext context, Take take, string logContext)
	{
		if(take.Bookmarks == null)
		{
			return;
		}

		// The take's own collection is merged with tracked bookmarks that point at this take,
		// matched by reference or by TakeId. Duplicates are then found across both sources, not
		// just in the navigation.
		var bookmarksInTake = new List<Bookmark>(take.Bookmarks);

		foreach(var trackedBookmark in context.Bookmarks.Local.ToList())
		{
			if(!IsBookmarkForTake(trackedBookmark, take))
			{
				continue;
			}

			if(bookmarksInTake.Any(existing => ReferenceEquals(existing, trackedBookmark)))
			{
				continue;
			}

			bookmarksInTake.Add(trackedBookmark);
		}

		var seen = new Dictionary<Guid, Bookmark>();
		var duplicates = new List<Bookmark>();

		foreach(var bookmark in bookmarksInTake)
		{
			if(!seen.TryAdd(bookmark.TypeID, bookmark))
			{
				duplicates.Add(bookmark);
			}
		}

		if(duplicates.Count == 0)
		{
			return;
		}

		Log.Model.Warn($"{logContext}: Found {duplicates.Count} duplicate bookmarks in EF tracker");

		foreach(var bookmark in duplicates)
		{
			RemoveDuplicateBookmark(context, take, bookmark, logContext);
		}
	}

	/// <summary>
	/// A bookmark matches the take by reference, or by TakeId once the take has a real Id. An
	/// unsaved take (Id 0) therefore matches only by reference, which keeps stray bookmarks with
	/// TakeId 0 from matching.
	/// </summary>
	private static bool IsBookmarkForTake(Bookmark bookmark, Take take)
	{
		if(ReferenceEquals(bookmark.Take, take))
		{
			return true;
		}

		return take.Id > 0 && bookmark.TakeId == take.Id;
	}

	/// <summary>
	/// Unlinks a duplicate from the take and then moves its tracker state. A bookmark that was only
	/// Added is detached, so no INSERT is issued. One that already exists in the database is marked
	/// Deleted, so its row is removed.
	/// </summary>
	private static void RemoveDuplicateBookmark(IScDbContext context, Take take, Bookmark duplicate, string logContext)
	{
		var matching = take.Bookmarks.FirstOrDefault(bookmark => ReferenceEquals(bookmark, duplicate));
		if(matching != null)
		{
			take.Bookmarks.Remove(matching);
		}

		if(ReferenceEquals(duplicate.Take, take))
		{
			duplicate.Take = null;
		}

		// The foreign key is cleared when the take is still unsaved (Id <= 0) or when it points at
		// this take. A key that belongs to a different take is left as it is.
		if(take.Id <= 0 || duplicate.TakeId == take.Id)
		{
			duplicate.TakeId = null;
		}

		var entry = context.Entry(duplicate);
		if(entry.State == EntityState.Added)
		{
			entry.State = EntityState.Detached;
		}
		else if(entry.State != EntityState.Detached)
		{
			entry.State = EntityState.Deleted;
		}

		Log.Model.Warn(
				$"{logContext}: Removed duplicate bookmark: TypeID={duplicate.TypeID}, Name={duplicate.Name}, Id={duplicate.Id}");
	}

	private static Club? GetOwnClub(IScDbContext context, Take take)
	{
		if(take.Club != null)
		{
			return take.Club;
		}

		return take.ClubId is { } clubId ? context.TryGetClub(clubId) : null;
	}

	private static string GetClubNameToShow(IScDbContext context, Club? ownClub)
	{
		// A take with no club shows the name of the Driver club with the lowest Id. If there is no
		// such club, it shows an empty string.
		return ownClub?.Name ??
			context.Clubs.Where(c => c.Type == ClubTypeEnum.Driver).OrderBy(c => c.Id).Select(c => c.Name)
				.FirstOrDefault() ??
			"";
	}

	public static string? GetClubNameToShow(this IScDbContext context, int takeId)
	{
		if(takeId <= 0)
		{
			return "";
		}

		var take = context.Takes.Find(takeId);
		if(take == null)
		{
			return "";
		}

		var ownClub = GetOwnClub(context, take);

		return GetClubNameToShow(context, ownClub);
	}



	/// <summary>
	/// Builds the summary for one take. An Unspecified activity is replaced by the sport default
	/// and written back to the database, so reading a result can change stored data.
	/// </summary>
	private static TakeResult BuildTakeResult(
		IScDbContext context,
		Take t,
		SessionStudent session,
		int? groupSessionId,
		Club? ownClub,
		string studentName,
		bool isLeftHanded,
		IList<VideoClip>? clips,
		LaunchData? launchData,
		LandingData? landingFlatImpact)
	{
		var activity = t.Activity;
		if (activity == ActivityEnum.Unspecified)
		{
			activity = MelraLin.Common.ActivityFallbackLogic.GetDefaultActivityEnumBySport(t.SportID);
			context.UpdateActivityForTake(t.Id, activity);
		}

		var result = new TakeResult
			{
				ClubID = ownClub?.Id,
				ClubName = GetClubNameToShow(context, ownClub),
				Comments = t.Comment,
				Rating = (TelnoRen.Model.Interfaces.RatingEnum)t.Rating,
				Date = t.Date,
				GroupSessionID = groupSessionId,
				Id = t.Id,
				IsStudentLeftHanded = isLeftHanded,
				Recorded = t.Date,
				SessionDate = session.Date,
				SessionMode = session.Type is Session.SessionTypeEnum.Scanned or Session.SessionTypeEnum.Fitting
					? SessionModeEnum.Fitting
					: SessionModeEnum.Training,
				StudentSessionID = session.Id,
				StudentName = studentName,
				VideoClips = clips?.ToList(),
				Sport = t.SportID,
				Activity = activity,
				LaunchMonitorType = t.Data.LaunchMonitor?.DeviceType ?? MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.Unknown,
				PelviRaShaft =
					Enum.TryParse(t.ShaftFitting?.Shaft, true, out MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum shaft)
						? shaft
						: (MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum?)null,
				StationId = t.StationId
			};

		// update the take result
		result.UpdateWithLaunchData(launchData);
		result.UpdateWithLandingData(landingFlatImpact);

		return result;
	}

	public static void UpdateWithLandingData(this TakeResult result, LandingData? landingData)
	{
		// A carry of zero, a negative carry, or no carry leaves Carry unset. Values are read as
		// meters; for example, 150 becomes 150 m.
		if(landingData?.Carry is > 0)
		{
			result.Carry = Length.FromMeters(landingData.Carry.Value);
		}
	}

	public static void UpdateWithLaunchData(this TakeResult result, LaunchData? launchData)
	{
		if(launchData == null)
		{
			return;
		}

		// Each reading is copied only when present, so missing values keep whatever the result
		// already held. SmashFactor is the exception and is always overwritten, even with null.
		if(launchData.SpinAxisVertical != null)
		{
			result.SpinAxisRoll = Angle.FromDegrees(launchData.SpinAxisVertical.Value);
		}

		if(launchData.SpinAxisHorizontal != null)
		{
			result.SpinAxisYaw = Angle.FromDegrees(launchData.SpinAxisHorizontal.Value);
		}

		if(launchData.SpinRate != null)
		{
			// Spin values are read as revolutions per minute and speeds as meters per second. For
			// example, a ball speed of 70 becomes 70 m/s.
			result.SpinRate = RotationalSpeed.FromRevolutionsPerMinute(launchData.SpinRate.Value);
		}

		if(launchData.BackspinMagnitude != null)
		{
			result.BackSpin = RotationalSpeed.FromRevolutionsPerMinute(launchData.BackspinMagnitude.Value);
		}

		if(launchData.SidespinMagnitude != null)
		{
			result.SideSpin = RotationalSpeed.FromRevolutionsPerMinute(launchData.SidespinMagnitude.Value);
		}

		result.SmashFactor = launchData.SmashFactor;

		if(launchData.BallSpeed != null)
		{
			result.BallSpeed = Speed.FromMetersPerSecond(launchData.BallSpeed.Value);
		}

		if(launchData.ClubSpeed != null)
		{
			result.ClubSpeed = Speed.FromMetersPerSecond(launchData.ClubSpeed.Value);
		}

		if(launchData.BallVerticalAngle != null)
		{
			result.LaunchAngle = Angle.FromDegrees(launchData.BallVerticalAngle.Value);
		}
	}
}
