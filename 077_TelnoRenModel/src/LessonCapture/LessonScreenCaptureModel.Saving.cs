using MotionCatalyst.Logging;

namespace TelnoRen.Model.LessonCapture;

// The save step StopAndStartSaveAsync starts.
public sealed partial class LessonScreenCaptureModel
{
    /// <summary>
    ///     Brands the raw recording with the intro and outro into <paramref name="brandedLessonFile"/>, moves it to the
    ///     lessons directory and adds the lesson to the instructor, then publishes the outcome for
    ///     <paramref name="saveGeneration"/>: SavingFinished, or SavingFailed (the raw recording, or the branded file
    ///     when only the database step failed, is kept in the lessons directory). A cancelled save publishes nothing
    ///     here: Cancel and CancelSaving published their state before cancelling, and a close publishes none; a close
    ///     keeps the recording.
    /// </summary>
    private async Task AddIntroOutroInternalAsync(FileInfo brandedLessonFile, FileInfo tempFilePath, int saveGeneration,
        string lessonTitle, int instructorId)
    {
        CancellationTokenSource? tokenSource;
        lock (_saveGate)
        {
            tokenSource = _lessonBrandingTokenSource;
        }

        var cancellationToken = tokenSource?.Token ?? CancellationToken.None;
        try
        {
            _savingProgress.OnNext(0.0);
            try
            {
                await _brandLessonAsync(tempFilePath, brandedLessonFile, new SavingProgressReporter(_progress), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                DeleteLater(brandedLessonFile);
                if (Volatile.Read(ref _closing))
                {
                    Log.Model.Warn("Lesson branding stopped because the app is closing; keeping the recording");
                    PreserveSourceCaptureAfterBrandingFailure(tempFilePath);
                }
                else
                {
                    Log.Model.Warn("Lesson branding cancelled");
                    DeleteLater(tempFilePath);
                }

                return;
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Lesson branding failed; keeping the raw recording");
                DeleteLater(brandedLessonFile);
                PreserveSourceCaptureAfterBrandingFailure(tempFilePath);
                PublishTerminalSaveState(LessonCaptureStateEnum.SavingFailed, saveGeneration);
                return;
            }

            Log.Model.Info("Branding task completed");
            try
            {
                var lessonId = await SaveLessonToDatabaseAsync(brandedLessonFile, lessonTitle, instructorId).ConfigureAwait(false);
                LastFinishedLessonId = lessonId;
                DeleteLater(tempFilePath);
                PublishTerminalSaveState(LessonCaptureStateEnum.SavingFinished, saveGeneration);
            }
            catch (OperationCanceledException) when (Volatile.Read(ref _closing))
            {
                // The branded lesson is complete; it is kept instead of the raw recording.
                Log.Model.Warn("The app closed while the lesson was being saved; keeping the branded recording");
                PreserveSourceCaptureAfterBrandingFailure(brandedLessonFile);
                DeleteLater(tempFilePath);
            }
            catch (LessonAlreadyMovedException ex)
            {
                // The video is already in the lessons directory; only its thumbnail or database entry is missing.
                Log.Model.Error(ex, "Saving the lesson failed after its video was moved to the lessons directory");
                DeleteLater(tempFilePath);
                PublishTerminalSaveState(LessonCaptureStateEnum.SavingFailed, saveGeneration);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Saving the lesson failed; keeping the branded recording");
                PreserveSourceCaptureAfterBrandingFailure(brandedLessonFile);
                DeleteLater(tempFilePath);
                PublishTerminalSaveState(LessonCaptureStateEnum.SavingFailed, saveGeneration);
            }
        }
        finally
        {
            lock (_saveGate)
            {
                // Cleared only when they still belong to this save, so a newer save keeps its own.
                if (ReferenceEquals(_lessonBrandingTokenSource, tokenSource))
                {
                    _lessonBrandingTokenSource = null;
                    _lessonBrandingTask = null;
                }
            }

            _savingProgress.OnNext(0.0);
        }
    }

    /// <summary>Hands a file that is no longer needed to the delete helper (it may still be in use).</summary>
    private void DeleteLater(FileInfo file)
    {
        try
        {
            file.Refresh();
            if (file.Exists)
            {
                _fileDeleteHelper.MarkFileForDeletion(file);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Could not mark {file.FullName} for deletion");
        }
    }
}
