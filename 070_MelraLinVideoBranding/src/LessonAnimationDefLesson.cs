using System.IO;
using System.Text;
using System.Windows.Threading;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Crypto;

namespace MelraLin.Video.Branding;

/// <summary>
/// Describes one branded lesson clip: the storyboard to play, the control and view model to render
/// it, and where the output is cached.
/// </summary>
public sealed class LessonAnimationDefLesson 
    : ILessonAnimationDef
{
    private readonly Dispatcher _dispatcher;
    private readonly IApplicationPaths _applicationPaths;
    private readonly LessonSettings _lessonSettings;
      
    public LessonAnimationDefLesson(Dispatcher dispatcher, IApplicationPaths applicationPaths, LessonSettings lessonSettings, string storyboard)
    {
        Storyboard = storyboard;
        ArgumentNullException.ThrowIfNull(storyboard);
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _lessonSettings = lessonSettings ?? throw new ArgumentNullException(nameof(lessonSettings));
    }

    public DirectoryInfo TempDirectory => _applicationPaths.TempDir;

    /// <summary>
    /// The returned hash names the cached clip, so anything that changes the rendered picture must
    /// feed into it, or a stale clip is reused.
    /// </summary>
    public string GenerateVideoHashID(Size videoResolution)
    {
        StringBuilder content = new StringBuilder();
        // Null fields append nothing, so a null and an empty name give the same hash.
        content.Append(_lessonSettings.Name ?? "");
        content.Append(_lessonSettings.ContactInformation ?? "");
        content.Append(_lessonSettings.ContactInformation2 ?? "");
        content.Append(_lessonSettings.ContactInformation3 ?? "");

        // The logo is hashed by file content rather than name, so replacing the image under the
        // same file name still forces a new render.
        if (!string.IsNullOrWhiteSpace(_lessonSettings.ImageFileName))
        {
            var imageTokenFile = new FileInfo(Path.Combine(_applicationPaths.ImagesDir.FullName, _lessonSettings.ImageFileName));
            if (imageTokenFile.Exists)
            {
                var imageHash = MD5Hash.FromFile(imageTokenFile);
                content.Append(imageHash);
            }
        }
            
        content.Append(_lessonSettings.UseLicenseNameAsName);
        // Version and product name make a new product version render fresh clips instead of
        // reusing older ones.
        content.Append(TelnoRen.Installation.Info.ProductInformation.Version.GetHashCode());
        content.Append(TelnoRen.Installation.Info.ProductInformation.ProductName.GetHashCode());
        // Width and height are appended with no separator, so 1920 by 1080 gives "19201080".
        content.Append(videoResolution.Width);
        content.Append(videoResolution.Height);
        // This fixed suffix is part of the hash, so changing it invalidates every cached clip.
        content.Append("mp3");
        return MD5Hash.FromString(content.ToString());
    }

    /// <summary>
    /// The internal designator for the storyboard resource that this video item definition should encapsulate.
    /// </summary>
    public string Storyboard { get; }

    /// <summary>
    /// Gets the type of the WPF control. 
    /// This control is the user interface for this type of video animation.
    /// </summary>
    /// <value>The type of the WPF control.</value>
    public Type WpfControlType => 
        typeof(LessonIntroOutroAnimationControl);

    /// <summary>
    /// Gets the prefix for filesnames to be generated.
    /// </summary>
    public string FilePrefix => "Lesson";

    /// <summary>
    /// Storage directory for rendered data contents
    /// </summary>
    public DirectoryInfo OutputDirectory => 
        _applicationPaths.LessonCacheDir;

    /// <summary>
    /// Creates the ViewModel
    /// </summary>
    public object CreateVM() =>
        new LessonAnimationVM(_lessonSettings, _applicationPaths);

    /// <summary>
    /// Creates a scheduler for the UI thread
    /// </summary>
    public Func<TaskScheduler> SchedulerFactory =>
        () => ToTaskSchedulerAsync(_dispatcher).Result;

    /// <summary>
    /// Captures the dispatcher thread's synchronization context as a scheduler; the task completes
    /// only once the dispatcher runs the queued call.
    /// </summary>
    private static Task<TaskScheduler> ToTaskSchedulerAsync(Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        var tcs = new TaskCompletionSource<TaskScheduler>();

        dispatcher.BeginInvoke(() =>
        {
            // This runs on the dispatcher thread, so the scheduler it returns posts work back to
            // that thread.
            tcs.SetResult(TaskScheduler.FromCurrentSynchronizationContext());
        }, priority).Aborted += (_, _) => tcs.SetCanceled();

        return tcs.Task;
    }

}
