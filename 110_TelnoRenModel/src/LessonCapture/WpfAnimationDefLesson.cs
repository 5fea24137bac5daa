/*
 * Describes the lesson intro and outro branding animation to the video branding code: the WPF
 * control type and storyboard to use, how to build the view model from the lesson settings, where
 * temporary and output files go, and the file prefix. GenerateVideoHashID folds the texts, the
 * logo's content, the license-name option, the product values and the resolution into one MD5
 * string. That string changes whenever any of these inputs changes. SchedulerFactory gives a
 * TaskScheduler bound to the supplied dispatcher's thread.
 */
using TelnoRen.Installation.Info;
using MotionCatalyst.Settings.Program;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using MelraLin.Video.Branding;
using MelraLin.Utils.Types;
using TelnoRen.Model.LessonCapture.Branding.LessonBranding;
using TelnoRen.Utilities.Crypto;
using LessonAnimationVM = TelnoRen.Model.LessonCapture.Branding.LessonBranding.LessonAnimationVM;
using LessonIntroOutroAnimationControl = TelnoRen.Model.LessonCapture.Branding.LessonBranding.LessonIntroOutroAnimationControl;

namespace TelnoRen.Model.LessonCapture
{
    public sealed class WpfAnimationDefLesson : IWpfAnimationDef
    {
        private readonly Dispatcher _dispatcher;
        private readonly IApplicationPaths _applicationPaths;
        
        private readonly LessonSettings _lessonSettings;
     
        public WpfAnimationDefLesson(
            Dispatcher dispatcher,
            IApplicationPaths applicationPaths,
            LessonSettings lessonSettings,
            string storyboard)
        {
            // Each argument is checked here, so a null fails at construction instead of later
            // during rendering.
            Storyboard = storyboard ?? throw new ArgumentNullException(nameof(storyboard));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            _lessonSettings = lessonSettings ?? throw new ArgumentNullException(nameof(lessonSettings));
            
        }

        public DirectoryInfo TempDirectory => _applicationPaths.TempDir;
       

        public string GenerateVideoHashID(Size videoResolution)
        {
            StringBuilder sb = new StringBuilder();
            // A null text field appends nothing, so null and empty give the same hash.
            sb.Append(_lessonSettings.Name ?? "");
            sb.Append(_lessonSettings.ContactInformation ?? "");
            sb.Append(_lessonSettings.ContactInformation2 ?? "");
            sb.Append(_lessonSettings.ContactInformation3 ?? "");

            // The image adds its content hash rather than its name, so replacing the file under
            // the same name changes the id. A blank name or a missing file adds nothing, just as
            // if no image were set.
            if (!string.IsNullOrWhiteSpace(_lessonSettings.ImageFileName))
            {
                var imagePath = Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName);
                var imageFile = new FileInfo(imagePath);
                if (imageFile.Exists)
                {
                    string fileHash = MD5Hash.FromFile(imageFile);
                    sb.Append(fileHash);
                }
            }

            sb.Append(_lessonSettings.UseLicenseNameAsName);

            // The product version and name enter through their hash codes, so a change to either
            // changes the id.
            sb.Append(ProductInformation.Version.GetHashCode());
            sb.Append(ProductInformation.ProductName.GetHashCode());
            // Width and height are appended with no separator; for example, 1920x1080 appends
            // 19201080, followed by the fixed text "mp3".
            sb.Append(videoResolution.Width);
            sb.Append(videoResolution.Height);
            sb.Append("mp3");

            // The whole concatenated string is hashed again, which yields a fixed-length id
            // whatever the length of the inputs.
            return MD5Hash.FromString(sb.ToString());
        }

        public string Storyboard { get; }

        public Type WpfControlType => typeof(LessonIntroOutroAnimationControl);

        public string FilePrefix => "Lesson";

        public DirectoryInfo OutputDirectory => _applicationPaths.LessonCacheDir;

        public object CreateVM()
        {
            return new LessonAnimationVM(
                _lessonSettings,
                _applicationPaths);
        }


        /// <summary>
        /// Each call queues work on the dispatcher and blocks on Result until that work has run,
        /// then returns the scheduler created there.
        /// </summary>
        public Func<TaskScheduler> SchedulerFactory => () => ToTaskSchedulerAsync(_dispatcher).Result;

        private static Task<TaskScheduler> ToTaskSchedulerAsync(Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Send)
        {
            var tcs = new TaskCompletionSource<TaskScheduler>();
            // The action runs on the dispatcher thread, where the current synchronization context
            // belongs to that dispatcher, so the scheduler posts work back to that thread. If the
            // operation is aborted, the task is cancelled and Result throws an AggregateException.
            dispatcher.BeginInvoke(
                new Action(() => tcs.SetResult(TaskScheduler.FromCurrentSynchronizationContext())), priority).Aborted += (_, _) =>
                    tcs.SetCanceled();
            return tcs.Task;
        }
    }
}
