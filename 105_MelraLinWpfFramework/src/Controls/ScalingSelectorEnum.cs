/*
 * Enum with three choices; Window is zero and so the default.
 */
namespace MelraLin.WpfFramework.Controls;

public enum ScalingSelectorEnum
{
    Window,
    ContentRoot,
    LayoutRoot
}
