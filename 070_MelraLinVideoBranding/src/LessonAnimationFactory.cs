/*
 * Builds one animation definition per requested storyboard name. Each definition pairs the
 * injected application paths and the settings model's Lesson section with the running WPF
 * application's dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using MelraLin.Video.Core;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;

namespace MelraLin.Video.Branding;

public sealed class LessonAnimationFactory
    : ILessonAnimationFactory
{
    private readonly IApplicationPaths _applicationPaths;
    private readonly SettingsModel _settingsModel;


    public LessonAnimationFactory(IApplicationPaths applicationPaths, SettingsModel settingsModel)
    {
        _applicationPaths = applicationPaths;
        _settingsModel = settingsModel;
    }
    /// <summary>
    /// A null paths argument shows up only here, when the definition's constructor throws
    /// ArgumentNullException. A null settings model fails earlier, when Lesson is read.
    /// </summary>
    public ILessonAnimationDef Create(string animationName) => new LessonAnimationDefLesson(Application.Current.Dispatcher, _applicationPaths, _settingsModel.Lesson, animationName);
}
