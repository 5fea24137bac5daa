/*
 * Deletes the stored files of one student session: first each take's files, then the session
 * folder is marked for deletion through IFileDeleteHelper. Services come from the given provider,
 * and the student is taken from the loaded navigation or read from the database. All exceptions,
 * cancellation included, are logged and swallowed, so callers never see a failure.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

public static class SessionFileExtensions
{
    public static async Task DeleteFilesAsync(
        this SessionStudent sessionStudent,
        IServiceProvider serviceProvider,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null provider or a null session ends the call quietly with nothing logged.
            if (serviceProvider == null)
            {
                return;
            }

            var storageService = serviceProvider.GetRequiredService<IFileStorageService>();
            var fileDeleteHelper = serviceProvider.GetRequiredService<IFileDeleteHelper>();

            if (sessionStudent == null)
            {
                return;
            }

            // Falls back to a no-tracking query by the session-student id when the navigation is
            // not loaded.
            Student? student = sessionStudent.Student ?? LoadStudent(serviceProvider, sessionStudent.Id);
            string? studentName = student?.FullName ?? "N/A";
            Log.General.Debug($"Deleting files in sessionStudent({sessionStudent.Id}) "
                            + $"of student '{studentName}' dated '{sessionStudent.Date:yyyy-MM-dd HH:mm:ss}'.");

            // Takes run one at a time in order; an exception from any take skips the rest and the
            // folder step.
            foreach (var take in sessionStudent.Takes)
            {
                await take.DeleteFilesAsync(serviceProvider, cancellationToken);
            }

            // Without a student the folder path cannot be built, so only take files are handled.
            if (student == null)
            {
                return;
            }

            var sessionFolder = storageService.GetStudentSessionFolder(student.FullName, student.BirthYear, sessionStudent.Date);
            if (Directory.Exists(sessionFolder.FullName))
            {
                // The folder is only marked here; it is not deleted by this call.
                await fileDeleteHelper.MarkDirectoryForDeletionAsync(sessionFolder);
                Log.General.Debug($"Marked session directory for deletion: {sessionFolder}");
            }

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Error deleting files for session {sessionStudent?.Id} of student {sessionStudent?.StudentId}");
        }
    }

    private static Student? LoadStudent(IServiceProvider serviceProvider, int sessionId)
    {
        var context = serviceProvider.GetRequiredService<IScDbContext>();
        // Returns null when no row matches the id.
        return context.SessionStudents
                   .AsNoTracking()
                   .Where(s => s.Id == sessionId)
                   .Select(s => s.Student)
                   .FirstOrDefault();
    }
}
