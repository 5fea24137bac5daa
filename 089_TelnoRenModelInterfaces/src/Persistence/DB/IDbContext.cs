/*
 * Declares the database operations for instructors, students, groups, sessions, takes, lessons,
 * clubs, test sets and calibrations, along with two enums. IDbRepository hands an IDbContext to
 * the work delegates its Do methods run. SessionFlushAction and SqliteTransactionLevel are the
 * option types those Do methods take, so they control how each unit of work is flushed and
 * isolated. Most operations address entities by integer id, and several update methods take a
 * callback that changes the loaded entity in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PlateDetector;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Persistence.DB
{
	/// <summary>
	/// Lookups come in several forms: Get, TryGet, Find and Exists. The interface itself does not
	/// say how a missing id is reported, so each caller should check the implementation it uses.
	/// </summary>
	public interface IDbContext
	{
		StudentGroup AddGroupToInstructor(int instructorId, StudentGroup studentGroup);
		Lesson AddLessonToInstructor(int instructorId, Lesson lesson);

		/// <summary>
		/// Adds take to the session of the student with the latest creation date,
		/// creation a new student session if necessary
		/// </summary>
		Take AddNewTakeAndCreateStudentAndSessionIfNotFound(int instructorId, Take take, int userLimitCount, FileInfo filePath = null);

		/// <summary>
		/// Unlike AddNewTakeAndCreateStudentAndSessionIfNotFound, this overload needs the caller to
		/// name an existing session by id.
		/// </summary>
		Take AddNewTakeToStudentSession(int sessionId, Take take);

		void AddSessionToStudent(int studentId, StudentSession studentSession);
		void AddStudentsToGroup(int groupId, IList<Student> students);
		void AddStudentToInstructor(int instructorId, Student student);

		Student AddDefaultStudentIfNotExists(int instructorId, string firstName, string lastName);

		void AssociateTakeWithGroupSession(int groupSessionId, int takeId);
		/// <summary>
		/// Create, Save and Update each have an AndFlush twin. The AndFlush variants flush straight
		/// away, which, per SessionFlushAction, is how SQLite errors are surfaced early.
		/// </summary>
		void Create(IDatabaseEntity entity);
		void CreateAndFlush(IDatabaseEntity entity);
		/// <summary>
		/// Default session types differ: group sessions default to PractiSense and student sessions
		/// to Rapsodo. An omitted testSetName is null.
		/// </summary>
		GroupSession CreateSessionForGroup(int studentGroupId, SessionTypeEnum sessionType = SessionTypeEnum.PractiSense, string testSetName = null);
		/// <summary>
		/// date is an optional nullable DateTime and defaults to null when left out.
		/// </summary>
		StudentSession CreateSessionForStudent(int studentId, SessionTypeEnum sessionType = SessionTypeEnum.Rapsodo, string testSetName = null, DateTime? date = null);
		void DeleteEmptySessions();
		void DeleteGroupSession(int id);
		void DeleteLesson(int lessonId);
		void DeleteSession(IStudentOrGroupSession session);
		/// <summary>
		/// Long deletes take an optional IProgress&lt;double&gt; and a CancellationToken, which
		/// default to null and to an uncancelled token.
		/// </summary>
		void DeleteStudent(int studentId, IProgress<double> progress = null, System.Threading.CancellationToken ct = default);
		void DeleteStudentGroup(int studentGroupId);
		void DeleteStudentSession(int id);
		void DeleteTakesFromGroup(int groupId);
		/// <summary>
		/// deleteFiles defaults to true when omitted, while DeleteTakes offers no such flag.
		/// </summary>
		void DeleteTake(int takeId, bool deleteFiles = true);
		void DeleteTakes(IEnumerable<int> takeIds);
		/// <summary>
		/// T must be a reference type implementing IDatabaseEntity. Exists&lt;T&gt; below has the
		/// same constraint.
		/// </summary>
		T[] FindAll<T>() where T : class, IDatabaseEntity;
		T FindFirst<T>() where T : class, IDatabaseEntity;
		Club[] GetAllClubs();
		List<StudentSessionResult> GetAllStudentSessionResults(int studentId);

		List<int> GetAllTakeIDsForSession(IStudentOrGroupSession session);
		List<Take> GetAllTakesForSession(IStudentOrGroupSession session);
		Club GetClubForTake(int takeId);
		Club GetDefaultClub();
		Instructor GetDefaultInstructor();
		GroupSession GetGroupSession(int groupSessionId);
		/// <summary>
		/// The result is nullable, so callers must check HasValue before using it as a session id.
		/// GetStudentSessionIDForTakeID follows the same pattern.
		/// </summary>
		int? GetGroupSessionIDForTakeID(int takeID);
		List<int> GetGroupSessionIdsForGroupId(int groupId);
		GroupSessionResult GetGroupSessionResult(int studentGroupId, int groupSessionId, IList<Club> clubs, string studentGroupName);
		Instructor GetInstructor(int instructorId);
		List<Instructor> GetAllInstructors();
		Lesson GetLessonFromId(int id);
		/// <summary>
		/// page defaults to 0, pageSize to 20 and the title filter to an empty string. totalCount
		/// comes back through the out parameter so the caller can size its pager: for example, 45
		/// lessons at 20 per page need 3 pages.
		/// </summary>
		List<Lesson> GetLessonsForInstructor(int instructorId, out int totalCount, int page = 0, int pageSize = 20, string title = "");
		Student GetStudent(int studentId);
		StudentGroup GetStudentGroup(int studentGroupId);
		List<StudentGroup> GetAllStudentGroups();
		List<StudentGroup> GetStudentGroupsForInstructor(int instructorId);
		List<Student> GetStudents(int instructorId);
		List<Student> GetAllStudents();
		int GetStudentsCount();
		StudentSession GetStudentSession(int sessionId);
		StudentSession GetStudentSessionForStudentByDate(int studentId, DateTime date);

		int? GetStudentSessionIDForTakeID(int takeID);
		List<int> GetStudentSessionIdsForStudentId(int studentId);
		StudentSessionResult GetStudentSessionResult(int sessionId, IList<Club> clubs, Student student);
		List<Student> GetStudentsInGroup(int groupId);
		int GetStudentsInGroupCount(int groupId);
		Student[] GetStudentsWithImportedTakes(Instructor instructor);
		Student[] GetStudentsWithNotImportedTakes(Instructor instructor);
		Take GetTake(int takeId);

		IEnumerable<DataVisualsCalibrationHistory> GetDataVisualsCalibrationHistoriesForTake(int takeId);

		TakeResult GetTakeResult(int takeId);
		Take[] GetAllTakes();
		IEnumerable<Take> GetTakesById(IList<int> takeIds);
		DateTime GetLatestSessionDateForStudent(int studentID);
		int GetTakesCount();
		int GetTakesCountForSession(IStudentOrGroupSession session);
		int GetTakesCountForStudent(int studentId);
		int GetTakesCountForGroup(int groupId);
		List<Take> GetTakesWithoutRatingFromSession(IStudentOrGroupSession session);
		List<Take> GetTakesWithRatingFromSession(IStudentOrGroupSession session);
		/// <summary>
		/// Differs from GetTake only in what its name says it loads with the take, and the
		/// signature is otherwise identical.
		/// </summary>
		Take GetTakeWithVideoAndData(int takeId);

		Take TryFindTakeByDateAndVideoName(DateTime takeDate, string videoName);

		VideoClip GetVideoClip(int videoClipId);
		ForceVectorCalibration GetForceVectorCalibration(int videoClipId);
		/// <summary>
		/// Force vector calibrations use three different keys: Get takes a video clip id, Update
		/// takes a video source identifier string, and Delete takes a DataVisualViewIdentifier.
		/// </summary>
		void UpdateForceVectorCalibration(string videoSourceIdentifier, Action<ForceVectorCalibration> updateFunc);
		void DeleteForceVectorCalibration(DataVisualViewIdentifier identifier);
		bool LessonWithOnlineIdExists(int onlineID);
		void LoadClubs();
		void Refresh(IDatabaseEntity entity);
		void Save(IDatabaseEntity entity);
		void SaveAndFlush(IDatabaseEntity entity);
		void SaveLesson(Lesson lesson);
		void SaveStudent(Student s);
		void SaveTake(Take take);
		/// <summary>
		/// Callback overload: the take is looked up by id and updateFunc changes it before it is
		/// saved. UpdateGroup, UpdateTestSet and UpdateTakeStats use the same shape.
		/// </summary>
		void SaveTake(int takeId, Action<Take> updateFunc);
		void SaveVideoToDatabase(int studentId, Take take);
		Student[] SearchStudents(Instructor instructor, string text);
		void SetStudentsInGroup(int groupId, List<int> studentIds);
		void SetSportsIntoStudents(int studentId, List<SportEnum> sports);
		Club TryGetClub(ClubTypeEnum type, string title);
		Club TryGetClub(int clubId);
		/// <summary>
		/// Matching ignores case by default, and readOnly on TryGetStudentByName below defaults to
		/// false.
		/// </summary>
		StudentGroup TryGetGroupByName(string groupName, bool caseSensitive = false);
		StudentGroup TryGetGroupWithStudents(int studentGroupId);
		Lesson TryGetLessonFromOnlineId(int lessonOnlineId);
		Student TryGetStudent(int studentId);
		Student TryGetStudentByName(string firstName, string lastName, bool readOnly = false);
		void UpdateAndFlush(IDatabaseEntity entity);
		void UpdateBookmarksForTake(int takeId, IReadOnlyList<Bookmark> bookmarks);
		void UpdateSportForTake(int takeID, SportEnum sport);
		void UpdateGroup(int studentGroupId, Action<StudentGroup> updateFunc);
		Instructor FindInstructorByCredentials(string username, string encryptedPassword);
		bool Exists<T>(int id) where T : class, IDatabaseEntity;

		void UpdateActivityForTake(int takeId, ActivityEnum activity);

		List<FavoriteActivity> GetFavoriteActivities();
		void AddFavoriteActivity(ActivityEnum activity);

		void DeleteFavoriteActivity(ActivityEnum activity);

		TestSet SaveTestSet(TestSet s);
		/// <summary>
		/// Each tuple pairs an activity with the session number it belongs to within the test set.
		/// </summary>
		void SetActivitiesIntoTestSet(int testSetId, List<(ActivityEnum activity, int sessionNumber)> activities);
		TestSet GetTestSet(int testSetId);
		TestSet[] GetAllTestSets();
		void DeleteTestSet(int testSetId, IProgress<double> progress = null, System.Threading.CancellationToken ct = default);
		void UpdateTestSet(int testSetId, Action<TestSet> updateFunc);

		/// <summary>
		/// Weights use the UnitsNet Mass type. UpdateUserWeight takes a nullable Mass, so a
		/// student's weight can be set to null, while this take-level update requires a value.
		/// </summary>
		void UpdateUserWeightForTake(int takeId, Mass weight);

		void UpdateCommentForTake(int takeId, string comment);

		void UpdateStudentForTake(Take t, int studentId);
		void CopyStudentFilesForTake(Take srcTake, int dstStudentId);

		void UpdateTakeStats(int takeId, Action<TakeStats> funcStats);
		void UpdateTakeCollectAsExtracted(int takeId, string criteria, long size);
		void UpdateTakeCollectAsUploaded(int takeId);
		void AddNewDataVisualsCalibrationHistory(Take take, DataVisualsCalibrationHistoryDto historyDto);
		void UpdateSensorPlateGap(int takeId, double? gap);

		/// <summary>
		/// The shaft fitting is wrapped in a DynamicData Optional, so a take with no suggestion
		/// returns an empty Optional rather than a bare null. The update method accepts an Optional
		/// too, so an empty value can be written.
		/// </summary>
		Optional<PelviRaSuggestedShaft> GetShaftFitting(int takeId);

		void UpdateShaftFittingForPelviRa(int takeId, Optional<PelviRaSuggestedShaft> suggestedShaftOpt);
		void UpdateUserWeight(int studentId, Mass? weight);
	}

	/// <summary>
	/// Auto is the default flush mode for every writable Do and DoAsync overload in IDbRepository.
	/// </summary>
	public enum SessionFlushAction
	{
		/// <summary>
		/// Flush after creating new entities. Doing this because it is a simple way to catch errors thrown by sqlite.
		/// </summary>
		Auto,

		/// <summary>
		/// Really slow!
		/// </summary>
		Never
	}

	/// <summary>
	/// Unspecified is the default for the writable Do methods, and ReadCommitted is the default for
	/// DoReadOnly and DoReadOnlyAsync.
	/// </summary>
	public enum SqliteTransactionLevel
	{
		Unspecified = -1,
		ReadCommitted = 0x00001000
	}
}
