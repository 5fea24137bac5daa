/*
 * Turns a take file into a domain Take. The migrator expands the file into a working directory,
 * whose data.xml is deserialized into the DTO and handed with that directory to the injected
 * mapper. Load asks the files service for the take with its data while both temporary directories
 * still exist, and disposes them on return. Import instead moves the referenced data files into
 * the student's session folder, rewrites their absolute paths and clears pending deletions on
 * them. Failures inside either try block, other than TakeImportException, are wrapped into a
 * TakeImportException carrying the file's full path.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.Take.Export.Dto.v16;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.IO;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Persistence.Export.Migration;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Wrappers;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Take = MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take;

namespace TelnoRen.Model.Persistence.Export;

public class TakeImporter
{
	private readonly ITakeDataFilesService _takeDataFilesService;

	private readonly IFileDeleteHelper _fileDeleteHelper;

	private readonly IFileStorageService _fileStorageService;

	private readonly ITakeMigrator _takeMigrator;

	/// <summary>
	/// Builds the domain take from the DTO and the directory holding its data files.
	/// </summary>
	private readonly Func<MelraLin.Take.Export.Dto.v16.Take, DirectoryInfo, Take> _takeMapper;

	public TakeImporter(IFileDeleteHelper fileDeleteHelper, ITakeDataFilesService takeDataFilesService, IFileStorageService fileStorageService, ITakeMigrator takeMigrator, Func<MelraLin.Take.Export.Dto.v16.Take, DirectoryInfo, Take> takeMapper)
	{
		_takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException("takeDataFilesService");
		_fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException("fileDeleteHelper");
		_fileStorageService = fileStorageService ?? throw new ArgumentNullException("fileStorageService");
		_takeMigrator = takeMigrator ?? throw new ArgumentNullException("takeMigrator");
		_takeMapper = takeMapper ?? throw new ArgumentNullException("takeMapper");
	}

	/// <summary>
	/// Static so callers can load without building an importer. GetTakeWithData runs inside both
	/// using blocks, before either temporary directory is disposed.
	/// </summary>
	public static ITakeWithData LoadFromFile(FileInfo takeFilePath, ITakeMigrator takeMigrator, ITakeDataFilesService filesService, Func<MelraLin.Take.Export.Dto.v16.Take, DirectoryInfo, Take> takeMapper)
	{
		ArgumentNullException.ThrowIfNull(takeFilePath, "takeFilePath");
		ArgumentNullException.ThrowIfNull(takeMigrator, "takeMigrator");
		ArgumentNullException.ThrowIfNull(filesService, "filesService");
		ArgumentNullException.ThrowIfNull(takeMapper, "takeMapper");
		Log.Model.Info("Starting import of " + takeFilePath);
		try
		{
			// The random last segment gives each call its own working directory under local app
			// data.
			using (TemporaryDirectory tempDir = TemporaryDirectory.WithName(FilePlacementEnum.LocalAppData, ProductInformation.ProductName, "TakeImporter", Path.GetRandomFileName()))
			{
				using TemporaryDirectory migratedDataDir = takeMigrator.Migrate(takeFilePath, tempDir.Directory);
				Take take = GetTakeFromMigratedWorkDir(migratedDataDir.Directory, takeMapper);
				return filesService.GetTakeWithData(take);
			}
		}
		catch (TakeImportException e)
		{
			Log.Model.Warn(e, "Failed to import take: " + takeFilePath);
			throw;
		}
		catch (Exception e2)
		{
			throw new TakeImportException($"Failed to load .take file from: [{takeFilePath}]", takeFilePath.FullName, e2);
		}
	}

	public ITakeWithData Load(FileInfo takeFilePath)
	{
		ArgumentNullException.ThrowIfNull(takeFilePath, "takeFilePath");
		return LoadFromFile(takeFilePath, _takeMigrator, _takeDataFilesService, _takeMapper);
	}

	/// <summary>
	/// Unlike Load, this passes null as the migrator's working directory. The order matters: files
	/// must leave the migrated directory before it is disposed at the end of the using block, and
	/// paths must be rewritten before pending deletions are cleared against them.
	/// </summary>
	public Take Import(FileInfo takeFilePath)
	{
		Log.Model.Info("Starting import of " + takeFilePath);
		try
		{
			using TemporaryDirectory migratedDataDir = _takeMigrator.Migrate(takeFilePath, null);
			Take take = GetTakeFromMigratedWorkDir(migratedDataDir.Directory, _takeMapper);
			DirectoryInfo sessionDir = GetSessionDir(take, _fileStorageService);
			MoveFilesToDirAndUpdatePathsInEntity(take, sessionDir);
			RemoveConflictingPendingDeletions(take);
			return take;
		}
		catch (TakeImportException e)
		{
			Log.Model.Warn(e, "Failed to import take: " + takeFilePath);
			throw;
		}
		catch (Exception e2)
		{
			throw new TakeImportException($"Failed to load .take file from: [{takeFilePath}]", takeFilePath.FullName, e2);
		}
	}

	internal static Take GetTakeFromMigratedWorkDir(DirectoryInfo dataFilesDir, Func<MelraLin.Take.Export.Dto.v16.Take, DirectoryInfo, Take> takeMapper)
	{
		MelraLin.Take.Export.Dto.v16.Take dataObj;
		// data.xml must exist in the migrated directory; a missing file throws here and the caller
		// wraps the error.
		using (FileStream fileStream = File.OpenRead(dataFilesDir.GetFilePath("data.xml")))
		{
			dataObj = DeserializeTakeFromStream(fileStream);
		}
		return takeMapper(dataObj, dataFilesDir);
	}

	public static MelraLin.Take.Export.Dto.v16.Take DeserializeTakeFromStream(Stream stream)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(MelraLin.Take.Export.Dto.v16.Take));
		using XmlReader xmlReader = XmlReader.Create(new StreamReader(stream, Encoding.Default));
		return (MelraLin.Take.Export.Dto.v16.Take)serializer.Deserialize(xmlReader);
	}

	internal static DirectoryInfo GetSessionDir(Take take, IFileStorageService fileStorageService)
	{
		// With no session, the name becomes a single space, the birth year null and the date the
		// current UTC time, so a folder is still returned.
		string fullStudentName = take.Session?.Student.FirstName + " " + take.Session?.Student.LastName;
		DateTime sessionDate = take.Session?.Date ?? DateTime.UtcNow;
		return fileStorageService.GetAndCreateStudentSessionFolder(fullStudentName, take.Session?.Student.BirthYear, sessionDate);
	}

	internal static void MoveFilesToDirAndUpdatePathsInEntity(Take take, DirectoryInfo sessionDir)
	{
		ArgumentNullException.ThrowIfNull(sessionDir, "sessionDir");
		MelraLin.MotionCatalyst.DomainModel.Entities.HardwareData hwData = take.Data;
		// Moves a file only when its path is set and the file exists; otherwise the entity keeps
		// its old path. The destination uses the source file name inside sessionDir, and the
		// property is updated only after MoveFile returns.
		void MoveDataFileToSessionDir(string srcFilePath, Action<string> setFilePathProperty)
		{
			if (srcFilePath != null && File.Exists(srcFilePath))
			{
				string destFilePath = sessionDir.GetFilePath(Path.GetFileName(srcFilePath));
				MoveFile(srcFilePath, destFilePath);
				setFilePathProperty(destFilePath);
			}
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip video in hwData.Videos)
		{
			MoveDataFileToSessionDir(video.VideoFilePathAbsolute, delegate(string destFilePath)
			{
				video.VideoFilePathAbsolute = destFilePath;
			});
			MoveDataFileToSessionDir(video.ThumbnailFilePathAbsolute, delegate(string destFilePath)
			{
				video.ThumbnailFilePathAbsolute = destFilePath;
			});
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture motionCapture in hwData.MotionCaptures)
		{
			MoveDataFileToSessionDir(motionCapture.DataFilePathAbsolute, delegate(string destFilePath)
			{
				motionCapture.DataFilePathAbsolute = destFilePath;
			});
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData forcePlate in hwData.ForcePlates)
		{
			MoveDataFileToSessionDir(forcePlate.FilePathAbsolute, delegate(string destFilePath)
			{
				forcePlate.FilePathAbsolute = destFilePath;
			});
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData pressurePad in hwData.PressurePads)
		{
			MoveDataFileToSessionDir(pressurePad.FilePathAbsolute, delegate(string destFilePath)
			{
				pressurePad.FilePathAbsolute = destFilePath;
			});
		}
		// The launch monitor is optional; its two trajectory files are moved only when it is
		// present.
		MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors.LaunchMonitorData launchMonitor = hwData.LaunchMonitor;
		if (launchMonitor != null)
		{
			MoveDataFileToSessionDir(launchMonitor.BallTrajectoryFilePathAbsolute, delegate(string destFilePath)
			{
				launchMonitor.BallTrajectoryFilePathAbsolute = destFilePath;
			});
			MoveDataFileToSessionDir(launchMonitor.ClubTrajectoryFilePathAbsolute, delegate(string destFilePath)
			{
				launchMonitor.ClubTrajectoryFilePathAbsolute = destFilePath;
			});
		}
	}

	/// <summary>
	/// An existing destination with equal length and equal GetLast16Bytes results (compared with
	/// ==) is kept and the source is left where it is. Otherwise the destination is deleted and the
	/// source moved. If that throws, the destination is renamed aside and the move is retried once;
	/// a second failure propagates to the caller's wrapper.
	/// </summary>
	internal static void MoveFile(string srcFilePath, string destFilePath)
	{
		Log.Model.Debug($"Move file [{srcFilePath}] to [{destFilePath}].");
		FileInfo destFile = new FileInfo(destFilePath);
		FileInfo sourceFile = new FileInfo(srcFilePath);
		if (File.Exists(destFilePath) && destFile.Length == sourceFile.Length && destFile.GetLast16Bytes() == new FileInfo(srcFilePath).GetLast16Bytes())
		{
			Log.Model.Debug($"File already exists, no need to copy it: {destFilePath}");
			return;
		}
		try
		{
			if (File.Exists(destFilePath))
			{
				Log.Model.Warn("Deleting existing file at destination.");
				File.Delete(destFilePath);
			}
			File.Move(srcFilePath, destFilePath);
		}
		catch (Exception ex)
		{
			Log.Model.Warn($"Could not delete the file {destFilePath} since it seems to be in use, trying to move it instead. Exception message: {ex.Message}");
			// Inserts a random number before ".take", e.g. s\a.take becomes s\a48213.take.
			string backupDestPath = destFilePath.Replace(".take", $"{new Random().Next()}.take");
			File.Move(destFilePath, backupDestPath);
			Log.Model.Debug($"Successfully moved the {destFilePath} file to {backupDestPath}");
			File.Move(srcFilePath, destFilePath);
		}
	}

	/// <summary>
	/// Calls UnmarkDirectoryForDeletion on the session folder, then UnmarkFileForDeletion on every
	/// non-empty force plate, pressure pad, video, thumbnail and motion capture path. Launch
	/// monitor files are not included.
	/// </summary>
	internal static void RemoveConflictingPendingDeletions(IFileDeleteHelper fileDeleteHelper, DirectoryInfo sessionFolder, MelraLin.MotionCatalyst.DomainModel.Entities.HardwareData hwData)
	{
		fileDeleteHelper.UnmarkDirectoryForDeletion(sessionFolder);
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Forces.ForceData forcePlate in hwData.ForcePlates)
		{
			if (!string.IsNullOrEmpty(forcePlate.FilePathAbsolute))
			{
				fileDeleteHelper.UnmarkFileForDeletion(new FileInfo(forcePlate.FilePathAbsolute));
			}
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Forces.PressureData pressurePad in hwData.PressurePads)
		{
			if (!string.IsNullOrEmpty(pressurePad.FilePathAbsolute))
			{
				fileDeleteHelper.UnmarkFileForDeletion(new FileInfo(pressurePad.FilePathAbsolute));
			}
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip video in hwData.Videos)
		{
			if (!string.IsNullOrEmpty(video.VideoFilePathAbsolute))
			{
				fileDeleteHelper.UnmarkFileForDeletion(new FileInfo(video.VideoFilePathAbsolute));
			}
			if (!string.IsNullOrEmpty(video.ThumbnailFilePathAbsolute))
			{
				fileDeleteHelper.UnmarkFileForDeletion(new FileInfo(video.ThumbnailFilePathAbsolute));
			}
		}
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture motionCapture in hwData.MotionCaptures)
		{
			if (!string.IsNullOrEmpty(motionCapture.DataFilePathAbsolute))
			{
				fileDeleteHelper.UnmarkFileForDeletion(new FileInfo(motionCapture.DataFilePathAbsolute));
			}
		}
	}

	/// <summary>
	/// Does nothing when the take has no session or student. Otherwise it finds the folder from the
	/// truncated full name, birth year and session date, creating it if needed. It runs after the
	/// move, so the paths it unmarks are the new ones.
	/// </summary>
	private void RemoveConflictingPendingDeletions(Take take)
	{
		ArgumentNullException.ThrowIfNull(take, "take");
		MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.SessionStudent sessionInfo = take.Session;
		MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student student = sessionInfo?.Student;
		if (student == null)
		{
			return;
		}
		string studentName = FileStorageService.TruncateFullStudentName(student.FullName);
		DirectoryInfo sessionFolder = _fileStorageService.GetAndCreateStudentSessionFolder(studentName, student.BirthYear, sessionInfo.Date);
		RemoveConflictingPendingDeletions(_fileDeleteHelper, sessionFolder, take.Data);
	}
}
