/*
 * Watches the capture model's State stream and shows an error dialog whenever it reaches Error or
 * SavingFailed. Each dialog runs through postToUi, which by default marshals onto the dispatcher
 * of the thread that called Subscribe. That means Subscribe should be called on the UI thread. The
 * returned DisposableGroup holds both subscriptions, and disposing it stops both.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace TelnoRen.Model.LessonCapture
{
    /// <summary>
    /// Tells the instructor when automatic lesson recording or saving failed, by showing an
    /// error dialog on the UI thread.
    /// </summary>
    public static class LessonCaptureFailureNotifier
    {
        /// <param name="postToUiThread">
        /// How to run the dialog on the UI thread. Left null, the dispatcher is read off the thread
        /// that <see cref="Subscribe"/> is called on.
        /// </param>
        public static DisposableGroup Subscribe(
            LessonScreenCaptureModel lessonScreenCaptureModel,
            IMessageDialogService messageDialogService,
            Action<Action> postToUiThread = null)
        {
            // The default dispatcher is captured here at subscribe time, not when a failure later
            // arrives.
            var postToUi = postToUiThread ?? CreateDefaultPostToUiThread();
            var bag = new DisposableGroup();

            // Each matching state emission posts its own dialog, so repeated Error states show
            // repeated dialogs.
            bag.Add(
                lessonScreenCaptureModel.State
                    .Where(s => s == LessonCaptureStateEnum.Error)
                    .SubCatchLog(
                        _ => postToUi(() =>
                        {
                            // Errors from showing the dialog are logged here rather than allowed
                            // to escape into the dispatcher callback.
                            try
                            {
                                // ErrorMessage is read when the posted action runs, not when the
                                // state changed, so it reflects the model at display time.
                                messageDialogService.ShowErrorDialog(
                                    "Failed to capture lesson",
                                    "Unknown error\n" +
                                    "Please, make sure your audio device is working correctly and try again.\n\nError details:\n" +
                                    lessonScreenCaptureModel.ErrorMessage);
                            }
                            catch (Exception exception)
                            {
                                Log.Model.Error(exception, "Failed to show the capture-failure dialog");
                            }
                        })));

            bag.Add(
                lessonScreenCaptureModel.State
                    .Where(s => s == LessonCaptureStateEnum.SavingFailed)
                    .SubCatchLog(
                        _ => postToUi(() =>
                        {
                            try
                            {
                                // The fallback text is used only when ErrorMessage is null.
                                messageDialogService.ShowErrorDialog(
                                    "Failed to save lesson",
                                    lessonScreenCaptureModel.ErrorMessage ??
                                    ("Saving the lesson failed and the recording could not be kept. " +
                                     "Record the lesson again. If this keeps happening, contact support."));
                            }
                            catch (Exception exception)
                            {
                                Log.Model.Error(exception, "Failed to show the save-failure dialog");
                            }
                        })));

            return bag;
        }

        private static Action<Action> CreateDefaultPostToUiThread()
        {
            // Dispatcher.FromThread returns null when the calling thread never created a
            // dispatcher.
            var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

            return action =>
            {
                if (dispatcher == null)
                {
                    // Without a dispatcher the dialog is shown inline rather than dropped.
                    Log.Model.Warn(
                        "Deferring a lesson-capture failure dialog with no dispatcher captured; running it inline instead of dropping it.");
                    // Runs synchronously on whichever thread raised the state change, which may
                    // not be the UI thread.
                    action();
                }
                else
                {
                    // BeginInvoke queues the dialog and returns at once, so the state subscription
                    // is not blocked while the dialog is open.
                    dispatcher.BeginInvoke(action);
                }
            };
        }
    }
}
