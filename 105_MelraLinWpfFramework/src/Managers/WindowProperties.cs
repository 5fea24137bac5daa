/*
 * Groups the window options that WindowManager reads when it creates a window, with preset
 * combinations as static properties. Each preset builds a new value on every access, so changing a
 * returned copy leaves later uses unaffected.
 */
using System.Windows;

namespace MelraLin.WpfFramework.Managers;

public struct WindowProperties
{
    public enum SizeModeEnum
    {
        Self,
        Absolute,
        RelativeToParent
    }

    /// <summary>
    /// Null means WindowManager falls back to CenterOwner.
    /// </summary>
    public WindowStartupLocation? WindowStartupLocation { get; set; }
    public WindowState WindowState { get; set; }

    public SizeModeEnum SizeMode { get; set; }
    /// <summary>
    /// Fraction of the parent or monitor size, read only in RelativeToParent mode; 0.9 gives ninety
    /// percent of each side.
    /// </summary>
    public double RelativeSize { get; set; }

    public bool HideMinimize { get; set; }

    public static WindowProperties Normal => new()
    {
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
        WindowState = WindowState.Normal,
        SizeMode = SizeModeEnum.Self
    };

    /// <summary>
    /// Leaves the startup location null, so WindowManager centers it on the owner.
    /// </summary>
    public static WindowProperties StudentScreen => new()
    {
        WindowState = WindowState.Maximized,
        SizeMode = SizeModeEnum.Self
    };

    public static WindowProperties SizeRelativeToParentLarge => new()
    {
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
        WindowState = WindowState.Normal,
        SizeMode = SizeModeEnum.RelativeToParent,
        RelativeSize = 0.9
    };

    public static WindowProperties SizeRelativeToParentLargeHideMinimize => new()
    {
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
        WindowState = WindowState.Normal,
        SizeMode = SizeModeEnum.RelativeToParent,
        RelativeSize = 0.9,
        HideMinimize = true
    };
}
