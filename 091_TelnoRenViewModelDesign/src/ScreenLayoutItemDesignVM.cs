/*
 * Holds a view angle and a title for one screen layout entry in the designer; both are fixed at
 * construction.
 */
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace TelnoRen.ViewModel.Design;

internal sealed class ScreenLayoutItemDesignVM : IScreenLayoutItemVM
{
    public ScreenLayoutItemDesignVM(ViewAnglesEnum viewMode, string title)
    {
        ViewMode = viewMode;
        Title = title;
    }

    /// <summary>
    /// Always true, because the property has no setter.
    /// </summary>
    public bool Visibility { get; } = true;

    public bool IsEnabled { get; set; }

    public string Title { get; }

    public ViewAnglesEnum ViewMode { get; }
}
