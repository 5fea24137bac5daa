/*
 * Stores and reloads the file-based data of a take: ball and club trajectories, force plate,
 * pressure pad and motion capture data. Trajectories can be saved by student and dates, by session
 * directory and name, or to an explicit file. Other data is saved either by device identifier with
 * student and dates, or to an explicit FileInfo. The Get*FilePath methods build paths from the
 * same inputs as those saves. GetTakeWithData is the read side: it returns an ITakeWithData for a
 * take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Interfaces.Entities.Wrappers;

namespace TelnoRen.Model.Interfaces.Persistence.DB
{
	public interface ITakeDataFilesService
	{
		/// <summary>
		/// The two path-building overloads accept an optional oldFilePathToDelete that defaults to
		/// null. The FileInfo overload has no such parameter. All three return the path as a
		/// string.
		/// </summary>
		string SaveBallTrajectoryToFile(IStudentInfo student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string oldFilePathToDelete = null);
		string SaveBallTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<BallTrajectoryPoint> data, string oldFilePathToDelete = null);
		string SaveBallTrajectoryToFile(FileInfo file, IReadOnlyList<BallTrajectoryPoint> data);

		string SaveClubTrajectoryToFile(IStudentInfo student, DateTime studentSessionDateTime, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string oldFilePathToDelete = null);
		string SaveClubTrajectoryToFile(DirectoryInfo studentSessionDir, string studentFullName, DateTime takeDateTime, IReadOnlyList<ClubTrajectoryPoint> data, string oldFilePathToDelete = null);
		string SaveClubTrajectoryToFile(FileInfo file, IReadOnlyList<ClubTrajectoryPoint> data);

		/// <summary>
		/// Each trajectory can be read back from a file path or from an open Stream, and the
		/// methods return read-only point lists.
		/// </summary>
		IReadOnlyList<BallTrajectoryPoint> TryGetBallTrajectory(string ballTrajectoryFilePath);
		IReadOnlyList<BallTrajectoryPoint> TryGetBallTrajectory(Stream stream);
		IReadOnlyList<ClubTrajectoryPoint> TryGetClubTrajectory(string clubTrajectoryFilePath);
		IReadOnlyList<ClubTrajectoryPoint> TryGetClubTrajectory(Stream stream);

		/// <summary>
		/// This overload builds the file location from the plate id, student, session date and take
		/// date. The overload further down writes to a given FileInfo and can override the
		/// serialization version.
		/// </summary>
		FileInfo SaveForcePlateDataToFile(ForcePlateIdentifier id, ForceData forceData, IStudentInfo student, DateTime sessionDateTime,
			DateTime takeDate);

		FileInfo SavePressureDataToFile(PressurePadIdentifier id, PressureData pressureData, IStudentInfo student, DateTime sessionDateTime,
			DateTime takeDate);
		void DeleteVideoClipFiles(VideoClip videoClip);

		void DeleteLessonFiles(Lesson entity);

		/// <summary>
		/// Loads the data from files for the specified take.
		/// </summary>
		ITakeWithData GetTakeWithData(Take take);
		/// <summary>
		/// The explicit-FileInfo save overloads return a FileInfo, and they take no student or
		/// dates.
		/// </summary>
		FileInfo SavePressureDataToFile(PressureData pressureData, FileInfo filePath);
		FileInfo SaveForcePlateDataToFile(ForceData forceData, FileInfo filePath, int? overrideSerializationVersion = null);
		FileInfo SaveMotionCaptureDataToFile(MotionCaptureData motionCaptureData, FileInfo filePath);
		/// <summary>
		/// The path getters mirror the save inputs. Video paths also need the file extensions and
		/// an IVideoSource, and motion capture paths need an IVideoSource but no extensions.
		/// </summary>
		FileInfo GetVideoDataFilePath(DateTime sessionDateTime, IStudentInfo student, DateTime takeDate, string fileExtensions, IVideoSource videoSource);
		FileInfo GetForceDataFilePath(ForcePlateIdentifier id, DateTime sessionDateTime, IStudentInfo student, DateTime takeDate);
		FileInfo GetPressureDataFilePath(PressurePadIdentifier id, DateTime sessionDateTime, IStudentInfo student, DateTime takeDate);
		FileInfo GetMotionCaptureDataFilePath(DateTime sessionDateTime, IStudentInfo student, DateTime takeDate, IVideoSource videoSource);
	}
}
