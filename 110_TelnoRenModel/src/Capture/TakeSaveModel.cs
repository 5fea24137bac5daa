/*
 * Builds one Take for one capture, saves it in a unit of work, and links it to a student or group
 * session. GetOrCreateStudentAndSessionForNewTake finds the student from the context captured at
 * trigger time, then reuses the active session or creates one. It returns the student and session
 * that CreateAndSaveTake takes as arguments. CreateAndSaveTake stores the new take, remembers it,
 * and pushes its id onto the stack model. Once a take exists, the Rating setter also saves rating
 * changes to the stored take.
 */
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using TelnoRen.Installation;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using UnitsNet;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using RatingEnum = TelnoRen.Model.Interfaces.RatingEnum;

namespace TelnoRen.Model.Capture;

public sealed class TakeSaveModel : ITakeSaveModel
{
	#region Constructors

	public TakeSaveModel(
		TimeSpan triggerTimeRelativeToTake,
		IActiveStudentService activeStudentService,
		IStackModel stackModel,
		ISportActivityModel sportActivityModel,
		IUnitOfWork unitOfWork,
		IUserWeightModel userWeightModel,
		ICaptureParameters currentCaptureParameters,
		Guid? snapshotStationId,
		CaptureStudentContext captureContext,
		string? snapshotPlateAssignmentConfidence = null)
	{
		_captureContext = captureContext ?? throw new ArgumentNullException(nameof(captureContext));
		_triggerTimeRelativeToTake = triggerTimeRelativeToTake;
		_activeStudentService = activeStudentService;
		_stackModel = stackModel;
		_sportActivityModel = sportActivityModel;
		_unitOfWork = unitOfWork;
		_userWeightModel = userWeightModel;
		_currentCaptureParameters = currentCaptureParameters;
		_snapshotStationId = snapshotStationId;
		_snapshotPlateAssignmentConfidence = snapshotPlateAssignmentConfidence;
	}

	#endregion

	#region Readable, Writable Properties

	public RatingEnum Rating
	{
		// The two rating enums are converted by their underlying value in both directions.
		get => (RatingEnum)_rating;
		set
		{
			_rating = (MelraLin.DomainModel.Core.RatingEnum)value;

			// Before a take is saved, the value only lives in _rating, and CreateTake copies it
			// into the new take. After that, every set is also written to the stored take.
			if (_capturedTake != null)
			{
				_unitOfWork.Do(context =>
				{
					context.SaveTake(_capturedTake.Id, take => take.Rating = (MelraLin.DomainModel.Core.RatingEnum)value);
				});
			}
		}
	}

	#endregion

