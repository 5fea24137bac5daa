/*
 * Extension methods that remove the files recorded for a student's takes. DeleteFilesAsync checks
 * that the student has takes, logs their IDs and then calls DeleteStudentFilesIndividuallyAsync.
 * That method queries the video, force, pressure, motion-capture and launch-monitor records of
 * those takes, makes each stored path absolute and marks the file for deletion, then removes the
 * student folder if it is empty. The outer method logs and swallows every exception, cancellation
 * included, while the inner one rethrows after logging.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;


public static class StudentFileExtensions
{
	public static async Task DeleteFilesAsync(this Student student, IServiceProvider serviceProvider, CancellationToken cancellationToken = default)
	{
		try
		{
			// A missing service provider ends the call silently, with nothing logged.
			if (serviceProvider == null)
			{
				return;
			}

			cancellationToken.ThrowIfCancellationRequested();

			var ctx = serviceProvider.GetRequiredService<IScDbContext>();

			if (student == null)
			{
				return;
			}

			Log.General.Info($"Delete files for student #{student.Id} ({student.FullName}).");

			// Delete takes does not delete their files and images, so it must be done separately here.
			var takeIds = ctx.Takes
				.AsNoTracking()
				.Where(f => f.Session.Student.Id == student.Id)
				.Select(s => s.Id);

			// takeIds is still a query, so Any runs it here and string.Join below runs it again to
			// build the log text, such as "12, 15".
			if (!takeIds.Any())
			{
				Log.General.Info("No takes to delete.");
				return;
			}

			Log.General.Warn($"Delete student files for takes with IDs: {string.Join(", ", takeIds)}");

			// The callee repeats the take query itself rather than receiving these IDs.
			await DeleteStudentFilesIndividuallyAsync(student, serviceProvider, cancellationToken);
			return;
		}
		catch (Exception exc)
		{
			// The null-conditional keeps the log call from throwing when the student is null.
			Log.General.Error(exc, $"Error deleting files for student {student?.Id}");
		}
	}

	/// <summary>
	/// Marks all files of the student's takes for deletion and removes the student folder if it is empty.
	/// </summary>
	public static async Task DeleteStudentFilesIndividuallyAsync(this Student student, IServiceProvider serviceProvider, CancellationToken cancellationToken = default)
	{
		try
		{
			// Get services:
			var fileStorageService = serviceProvider.GetRequiredService<IFileStorageService>();
			var ctx = serviceProvider.GetRequiredService<IScDbContext>();
			var deleteExecutor = serviceProvider.GetRequiredService<IFileDeleteHelper>();

			string? studentFolder = student == null ? null : fileStorageService.GetStudentFolder(student);
			// Files are only marked when the student folder exists on disk; otherwise the method
			// returns before looking at any take, even if some file paths point elsewhere.
			if (student == null || string.IsNullOrEmpty(studentFolder) || !Directory.Exists(studentFolder))
			{
				return;
			}

			// Delete takes does not delete their files and images, so it must be done separately here.
			var takeIds = ctx.Takes
				.AsNoTracking()
				.Where(f => f.Session.Student.Id == student.Id)
				.Select(s => s.Id);

			// The query is not materialized, so each data query below composes it through
			// Contains.
			if (!takeIds.Any())
			{
				Log.General.Info("No takes to delete.");
				return;
			}

			// 1) Videos:
			var videoPaths = ctx.VideoClips
				.AsNoTracking()
				.Where(x => takeIds.Contains(x.HardwareData.Id))
				.Select(v => new
				{
					VideoFilePathAbsolute = v.VideoFilePath,
					ThumbnailFilePathAbsolute = v.ThumbnailFilePath
				})
				.ToList();


			// 2) Force data:
			var forceData = ctx.ForceData
				.AsNoTracking()
				.Where(x => takeIds.Contains(x.HardwareDataId))
				.Select(x => new
				{
					FilePathAbsolute = x.FilePathAbsolute
				})
				.ToList();

			// 3) Pressure data:
			var pressureData = ctx.PressureData
				.AsNoTracking()
				.Where(x => takeIds.Contains(x.HardwareDataId))
				.Select(x => new
				{
					FilePathAbsolute = x.FilePathAbsolute
				})
				.ToList();

			// 4) Kinematic sequence data:
			var kineData = ctx.MotionCaptures
				.AsNoTracking()
				.Where(x => takeIds.Contains(x.HardwareDataId))
				.Select(x => new
				{
					FilePathAbsolute = x.DataFilePathAbsolute
				})
				.ToList();

			// 5) Launch monitor data:
			var launchMonitorData = ctx.Takes
				.AsNoTracking()
				.Where(x => takeIds.Contains(x.Id) && x.Data != null && x.Data.LaunchMonitor != null)
				.Select(x => new
				{
					BallTrajectoryFilePathAbsolute = x.Data!.LaunchMonitor!.BallTrajectoryFilePath,
					ClubTrajectoryFilePathAbsolute = x.Data!.LaunchMonitor!.ClubTrajectoryFilePath
				})
				.ToList();

			// 6) Delete files:
			var allFilePaths = videoPaths.Select(x => x.VideoFilePathAbsolute)
				.Concat(videoPaths.Select(x => x.ThumbnailFilePathAbsolute))
				.Concat(forceData.Select(x => x.FilePathAbsolute!))
				.Concat(pressureData.Select(x => x.FilePathAbsolute!))
				.Concat(kineData.Select(x => x.FilePathAbsolute!))
				.Concat(launchMonitorData.Select(x => x.BallTrajectoryFilePathAbsolute!))
				.Concat(launchMonitorData.Select(x => x.ClubTrajectoryFilePathAbsolute!))
				.Where(relPath => !string.IsNullOrEmpty(relPath))
				.Select(relativePath => string.IsNullOrEmpty(relativePath) ? string.Empty :
					 Path.IsPathRooted(relativePath) ? relativePath :
					 fileStorageService.GetFilePath(relativePath))
				.ToList();

			// Execute deletion and cleanup
			foreach (var p in allFilePaths)
			{
				// Cancellation is checked before each file, so files marked before the token fires
				// stay marked.
				cancellationToken.ThrowIfCancellationRequested();
				// Null or empty paths were filtered out, rooted paths are kept as stored, and
				// relative ones are resolved through GetFilePath.
				await deleteExecutor.MarkFileForDeletionAsync(new FileInfo(p));
			}

			// studentFolder is non-null here because of the earlier guard, and the folder is only
			// removed after every file has been marked.
			deleteExecutor.DeleteDirAndSubdirsIfEmpty(studentFolder!);
		}
		catch (OperationCanceledException)
		{
			// Cancellation propagates without being logged as an error.
			throw;
		}
		catch (Exception exc)
		{
			Log.General.Error(exc, "Error individually deleting student files");
			// Rethrowing means that when DeleteFilesAsync is the caller, the error is logged a
			// second time there and then swallowed.
			throw;
		}
	} // DeleteStudentFilesIndividually(..)
} // EofC
