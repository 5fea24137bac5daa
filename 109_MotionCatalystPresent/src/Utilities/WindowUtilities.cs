/*
 * Exposes a shared help command, created on first read of ShowHelp and reused after that; running
 * it opens the support site in a browser and logs a warning if that fails.
 */
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using System.Windows.Input;

namespace MotionCatalyst.Present.Utilities;

public static class WindowUtilities
{
    private static ICommand _showHelp;
    public static ICommand ShowHelp => _showHelp ??= new DelegateCommand(ShowOnlineSupportArticles);

    private static void ShowOnlineSupportArticles()
    {
        if (!TelnoRen.Utilities.BrowserHelper.Browser.TryOpenUrl("http://support.product.example"))
        {
            Log.App.Warn("Failed to open support articles");
        }
    }
}
