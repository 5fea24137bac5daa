/*
 * Reading the localization singleton forces it to exist when the app starts.
 */
using System.Windows;
using MelraLin.WpfFramework.Localization;

namespace MotionCatalyst;

public class App : Application
{
    public App()
    {
        _ = LocalizationService.Instance;
    }
}
