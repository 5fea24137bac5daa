/*
 * Assembles a TakeReportData for one golf take and carries helpers for rendering WPF elements to
 * bitmaps. Generate copies the student name, date, club and comment from the take entity, looks up
 * three swing bookmarks, and adds a weight-distribution series taken from the analysis'
 * centre-of-pressure stream. When no analysis is given, the three bookmark times are zero and the
 * distribution series is not set. The rendering helpers create an element, give it a view model as
 * DataContext and render it at a fixed size on the UI thread, using a TaskScheduler that a
 * Dispatcher extension obtains.
 */
#nullable enable

using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model;
using TelnoRen.Model.Report;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using System;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MelraLin.Video.Branding.GUIRenderer;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    internal static class TakeReportDataGenerator
    {
        public static TakeReportData Generate(
            int index,
            Interfaces.IDataBoxesVM dataBoxesVM,
            Model.Interfaces.Wrappers.ITakeWithData take,
            Model.Interfaces.Analysis.ITakeAnalysis? analysis,
            string? studentName)
        {
            var takeReportData = new TakeReportData(index)
            {
                Name = studentName,
                Date = take.Entity.Date,
            };

            takeReportData.Club = take.Entity.Club?.Name;
            takeReportData.Comment = take.Entity.Comment;

            // The null-coalescing falls back to TimeSpan.Zero both when analysis is null and when
            // TryGetBookmark returns null for this bookmark type.
            takeReportData.SwingPhaseTimeStart =
                analysis?.Bookmarks.TryGetBookmark(GolfSwing3PointsPreset.StartOfTakeAway.TypeID)
                ?? TimeSpan.Zero;

            takeReportData.SwingPhaseTimeTop =
                analysis?.Bookmarks.TryGetBookmark(GolfSwing3PointsPreset.TopOfSwing.TypeID)
                ?? TimeSpan.Zero;

            takeReportData.SwingPhaseTimeImpact =
                analysis?.Bookmarks.TryGetBookmark(GolfSwing3PointsPreset.Impact.TypeID)
                ?? TimeSpan.Zero;

            if (analysis != null)
            {
                // FirstAsync followed by Wait blocks the calling thread until the
                // centre-of-pressure observable emits its first value; only that snapshot is used.
                PopulateCOG(takeReportData,
                    analysis.CenterOfPressure.CenterOfPressure
                        .FirstAsync()
                        .Wait()
                        .Value);
            }

            return takeReportData;
        }

        private static void PopulateCOG(TakeReportData reportData, Model.Interfaces.Analysis.ICenterOfPressureView centerOfPressureView)
        {
            ArgumentNullException.ThrowIfNull(reportData);
            ArgumentNullException.ThrowIfNull(centerOfPressureView);

            // Select is deferred, so the stored sequence reads Distribution.Values each time it is
            // enumerated; a sample without a LeftRightDistribution gives a null percent next to
            // its time.
            reportData.WeightDistributionValues = centerOfPressureView
                .Distribution.Values
                .Select((Model.Interfaces.CopDistributionSample a) => Tuple.Create(a.Time, a.LeftRightDistribution?.Percent));
        }

        /// <summary>
        /// Copies the image into a new Bitmap, then clones just the requested rectangle with the
        /// same pixel format.
        /// </summary>
        private static Bitmap CropImage(Image img, Rectangle cropArea) {
            var bmpImage = new Bitmap(img);
            var bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
            return bmpCrop;
        }
        
        /// <summary>
        /// Telement is the view type to instantiate and Tvm the view model given to it as
        /// DataContext.
        /// </summary>
        private static async Task<Bitmap> GenerateImage<Telement, Tvm>(Tvm cogVM) where Telement : FrameworkElement
        {
            // Get current UI thread scheduler
            var uiScheduler = await Application.Current.Dispatcher.ToTaskSchedulerAsync();

            // Create a task factory bound to that scheduler
            var factory = new TaskFactory(uiScheduler);

            // Run the task on the UI thread
            var bitmap = await factory.StartNew(_ => CreateBitmap<Telement, Tvm>(cogVM), uiScheduler);
            return bitmap;
        }
        
        /// <summary>
        /// Must run on the UI thread because it constructs a FrameworkElement; Activator requires a
        /// public parameterless constructor, and the output size is fixed at 800 by 400.
        /// </summary>
        private static Bitmap CreateBitmap<Telement, Tvm>(Tvm cogVM) where Telement : FrameworkElement
        {
            var cogView = Activator.CreateInstance<Telement>();
            cogView.DataContext = cogVM;
            var _size = new System.Windows.Size(800, 400);
            return WpfElementTargetBitmapRenderer.RenderBitmap(cogView, _size, 1);
        }

        /// <summary>
        /// Queues an action on the dispatcher; when it runs on the dispatcher thread,
        /// FromCurrentSynchronizationContext captures that thread's context and completes the task.
        /// </summary>
        public static Task<TaskScheduler> ToTaskSchedulerAsync(this Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var tcs = new TaskCompletionSource<TaskScheduler>();
            // If the queued operation is aborted before it runs, the task is cancelled instead of
            // never completing.
            dispatcher.BeginInvoke(new Action(() => tcs.SetResult(TaskScheduler.FromCurrentSynchronizationContext())), priority).Aborted += (_, _) => tcs.SetCanceled();
            return tcs.Task;
        }
    }
}