	#region IDisposable

	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
		}
		finally
		{
			_isDisposed = true;
		}
	}

	#endregion

	#region Other Methods

	public async Task<Take> CreateAndSaveTake(ISession? activeSession, Student? activeStudent,
		Func<TypedLock<HardwareData>?> dataHolderWriteScope, DateTime captureDate)
	{
		// A null student throws before the weight is read or any unit of work starts.
		ArgumentNullException.ThrowIfNull(activeStudent);

		// The weight is read outside the unit of work, and an unreadable or non-positive weight
		// comes back as null.
		var studentWeight = GetUserWeight(activeStudent);

		// This is assigned inside the unit-of-work lambda and read after it completes, so the
		// session can be attached to the returned take.
		SessionStudent? takeSession = null;

		// Use DoAsync instead of Do to allow awaiting async operations inside the unit of work
		var take = await _unitOfWork.DoAsync(async ctx =>
		{
			// CreateTake calls dataHolderWriteScope on its own and releases that lock before
			// returning. The write scope is then taken a second time below, to link the take to a
			// session.
			var newTake = CreateTake(ctx, activeStudent, studentWeight, dataHolderWriteScope, captureDate);

			var studentSession = activeSession as SessionStudent;
			var groupSession = activeSession as SessionGroup;
			// For a group session, the student's own session inside the group is fetched or
			// created before the write scope is taken.
			var groupStudentSession = groupSession is not null
				? await _activeStudentService.GetOrCreateStudentSessionInActiveGroupSession(activeStudent!, groupSession!.Type)
				: null;

			// A null lock from the delegate is allowed here, because using skips disposal of null.
			// The session links are then made with no lock held.
			using (dataHolderWriteScope())
			{
				// If activeSession is null, or is neither a student nor a group session, the take
				// is saved without any session link and takeSession stays null.
				if (studentSession != null)
				{
					ctx.AddNewTakeToStudentSession(studentSession.Id, newTake);
					takeSession = studentSession;
				}
				else if (groupSession != null)
				{
					// A group take belongs to the student's own session in the group and is also
					// associated with the group session itself.
					ctx.AddNewTakeToStudentSession(groupStudentSession!.Id, newTake);
					ctx.AssociateTakeWithGroupSession(groupSession, newTake);
					takeSession = groupStudentSession;
				}
			}

			return newTake;
		});

		// Set the session object on the captured take for downstream use
		if (takeSession != null)
		{
			// These values are set only on the in-memory Take that is returned, after the unit of
			// work has completed.
			takeSession.Student = activeStudent;
			take.Session = takeSession;
		}
		// Keeping the take lets later Rating changes be saved to it.
		_capturedTake = take;

		_stackModel.Add(take.Id);

		return take;
	}

	private Take CreateTake(IScDbContext ctx, Student? activeStudent, Mass? userWeight,
		Func<TypedLock<HardwareData>?> dataHolderWriteScope, DateTime captureDate)
	{
		ArgumentNullException.ThrowIfNull(activeStudent);
		ArgumentNullException.ThrowIfNull(dataHolderWriteScope);

		// The default bookmarks depend on the current activity and are placed relative to the
		// trigger time given at construction.
		var presetForActivity = BookmarkPresets.GetPresetForActivity(_sportActivityModel.Activity.Value);
		var defaultBookmarks = presetForActivity.GetDefaultBookmarks(_triggerTimeRelativeToTake);
		Log.Model.Debug($"Set default bookmarks by preset [{presetForActivity.Name}] for relative trigger time [{_triggerTimeRelativeToTake:g}].");
		foreach (var b in defaultBookmarks)
		{
			Log.Model.Debug($"Bookmark [{b.Name}], time [{b.Time:g}]");
		}

		using TypedLock<HardwareData>? dataLock = dataHolderWriteScope();
		// The hardware data is read from the lock's Resource while the write scope is held, and
		// the scope is released when CreateTake returns.
		HardwareData? data = dataLock!.Resource;
		var club = ctx.TryGetClub(_activeStudentService.ActiveClub.Id);
		// Station, plate confidence and capture parameters are the values the factory captured
		// when this model was created, not the values current now.
		var take = new Take
		{
			ClubId = club.ChosenClubId(),
			Rating = _rating,
			SportID = _sportActivityModel.Sport.Value,
			Activity = _sportActivityModel.Activity.Value,
			ActivityOrder = _sportActivityModel.ActivityOrder.Value,
			MovementVariation = _sportActivityModel.MovementVariation.Value,
			Date = captureDate,
			StationId = _snapshotStationId,
			CenterOfMass = new CenterOfMass
			{
				X = activeStudent.CenterOfMass?.X,
				Y = activeStudent.CenterOfMass?.Y,
				Z = activeStudent.CenterOfMass?.Z
			},
			FootLength = activeStudent.FootLength,
			UserWeight = userWeight,
			ApplicationVersion = new ApplicationVersion
			{
				Record = ProductInformation.Version.ToString()
			},
			TriggerDuration = new TriggerDuration
			{
				Before = new(_currentCaptureParameters.BeforeTriggerDuration.Ticks),
				After = new(_currentCaptureParameters.AfterTriggerDuration.Ticks)
			},
			Data = data,
			PlateAssignmentConfidence = _snapshotPlateAssignmentConfidence,
			WildcardMatchUsed = BusinessLogic.DevicesToCaptureModel.LastTransformUsedWildcard
		};

		// Bookmarks are added after the object initializer, so they go into the collection the
		// Take already has.
		foreach (var bookmark in defaultBookmarks)
		{
			take.Bookmarks.Add(bookmark);
		}

		return take;
	}

	private Mass? GetUserWeight(Student student)
	{
		// Reading the weight must never take the captured take down with it. A null weight just
		// means the take has no weight attached.
		Mass? weight = null;
		// Cancellation still propagates. Any other failure is logged, and the take is saved with
		// no weight.
		try
		{
			weight = _userWeightModel.GetUserWeight(student.Id);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			Log.Model.Warn(ex, $"Could not read the weight of student #{student.Id}; saving the take without a weight.");
			return null;
		}
		// A non-positive weight counts as missing. For example, 0 kg or -3 kg gives null, while 72
		// kg is returned as it is.
		return weight != null && weight.Value.Kilograms <= 0
			? null
			: weight;
	}

	public async Task<(Student?, ISession?)> GetOrCreateStudentAndSessionForNewTake()
	{
		Log.Model.Debug($"{_activeStudentService}");

		// The take is saved for the subject it was captured for, not whoever happens to be active
		// when it is saved. The capture may still be in flight while the student changes.
		var context = _captureContext.Student != null
			? _captureContext
			: CaptureStudentContext.Snapshot(_activeStudentService);
		var student = context.Student
			?? throw new InvalidOperationException("Cannot save the take: no student was active when the capture was triggered, and none is active now.");

		ISession? session;

		// The active student session is reused only when it is an athlete-selection or
		// class-roster session for the same student, and has the same type as the captured
		// session.
		if (_activeStudentService.ActiveSession is SessionStudent currentStudentSession &&
			currentStudentSession.Type is SessionTypeEnum.AthleteSelection or SessionTypeEnum.ClassRoster &&
			currentStudentSession.StudentId == student.Id &&
			currentStudentSession.Type == context.SessionType)
		{
			session = currentStudentSession;
		}
		else if (_activeStudentService.ActiveSession is not null &&
				 _activeStudentService.ActiveSession.Type == context.SessionType &&
				 _activeStudentService.ActiveSession.Type is SessionTypeEnum.StudentGroupCreation or SessionTypeEnum.ClassRosterGroup)
		{
			var groupSession = _activeStudentService.ActiveSession as SessionGroup;
			if (groupSession != null && groupSession.StudentGroup.Id == context.StudentGroup?.Id)
			{
				await _activeStudentService.GetOrCreateStudentSessionInActiveGroupSession(student, groupSession.Type);
				session = _activeStudentService.ActiveSession;
			}
			else
			{
				// A different group is active, so a new session of the captured type is created
				// instead.
				session = context.SessionType switch
				{
				SessionTypeEnum.AthleteSelection or SessionTypeEnum.ClassRoster =>
					await CreateStudentSession(student, context.SessionType),
				SessionTypeEnum.StudentGroupCreation or SessionTypeEnum.ClassRosterGroup =>
					await CreateGroupSession(RequireStudentGroup(context), context.SessionType),
				_ => throw new NotImplementedException($"Not possible to create or get session for session type {context.SessionType}")
				};
			}
		}
		else
		{
			// Every other case creates a new session of the captured type. Types that are not
			// student or group types throw NotImplementedException.
			session = context.SessionType switch
			{
				SessionTypeEnum.AthleteSelection or SessionTypeEnum.ClassRoster =>
					await CreateStudentSession(student, context.SessionType),
				SessionTypeEnum.StudentGroupCreation or SessionTypeEnum.ClassRosterGroup =>
					await CreateGroupSession(RequireStudentGroup(context), context.SessionType),
				_ => throw new NotImplementedException($"Not possible to create or get session for session type {context.SessionType}")
			};
		}

		return (student, session);
	}

	/// <summary>
	/// Throws InvalidOperationException when a group session type was captured without a student
	/// group.
	/// </summary>
	private static StudentGroup RequireStudentGroup(CaptureStudentContext context)
	{
		return context.StudentGroup
			?? throw new InvalidOperationException($"Cannot save the take: the capture was in a {context.SessionType} session but no student group is available.");
	}

	/// <summary>
	/// The new session is created through the service as the active session, and it carries the
	/// current test set name if there is one.
	/// </summary>
	private Task<ISession> CreateStudentSession(Student activeStudent, SessionTypeEnum sessionType)
	{
		return _activeStudentService.CreateActiveSessionAsync(ctx =>
			ctx.CreateSessionForStudent(activeStudent.Id, sessionType, _sportActivityModel.TestSetName?.Value));
	}

	private Task<ISession> CreateGroupSession(StudentGroup activeStudentGroup, SessionTypeEnum sessionType)
	{
		return _activeStudentService.CreateActiveSessionAsync(ctx =>
			ctx.CreateSessionForGroup(activeStudentGroup.Id, sessionType, _sportActivityModel.TestSetName?.Value));
	}

	#endregion

	#region Fields

	private readonly IActiveStudentService _activeStudentService;
	private readonly ISportActivityModel _sportActivityModel;
	private readonly IUnitOfWork _unitOfWork;
	private readonly IUserWeightModel _userWeightModel;
	private readonly IStackModel _stackModel;
	private readonly ICaptureParameters _currentCaptureParameters;
	private readonly Guid? _snapshotStationId;

	/// <summary>
	/// The who-owns-this-capture snapshot — taken when the capture was triggered, so a student
	/// change while the capture is still running cannot reassign the take. (<see cref="CaptureStudentContext"/>)
	/// </summary>
	private readonly CaptureStudentContext _captureContext;
	private readonly string? _snapshotPlateAssignmentConfidence;
	private readonly TimeSpan _triggerTimeRelativeToTake;

	private bool _isDisposed;
	/// <summary>
	/// Starts at the enum's default value until Rating is set.
	/// </summary>
	private MelraLin.DomainModel.Core.RatingEnum _rating;
	/// <summary>
	/// Null until CreateAndSaveTake completes.
	/// </summary>
	private Take? _capturedTake;

	#endregion
}
