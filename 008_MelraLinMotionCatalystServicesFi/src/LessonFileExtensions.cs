/*
 * Resolves the lesson file service from the provider and hands the lesson to it for deletion. It
 * returns quietly on a null provider or lesson and logs any error instead of throwing.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Services.Files;

public static class LessonFileExtensions
{
    /// <summary>
    /// Marks all files associated with a lesson for deletion.
    /// </summary>
    /// <param name="lesson">The lesson to delete files for.</param>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public static async Task DeleteFilesAsync(
        this Lesson lesson,
        IServiceProvider serviceProvider,
        CancellationToken cancellationToken = default
    )
    {
        // The OperationCanceledException thrown at 549 is also caught and logged here, so a
        // cancelled call still completes normally.
        try
        {
            if (serviceProvider is null)
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            ITakeDataFilesService takeDataFilesService =
                serviceProvider.GetRequiredService<ITakeDataFilesService>();
            // The service is resolved before this check, so a missing registration is logged even
            // when lesson is null.
            if (lesson is null)
            {
                return;
            }

            takeDataFilesService.DeleteLessonFiles(lesson);

            // There is no real asynchronous work, because DeleteLessonFiles runs synchronously on
            // the caller's thread.
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, $"Error deleting files for lesson {lesson?.Id}");
        }
    }
}
