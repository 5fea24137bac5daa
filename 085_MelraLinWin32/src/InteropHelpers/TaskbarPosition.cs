/*
 * Names the screen edge a taskbar can occupy, one value per edge.
 */
namespace MelraLin.Win32.InteropHelpers;

internal enum TaskbarPosition
{
    Left,
    Top,
    Right,
    Bottom
}
